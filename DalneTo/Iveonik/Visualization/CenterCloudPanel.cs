/*
 * Packs the panel's visible children around the panel centre, one at a time in the order of
 * Children, so that earlier children take the most central free space and later ones settle around
 * them. EstimateLayout asks a NonuniformGridDouble for free rectangles, lets
 * PlaceRect.ChooseFromMany pick the one nearest the centre, and marks the chosen rectangle as
 * occupied. MeasureOverride runs that layout once and caches the chosen elements and rectangles
 * together with the resulting size. ArrangeOverride reuses that cache only if it is handed exactly
 * that size, then shifts every rectangle by the trimmed left and top strips and clears the cache.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace Iveonik.Visualization
{
    public class CenterCloudPanel : Panel
    {
        #region Properties
        /// <summary>
        /// Default true. When true, EstimateLayout passes the child's own desired size as the
        /// minimum-size argument to GetEmptyRectangles, instead of an empty GridSize.
        /// </summary>
        public static readonly DependencyProperty HideSmallChildrenProperty = 
            DependencyProperty.Register("HideSmallChildren", typeof(bool), typeof(CenterCloudPanel), new PropertyMetadata(true));
        public bool HideSmallChildren
        {
            get
            { return (bool)GetValue(HideSmallChildrenProperty); }
            set
            { SetValue(HideSmallChildrenProperty, value); }
        }

        /// <summary>
        /// Default false. This decides what happens when the chosen rectangle is smaller than the
        /// child's desired size: false restores the desired size, true re-measures the child to the
        /// smaller rectangle.
        /// </summary>
        public static readonly DependencyProperty AllowChildrenResizeProperty =
            DependencyProperty.Register("AllowChildrenResize", typeof(bool), typeof(CenterCloudPanel), new PropertyMetadata(false));
        public bool AllowChildrenResize
        {
            get
            { return (bool)GetValue(AllowChildrenResizeProperty); }
            set
            { SetValue(AllowChildrenResizeProperty, value); }
        }
        #endregion
        #region Measure & Arrange
        /// <summary>
        /// Parallel lists, where index i of _rects is the slot for _elements[i]. EstimateLayout
        /// fills them and ArrangeOverride consumes them and then sets them to null.
        /// </summary>
        List<UIElement> _elements;
        List<Rect> _rects;
        /// <summary>
        /// Size returned by the last MeasureOverride, compared against finalSize to decide whether
        /// the cached layout is still valid.
        /// </summary>
        Size _sizeEstimated;
        /// <summary>
        /// Width of an empty first grid column and height of an empty first grid row, set by
        /// GetShifts. They are subtracted from every rectangle so the empty leading strip is cut
        /// off.
        /// </summary>
        double _deltaXmin, _deltaYmin;

        /// <summary>
        /// Children are measured with the full available size and their widths and heights are
        /// summed, not maximised. For example, children of 100x20 and 50x30 give 150x50, which
        /// becomes 180x60 after the 1.2 factor and is then capped to the available size.
        /// EstimateLayout may shrink the result further by the trimmed border strips.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = new Size();
            size.Width = 0;
            size.Height = 0;
            foreach (UIElement child in this.Children)
            {
                child.Measure(availableSize);
                size.Width += child.DesiredSize.Width;
                size.Height += child.DesiredSize.Height;
            }

            size.Width = Math.Min(availableSize.Width, size.Width * 1.2);
            size.Height = Math.Min(availableSize.Height, size.Height * 1.2);
            size = EstimateLayout(size, out _elements, out _rects, HideSmallChildren, !AllowChildrenResize);
            _sizeEstimated = size;
            return size;
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The cache is recomputed whenever the arrange size differs from the measured
            // estimate, so the rectangles always match the size actually being arranged.
            if (_elements == null || _rects == null || _sizeEstimated != finalSize)
                finalSize = EstimateLayout(finalSize, out _elements, out _rects, HideSmallChildren, !AllowChildrenResize);
            // Apply changes.
            for (int i = 0; i < _elements.Count; i++)
            {
                // Rect is a struct, so this shifts a copy and leaves _rects unchanged. Children
                // that got no place keep a zero-size rect.
                Rect rect = _rects[i];
                rect.X -= _deltaXmin;
                rect.Y -= _deltaYmin;
                _elements[i].Arrange(rect);
            }
            // Drop temporary data.
            this._elements = null;
            this._rects = null;
            return finalSize;
        }

        /// <summary>
        /// The grid spans 0..Width by 0..Height and receives Children.Count as its first argument.
        /// Every placed rectangle is added to it, so each later child only sees the space left free
        /// by the earlier ones.
        /// </summary>
        private Size EstimateLayout(Size finalSize, out List<UIElement> elements, out List<Rect> rects, bool hideSmall, bool notAllowChildrenResize)
        {
            elements = new List<UIElement>();
            rects = new List<Rect>();

            Ralrilor.Algorithm.NonuniformGridDouble grid = new Ralrilor.Algorithm.NonuniformGridDouble(
            this.Children.Count, 0, finalSize.Width, 0, finalSize.Height);
            Point center = new Point(finalSize.Width * 0.5, finalSize.Height * 0.5);
            Ralrilor.Algorithm.NonuniformGridDouble.GridSize noMinSize = new Ralrilor.Algorithm.NonuniformGridDouble.GridSize();
            foreach (UIElement child in this.Children)
            {
                // Collapsed children are not added to elements, so ArrangeOverride never calls
                // Arrange on them.
                if (child.Visibility == Visibility.Collapsed)
                    continue;
                Size desiredSize = child.DesiredSize;
                Ralrilor.Algorithm.NonuniformGridDouble.GridSize size = new Ralrilor.Algorithm.NonuniformGridDouble.GridSize(desiredSize.Width, desiredSize.Height);
                Rect element = PlaceRect.ChooseFromMany(desiredSize, center, grid.GetEmptyRectangles(size, (hideSmall) ? size : noMinSize));
                // ChooseFromMany returns a zero-size Rect when there is no candidate. Such
                // children are still recorded, but with an empty Rect, and the grid is left
                // untouched.
                if (element.Width > 0 && element.Height > 0)
                {
                    // PlaceInRect clips the child's size to the candidate area, so the chosen
                    // rectangle can be smaller than DesiredSize.
                    if (element.Width < desiredSize.Width || element.Height < desiredSize.Height)
                    {
                        // Keeping the position but restoring the desired size makes the rectangle
                        // extend beyond the free area, and this larger rectangle is what gets
                        // added to the grid.
                        if (notAllowChildrenResize)
                            element.Size = desiredSize;
                        else
                            child.Measure(element.Size);
                    }
                    elements.Add(child);
                    rects.Add(element);
                    grid.AddRectangle(element.Left, element.Right, element.Top, element.Bottom);
                }
                else
                {
                    elements.Add(child);
                    rects.Add(new Rect());
                }
            }
            double deltaXmax;
            double deltaYmax;
            _deltaXmin = 0.0d;
            _deltaYmin = 0.0d;
            // For example, a 300-wide layout whose first column (40 wide) and last column (20
            // wide) are both empty comes out 240 wide.
            GetShifts(grid, out _deltaXmin, out deltaXmax, out _deltaYmin, out deltaYmax);
            finalSize.Width -= _deltaXmin + deltaXmax;
            finalSize.Height -= _deltaYmin + deltaYmax;

            return finalSize;
        }
        /// <summary>
        /// Only the single outermost column or row on each side is examined; a second empty column
        /// behind it is not counted. Each delta starts at that strip's width and drops to zero as
        /// soon as any cell in the strip reads true. A grid with one column or one row yields all
        /// zeros. deltaXmin uses GridX[1] directly, which equals the first column's width because
        /// the grid starts at 0.
        /// </summary>
        private static void GetShifts(Ralrilor.Algorithm.NonuniformGridDouble grid, out double deltaXmin, out double deltaXmax, out double deltaYmin, out double deltaYmax)
        {
            deltaXmin = 0;
            deltaXmax = 0;
            deltaYmin = 0;
            deltaYmax = 0;
            if (grid.SizeY > 1 && grid.SizeX > 1)
            {
                deltaXmin = grid.GridX[1];
                int xx, yy = 0;
                for (; yy < grid.SizeY; yy++)
                    if (grid[0, yy])
                    {
                        deltaXmin = 0;
                        break;
                    }
                deltaYmin = grid.GridY[1];
                xx = 0;
                for (; xx < grid.SizeX; xx++)
                    if (grid[xx, 0])
                    {
                        deltaYmin = 0;
                        break;
                    }
                xx = grid.SizeX - 1;
                // Width of the last column, GridX[SizeX] - GridX[SizeX - 1].
                deltaXmax = grid.GridX[xx + 1] - grid.GridX[xx];
                yy = 0;
                for (; yy < grid.SizeY; yy++)
                    if (grid[xx, yy])
                    {
                        deltaXmax = 0;
                        break;
                    }
                yy = grid.SizeY - 1;
                // Height of the last row, found the same way from GridY.
                deltaYmax = grid.GridY[yy + 1] - grid.GridY[yy];
                xx = 0;
                for (; xx < grid.SizeX; xx++)
                    if (grid[xx, yy])
                    {
                        deltaYmax = 0;
                        break;
                    }
            }
        }
        #endregion
    }
}
