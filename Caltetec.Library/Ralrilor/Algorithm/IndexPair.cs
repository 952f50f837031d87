/*
 * Mutable X and Y index pair naming one cell of a 2D grid.
 */
namespace Ralrilor.Algorithm
{
    public struct IndexPair
    {
        public int X;

        public int Y;

        public IndexPair(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
