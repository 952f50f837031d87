/*
 * Mutable per-interval state: bounds, mean, squared error, and the data index range [Start, End).
 */
namespace Iveonik.Algorithm
{
    public class QuantInterval<TData>
    {
        public TData Error;
        public TData Mx;
        public int Start;
        public int Count;
        public TData MinValue;
        public TData MaxValue;

        public int End { get { return Start + Count; } }
    }
}
