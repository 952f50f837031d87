using System;
using System.Collections.Generic;

namespace Ralrilor.Algorithm
{
    /// <summary>Class to find empty rectangular areas on the field consisting of rectangles.</summary>
    public class NonuniformGridDouble
    {
        // This is a public struct with public variables for code clarity
        public struct GridSize
        {
            /// <summary>Width.</summary>
            public double Width;
            /// <summary>Height.</summary>
            public double Height;
            /// <summary>Constructor.</summary>
            /// <param name="width">Width.</param> 
            /// <param name="height">Height.</param>
            public GridSize(double width, double height)
            {
                this.Width = width;
                this.Height = height;
            }
        }

        /// <summary>Number of segments in X.</summary>
        private int _sizeX;

        /// <summary>Number of segments in Y.</summary>
        private int _sizeY;

        /// <summary>Coordinates of X lines between segments.</summary>
        private double[] _gridX;

        /// <summary>Coordinates of Y lines between segments.</summary>
        private double[] _gridY;

        /// <summary>Table of filled segments.</summary>
        private bool[,] _isFullGrid;

        /// <summary>Maximal number of lines.</summary>
        private int _maxGridLines;

        /// <summary>Grid is full exception.</summary>
        /// <remarks>Thrown if There is no space left for rectangle placement.</remarks>
        public class GridIsFullException : Exception
        {

            /// <summary>See <see cref="Exception.Exception()"/>.</summary>
            public GridIsFullException() : base("Can not add any more rectangles to the grid") { }

            /// <summary>See <see cref="Exception.Exception(String,Exception)"/>.</summary>
            public GridIsFullException(Exception innerException)
                : base("Can not add any more rectangles to the grid", innerException)
            {
            }
        }

        // This is a public struct with public variables for code clarity
        public struct GridRectangle
        {
            /// <summary>Left margin.</summary>
            public double MinX;

            /// <summary>Top margin.</summary>
            public double MinY;

            /// <summary>Right margin.</summary>
            public double MaxX;

            /// <summary>Bottom margin.</summary>
            public double MaxY;

            /// <summary>Rectangle width.</summary>
            public double Width { get { return MaxX - MinX; } }

            /// <summary>Rectangle height.</summary>
            public double Height { get { return MaxY - MinY; } }

            /// <summary>Constructor.</summary>
            public GridRectangle(double minX, double maxX, double minY, double maxY)
            {
                // Bounds may come in either order and are sorted, so Width and Height are never
                // negative.
                this.MinX = Math.Min(minX, maxX);
                this.MaxX = Math.Max(minX, maxX);
                this.MinY = Math.Min(minY, maxY);
                this.MaxY = Math.Max(minY, maxY);
            }
        }

        #region Properties
        /// <summary>Number of segments in X.</summary>
        public int SizeX
        {
            get { return _sizeX; }
        }

        /// <summary>Number of segments in Y.</summary>
        public int SizeY
        {
            get { return _sizeY; }
        }

        /// <summary>Coordinates of X lines between segments.</summary>
        public double[] GridX
        {
            get
            {
                // A copy of the lines in use only, so callers cannot move the grid's lines.
                double[] res = new double[_sizeX + 1];
                Array.Copy(_gridX, res, _sizeX + 1);
                return res;
            }
        }

        /// <summary>Coordinates of Y lines between segments.</summary>
        public double[] GridY
        {
            get
            {
                double[] res = new double[_sizeY + 1];
                Array.Copy(_gridY, res, _sizeY + 1);
                return res;
            }
        }

        /// <summary>Check if the segment (i, j) is filled.</summary>
        public bool this[int i, int j]
        {
            get
            {
                // Indices are checked against the cells in use, not the array size.
                if (i < 0 || i >= _sizeX)
                    throw new IndexOutOfRangeException("Index i is out of range");

                if (j < 0 || j >= _sizeY)
                    throw new IndexOutOfRangeException("Index j is out of range");

                return _isFullGrid[i, j];
            }
        }
        #endregion

        /// <summary>Constructor.</summary>
        /// <param name="maxRectangles">Maximum allowed number of rectangles.</param>
        /// <param name="minX">Left margin.</param>
        /// <param name="maxX">Right margin.</param>
        /// <param name="minY">Top margin.</param>
        /// <param name="maxY">Bottom margin.</param>
        public NonuniformGridDouble(int maxRectangles,
                              double minX, double maxX,
                              double minY, double maxY)
        {
            // NOTE: maxRectangles + 1 lines in each direction is guaranteed to fit
            // in the grid array. It may fail if we add more lines that
            // touch each other.
            _maxGridLines = 2 * (maxRectangles + 1);
            // maxRectangles 3 gives room for 8 lines and 7 by 7 cells per axis.
            _gridX = new double[_maxGridLines];
            _gridY = new double[_maxGridLines];
            _isFullGrid = new bool[_maxGridLines - 1, _maxGridLines - 1];

            _sizeX = 1;
            _sizeY = 1;
            _gridX[0] = Math.Min(minX, maxX);
            _gridX[1] = Math.Max(minX, maxX);
            _gridY[0] = Math.Min(minY, maxY);
            _gridY[1] = Math.Max(minY, maxY);
        }

        /// <summary>Constructor.</summary>
        /// <param name="maxRectangles">Maximum allowed number of rectangles.</param>
        /// <param name="bounds">Overall bounds of the grid.</param>
        public NonuniformGridDouble(int maxRectangles, GridRectangle bounds)
            : this(maxRectangles, bounds.MinX, bounds.MaxX, bounds.MinY, bounds.MaxY)
        {
        }

        /// <summary>Add a rectangle to the grid.</summary>
        /// <param name="rect">Rectangle to add.</param>
        /// <remarks>
        /// The rectangle must overlap only empty segments of the grid.
        /// </remarks>
        public void AddRectangle(GridRectangle rect)
        {
            AddRectangle(rect.MinX, rect.MaxX, rect.MinY, rect.MaxY);
        }

        /// <summary>Add a rectangle to the grid.</summary>
        /// <param name="minX">Left margin of the rectangle.</param>
        /// <param name="maxX">Right margin of the rectangle.</param>
        /// <param name="minY">Top margin of the rectangle.</param>
        /// <param name="maxY">Bottom margin of the rectangle.</param>
        /// <remarks>
        /// The rectangle must overlap only empty segments of the grid.
        /// </remarks>
        public void AddRectangle(double minX,
                                 double maxX,
                                 double minY,
                                 double maxY)
        {
            // A call may insert two lines per axis, so with _sizeX below _maxGridLines - 2 the
            // _sizeX + 3 lines still fit; with 8 line slots it throws once either size reaches 6,
            // even if the rectangle would add no line.
            if (_sizeX >= _maxGridLines - 2  || _sizeY >= _maxGridLines - 2)
                throw new GridIsFullException();

            double rectMinX = Math.Min(minX, maxX);
            double rectMaxX = Math.Max(minX, maxX);
            double rectMinY = Math.Min(minY, maxY);
            double rectMaxY = Math.Max(minY, maxY);
            // Checked after sorting, so only zero width or height is rejected here.
            if (rectMinX >= rectMaxX)
                throw new ArgumentException("Rectangle is too small.", "minX");
            if (rectMinY >= rectMaxY)
                throw new ArgumentException("Rectangle is too small.", "minY");

            // Lines are inserted before cells are marked; the right line lands after the left one
            // and Y inserts shift only the j axis, so indices already taken stay valid. A
            // rectangle reaching past the bounds widens the grid.
            int xLeftInd = GetXline(rectMinX);
            int xRightInd = GetXline(rectMaxX);
            int yTopInd = GetYline(rectMinY);
            int yBottomInd = GetYline(rectMaxY);

            // Cells between the rectangle's lines are marked full whatever they held before.
            for (int i = xLeftInd; i < xRightInd; ++i)
                for (int j = yTopInd; j < yBottomInd; ++j)
                    _isFullGrid[i, j] = true;
        }

        /// <summary>Get index of the X line at the specified X.</summary>
        /// <param name="rectX0">Coordinate of the line.</param>
        private int GetXline(double rectX0)
        {
            // Only lines in use are searched; a line at exactly the same coordinate is reused,
            // with no tolerance.
            int index = Array.BinarySearch(_gridX, 0, _sizeX + 1, rectX0);

            if (index < 0)
            {
                // Insert the new line into the grid
                index = ~index;

                _sizeX++;
                // After the increment, _sizeX - index is the count of lines from index to the old
                // last one.
                Array.Copy(_gridX, index, _gridX, index + 1, _sizeX - index);
                // Cell i lies between lines i and i + 1; the new line splits cell index - 1, and
                // the loop below copies cells upward so both halves keep its state. At the right
                // end nothing moves and the new cell was never used, so it is empty.
                _gridX[index] = rectX0;

                // Copy segment values to the shifted row
                for (int j = 0; j < _sizeY; ++j)
                    for (int i = _sizeX - 1;
                         i >= index && i > 0;
                         --i)
                        _isFullGrid[i, j] = _isFullGrid[i - 1, j];

                // A line before all others splits nothing; the i > 0 guard leaves cell 0, which is
                // cleared here as new empty space.
                if (index == 0)
                    for (int j = 0; j < _sizeY; ++j)
                        _isFullGrid[0, j] = false;
            }
            return index;
        }

        /// <summary>Get index of the Y line at the specified Y.</summary>
        /// <param name="rectY0">Coordinate of the line.</param>
        private int GetYline(double rectY0)
        {
            int index = Array.BinarySearch(_gridY, 0, _sizeY + 1, rectY0);

            if (index < 0)
            {
                // Insert the new line into the grid
                index = ~index;

                // Same as for X, along the j axis.
                _sizeY++;
                Array.Copy(_gridY, index, _gridY, index + 1, _sizeY - index);
                _gridY[index] = rectY0;
                
                // Copy segment values to the shifted column
                for (int i = 0; i < _sizeX; ++i)
                    for (int j = _sizeY - 1;
                         j >= index && j > 0;
                         --j)
                        _isFullGrid[i, j] = _isFullGrid[i, j - 1];
                
                if (index == 0)
                    for (int i = 0; i < _sizeX; ++i)
                        _isFullGrid[i, 0] = false;
            }
            return index;
        }

        /// <summary>Get empty rectangles.</summary>
        /// <param name="desirableSize">Desireable output rectangle size.</param>
        /// <returns>List of empty rectangles deriveded from the grid.</returns>
        /// <remarks>
        /// If there are any empty rectangles smaller than the desireable size,
        /// return the largest of them. Otherwise return a list of rectangles
        /// that are bigger than the desireable size.
        /// </remarks>
        public List<GridRectangle> GetEmptyRectangles(GridSize desirableSize)
        {
            // A minSize of 0 by 0 lets any area serve as the fallback.
            return GetEmptyRectangles(desirableSize, new GridSize(0, 0));
        }

        /// <summary>Get empty rectangles.</summary>
        /// <param name="desirableSize">Desireable output rectangle size.</param>
        /// <param name="minSize">Empty rectangles smaller than 
        /// this size won't be returned.</param>
        /// <returns>List of empty rectangles deriveded from the grid.
        /// If there are any empty rectangles smaller than the desireable size,
        /// return the largest of them. Otherwise return a list of rectangles
        /// that are bigger than the desireable size.</returns>
        public List<GridRectangle> GetEmptyRectangles(
            GridSize desirableSize,
            GridSize minSize)
        {
            // The searcher gets the whole array, but SizeX and SizeY limit it to the cells in use.
            RectanglesSearcher<bool> searcher = new RectanglesSearcher<bool>(_isFullGrid);
            searcher.SizeX = _sizeX;
            searcher.SizeY = _sizeY;
            List<IIndexArea> emptyIndexRects = searcher.GetAreas(false);
            List<GridRectangle> result = new List<GridRectangle>();
            // Zero-sized until an area qualifies; a zero-sized largest is never returned, so the
            // list may come back empty.
            GridRectangle largest = new GridRectangle();
            double maxPart = 0;

            foreach (IIndexArea emptyIndexArea in emptyIndexRects)
            {
                IndexRectangle emptyIndexRect = (IndexRectangle)emptyIndexArea;
                // Translate this index based rectangle to grid based coordinates
                double minX = _gridX[emptyIndexRect.MinX];
                double minY = _gridY[emptyIndexRect.MinY];
                // Index rectangles include their last cell, whose far edge is line MaxX + 1.
                double maxX = _gridX[emptyIndexRect.MaxX + 1];
                double maxY = _gridY[emptyIndexRect.MaxY + 1];
                double gridWidth = maxX - minX;
                double gridHeight = maxY - minY;

                // Every area that fits is returned; the fallback is only looked for while nothing
                // fits.
                if (desirableSize.Width <= gridWidth &&
                    desirableSize.Height <= gridHeight)
                {
                    result.Add(new GridRectangle(minX, maxX, minY, maxY));
                }
                // If we have not found any empty rectangles yet, remember the
                // largest empty rectangle and return it in case we don't find
                // any better rectangles.
                else if (result.Count == 0)
                {
                    // We need to take the proportion, because if the desireable
                    // size is too small, we may erroneously prefer long
                    // narrow tracks.
                    double part = Math.Min(gridWidth / desirableSize.Width,
                                           gridHeight / desirableSize.Height);
                    // For a desired 10 by 4 and an area 5 by 4, part is min(0.5, 1) = 0.5; minSize
                    // is checked against that scaled size, 5 by 2, not the area.
                    if (part > maxPart &&
                        part * desirableSize.Width >= minSize.Width &&
                        part * desirableSize.Height >= minSize.Height)
                    {
                        largest = new GridRectangle(minX, maxX, minY, maxY);
                        maxPart = part;
                    }
                }
            }

            // If there is no large enough rectangles, use the largest
            // empty rectangle
            if (result.Count == 0
                && largest.Width > 0 && largest.Height > 0)
                result.Add(largest);

            return result;
        }


        /// <summary>Get empty rectangles.</summary>
        /// <returns>List of all empty rectangles deriveded from the grid.</returns>
        public List<GridRectangle> GetEmptyRectangles()
        {
            // Returns every empty area, with no size filter.
            List<GridRectangle> result = new List<GridRectangle>();
            RectanglesSearcher<bool> searcher
                = new RectanglesSearcher<bool>(_isFullGrid);
            searcher.SizeX = _sizeX;
            searcher.SizeY = _sizeY;
            List<IIndexArea> emptyIndexRects = searcher.GetAreas(false);
            foreach (IIndexArea emptyIndexArea in emptyIndexRects)
            {
                IndexRectangle emptyIndexRect = (IndexRectangle)emptyIndexArea;
                // Translate this index based rectangle to grid based coordinates
                double minX = _gridX[emptyIndexRect.MinX];
                double minY = _gridY[emptyIndexRect.MinY];
                double maxX = _gridX[emptyIndexRect.MaxX + 1];
                double maxY = _gridY[emptyIndexRect.MaxY + 1];
                result.Add(new GridRectangle(minX, maxX, minY, maxY));
            }
            return result;
        }
    }
}
