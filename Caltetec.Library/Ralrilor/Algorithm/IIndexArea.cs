/*
 * Contract for a region of grid cells: point membership tests, the list of its cells, and bounding
 * minimum and maximum indices on each axis.
 */
using System.Collections.Generic;

namespace Ralrilor.Algorithm
{
    public interface IIndexArea
    {
        bool IsInArea(int x, int y);

        bool IsInArea(IndexPair indeces);

        List<IndexPair> Cells
        {
            get;
        }

        int MinX
        {
            get;
        }

        int MinY
        {
            get;
        }

        int MaxX
        {
            get;
        }

        int MaxY
        {
            get;
        }
    }
}
