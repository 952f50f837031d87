/*
 * An axis-aligned rectangle of grid indices with inclusive bounds on both axes. It answers
 * membership by comparing against those bounds and lists its cells on demand.
 */
using System;
using System.Collections.Generic;

namespace Ralrilor.Algorithm
{
    public class IndexRectangle : IIndexArea
    {
        private int _minX;

        private int _maxX;

        private int _minY;

        private int _maxY;
        
        private List<IndexPair> _cells;

        /// <summary>
        /// Each pair is reordered if given reversed, so new IndexRectangle(3, 1, 0, 0) covers x
        /// 1..3, y 0..0.
        /// </summary>
        public IndexRectangle(int minX, int maxX, int minY, int maxY)
        {
            _minX = Math.Min(minX, maxX);
            _maxX = Math.Max(minX, maxX);
            _minY = Math.Min(minY, maxY);
            _maxY = Math.Max(minY, maxY);
        }

        public bool IsInArea(int x, int y)
        {
            return _minX <= x && x <= _maxX && _minY <= y && y <= _maxY;
        }

        public bool IsInArea(IndexPair indeces)
        {
            return IsInArea(indeces.X, indeces.Y);
        }

        public List<IndexPair> Cells
        {
            get
            {
                // The list is built on first access and cached, so later calls return the same
                // instance; it is ordered by x then y, e.g. (0,0),(0,1),(1,0),(1,1) for x 0..1, y
                // 0..1.
                if (_cells == null)
                {
                    // This is only a starting capacity; Add grows the list to the full inclusive
                    // cell count.
                    _cells = new List<IndexPair>((_maxX - _minX) * (_maxY - _minY));
                    for (int i = _minX; i <= _maxX; i++)
                    {
                        for (int j = _minY; j <= _maxY; j++)
                        {
                            _cells.Add(new IndexPair(i, j));
                        }
                    }
                }
                return _cells;
            }
        }

        public int MinX
        {
            get { return _minX; }
        }

        public int MinY
        {
            get { return _minY; }
        }

        public int MaxX
        {
            get { return _maxX; }
        }

        public int MaxY
        {
            get { return _maxY; }
        }
    }
}
