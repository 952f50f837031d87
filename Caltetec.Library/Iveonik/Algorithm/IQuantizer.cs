/*
 * Contract for quantizers: Quantize fills Body with interval indices, Borders and MX describe the
 * intervals, and DeQuantize rebuilds the values.
 */
namespace Iveonik.Algorithm
{
    internal interface IQuantizer<TData, TQuant>
    {
        void Quantize(System.Collections.Generic.IList<TData> data, int countIntervals);
        TData[] DeQuantize();
        TQuant[] Body { get; }
        TData[] Borders { get; }
        TData[] MX { get; }
        int CountIntervals { get; }
    }
}
