/*
 * Covers the cells equal to a grouping value with rectangles. GetAreas resets a used-cell mask,
 * scans x then y, and passes each matching unused cell to UseCorner, which measures each row's
 * reach in x and cuts rectangles from those widths. MarkAsUsed updates the shared mask, and the
 * rectangles may overlap.
 */
using System;
using System.Collections.Generic;

namespace Ralrilor.Algorithm
{
    public class RectanglesSearcher<T> : AbstractColorFill<T>
    {
        private int _sizeX;

        private int _sizeY;

        private bool[,] _used;

        private T _groupingValue;

        public int SizeX
        {
            get
            {
                return _sizeX;
            }
            set
            {
                // Clamps to 0..field width: with width 5, setting 8 gives 5 and -2 gives 0;
                // GetAreas only scans x below this.
                _sizeX = Math.Max(Math.Min(value, _field.GetLength(0)), 0);
            }
        }

        public int SizeY
        {
            get
            {
                return _sizeY;
            }
            set
            {
                _sizeY = Math.Max(Math.Min(value, _field.GetLength(1)), 0);
            }
        }

        public RectanglesSearcher(T[,] field) : base(field)
        {
            _sizeX = field.GetLength(0);
            _sizeY = field.GetLength(1);
        }

        public override List<IIndexArea> GetAreas(T groupingValue)
        {
            InitSearch(groupingValue);
            var res = new List<IIndexArea>();
            for (int i = 0; i < _sizeX; i++)
            {
                for (int j = 0; j < _sizeY; j++)
                {
                    if (IsCorner(i, j))
                    {
                        UseCorner(i, j, res);
                    }
                }
            }
            return res;
        }

        private void InitSearch(T groupingValue)
        {
            _groupingValue = groupingValue;
            // A fresh mask is made on each call, so searches stay independent.
            _used = new bool[_sizeX, _sizeY];
        }

        private void UseCorner(int x, int y, List<IIndexArea> result)
        {
            var stopXs = new List<int>();
            int stopY = y;
            // Walks down y while the value matches, even over used cells; stopX stops just past
            // the matching unused run to the right, so stopXs[k - y] is row k's exclusive x limit.
            for (; stopY < _sizeY && IsRightColor(x, stopY); stopY++)
            {
                _used[x, stopY] = true;
                int stopX = x + 1;
                for (; stopX < _sizeX && IsCorner(stopX, stopY); stopX++);
                stopXs.Add(stopX);
            }


            // Groups rows from the bottom up by equal limit, stretching each group over neighbours
            // at least as wide. For stopXs [3,2,3] from (0,0) this yields x 0..2 y 2..2, then x
            // 0..1 y 0..2, then x 0..2 y 0..0.
            for (int i = stopY - 1; i >= y; )
            {
                int start = i;
                int max = stopXs[i - y];
                for (; start - 1 >= y && stopXs[start - 1 - y] == max; start--);

                int min = start;
                for (int k = start - 1; k >= y && stopXs[k - y] >= max; k--)
                {
                    min = k;
                }

                int maxY = i;
                for (int k = i; k < stopY && stopXs[k - y] >= max; k++)
                {
                    maxY = k;
                }


            
                // Math.Max keeps a single-column rectangle when nothing matches to the right.
                var rect = new IndexRectangle(x, Math.Max(max - 1, x), min, maxY);
                result.Add(rect);
                MarkAsUsed(rect);
                i = start - 1;
            }
        }

        private void MarkAsUsed(IIndexArea area)
        {
            int maxYUp = area.MinY - 1;
            int maxYDown = area.MaxY + 1;
            for (int i = area.MinX; i <= area.MaxX; i++)
            {
                // An x slice stays unmarked when the cell at MaxY + 1 matches, or when the cell at
                // MinY - 1 matches and is unused, which leaves it free to start a later area.
                if (maxYDown < _sizeY && IsRightColor(i, maxYDown)
                    || maxYUp >= 0 && IsCorner(i, maxYUp))
                {
                    continue;
                }
                for (int j = area.MinY; j <= area.MaxY; j++)
                {
                   _used[i, j] = true;
                }
            }
        }

        private bool IsCorner(int i, int j)
        {
            return IsRightColor(i, j) && !_used[i, j];
        }

        private bool IsRightColor(int i, int j)
        {
            return _field[i, j].Equals(_groupingValue);
        }
    } 
}
