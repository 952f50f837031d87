/*
 * Places each visible child near a target point derived from its attached DesiredPosition,
 * measured from the panel's Origin, while reserving the extra space given by its attached Indent.
 * MeasureOverride only estimates an area from the children's indented sizes. ArrangeOverride walks
 * the children in order and converts each DesiredPosition to panel coordinates, adjusting for the
 * child's alignment. It then asks a NonuniformGridDouble for free rectangles, picks or squeezes a
 * slot, arranges the child and marks it occupied. Earlier children therefore claim their preferred
 * spots first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Ralrilor.Algorithm;
using Iveonik.Visualization;

namespace Iveonik.WordCloud
{
    public class CloudPanel : Panel
    {

        #region Properties
        /// <summary>
        /// Default (0.5, 0.5). GetAbsoluteOrigin treats it as fractions of the final size in
        /// Relative mode and as panel coordinates in Absolute mode.
        /// </summary>
        public static readonly DependencyProperty OriginProperty = DependencyProperty.Register("Origin", typeof(Point), typeof(CloudPanel), new PropertyMetadata(new Point(0.5, 0.5)));
        public Point Origin
        {
            get
            { return (Point)GetValue(OriginProperty); }
            set
            { SetValue(OriginProperty, value); }
        }

        public static readonly DependencyProperty OriginModeProperty = DependencyProperty.Register("OriginMode", typeof(OriginModeType), typeof(CloudPanel), new PropertyMetadata(OriginModeType.Relative));
        public OriginModeType OriginMode
        {
            get
            { return (OriginModeType)GetValue(OriginModeProperty); }
            set
            { SetValue(OriginModeProperty, value); }
        }

        /// <summary>
        /// Attached per child. The default (0, 0) maps exactly to the origin. The X and Y values
        /// are scaled by the origin's distance to the right and bottom edges, and Y is negated.
        /// </summary>
        public static readonly DependencyProperty DesiredPositionProperty = DependencyProperty.RegisterAttached("DesiredPosition", typeof(Point), typeof(CloudPanel), new PropertyMetadata(new Point(0, 0)));
        static public void SetDesiredPosition(UIElement element, Point value)
        {
            element.SetValue(DesiredPositionProperty, value);
        }
        static public Point GetDesiredPosition(UIElement element)
        {
            return (Point)element.GetValue(DesiredPositionProperty);
        }

        /// <summary>
        /// Extra space reserved around the child when searching the grid. The child itself is
        /// arranged at its desired size, offset by Left and Top.
        /// </summary>
        public static readonly DependencyProperty IndentProperty = DependencyProperty.RegisterAttached("Indent", typeof(Thickness), typeof(CloudPanel), new PropertyMetadata(new Thickness()));
        static public void SetIndent(UIElement element, Thickness value)
        {
            element.SetValue(IndentProperty, value);
        }
        static public Thickness GetIndent(UIElement element)
        {
            return (Thickness)element.GetValue(IndentProperty);
        }

        public enum OriginModeType { Relative, Absolute }

        #endregion

        #region Measure & Arrange

        /// <summary>
        /// S is the total indented area of the children. The width is sqrt(S)*1.5, but at least the
        /// widest child, and the height is S*1.5/width, but at least the tallest child, with both
        /// capped to the available size. For example, S = 10000 with the largest child 80x30 gives
        /// 150x100.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double S = 0;
            double maxWidth = 0;
            double maxHeight = 0;
            foreach (UIElement child in this.Children)
            {
                child.Measure(availableSize);
                if (!child.DesiredSize.IsEmpty)
                {
                    Thickness indent = GetIndent(child);
                    double width = child.DesiredSize.Width + indent.Left + indent.Right;
                    double height = child.DesiredSize.Height + indent.Top + indent.Bottom;
                    S += width * height;
                    maxHeight = Math.Max(maxHeight, height);
                    maxWidth = Math.Max(maxWidth, width);
                }
            }
            Size size = new Size();
            size.Width = Math.Min(availableSize.Width, Math.Max(Math.Sqrt(S) * 1.5, maxWidth));
            // The zero-width check avoids dividing by zero when there are no children or no space.
            size.Height = size.Width > 0 ? Math.Min(availableSize.Height, Math.Max(S * 1.5 / size.Width, maxHeight)) : 0;
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // With zero size or no children nothing is arranged at all.
            if (finalSize.Width > 0 && finalSize.Height > 0 && this.Children.Count > 0)
            {
                // Figure out Origin coordinates.
                Point origin = GetAbsoluteOrigin(finalSize);
                NonuniformGridDouble grid = new NonuniformGridDouble(
                    this.Children.Count, 0, finalSize.Width, 0, finalSize.Height);
                foreach (UIElement child in this.Children)
                {
                    if (child.Visibility == System.Windows.Visibility.Collapsed)
                        continue;
                    Size desiredSize = child.DesiredSize;
                    // Zero-size children are skipped without Arrange being called on them in this
                    // pass.
                    if (desiredSize.Width <= 0 || desiredSize.Height <= 0)
                        continue;
                    Thickness indent = GetIndent(child);
                    Size sizePlus = new Size(desiredSize.Width + indent.Left + indent.Right, desiredSize.Height + indent.Top + indent.Bottom);
                    Point position = GetDesiredPosition(child);
                    // For example, with origin (200, 100) in a 400x300 panel, DesiredPosition
                    // (0.5, 0.5) gives X = 0.5*200 + 200 = 300 and Y = -0.5*200 + 100 = 0.
                    position.X = position.X * (finalSize.Width - origin.X) + origin.X;
                    position.Y = -position.Y * (finalSize.Height - origin.Y) + origin.Y;
                    // Children that are not FrameworkElements are treated as centred.
                    HorizontalAlignment horizontal = HorizontalAlignment.Center;
                    VerticalAlignment vertical = VerticalAlignment.Center;
                    if (child is FrameworkElement)
                    {
                        FrameworkElement fe = (FrameworkElement)child;
                        horizontal = fe.HorizontalAlignment;
                        vertical = fe.VerticalAlignment;
                    }
                    ApplyAlignment(desiredSize, ref position, horizontal, vertical);
                    // The search uses the indented size, with the unindented desired size passed
                    // as the minimum-size argument.
                    List<NonuniformGridDouble.GridRectangle> list
                        = grid.GetEmptyRectangles(new NonuniformGridDouble.GridSize(sizePlus.Width, sizePlus.Height),
                            new NonuniformGridDouble.GridSize(desiredSize.Width, desiredSize.Height));
                    // Определить место согласно его положению в модели.

                    Rect element = new Rect();
                    // With several candidates the full indent is kept, and PlaceInRect clips
                    // sizePlus to whichever candidate wins.
                    if (list.Count > 1)
                    {
                        element = ChooseFromMany(sizePlus, position, list);
                    }
                    else if (list.Count > 0)
                    {
                        // A lone candidate is used only if the bare child fits in it. Otherwise
                        // element stays empty and the child gets no place.
                        if (list[0].Width >= desiredSize.Width &&
                            list[0].Height >= desiredSize.Height)
                        {
                            Rect grid_new = new Rect(list[0].MinX, list[0].MinY, list[0].Width, list[0].Height);
                            // The indents on a too-tight axis are scaled so that child plus indent
                            // exactly fills the candidate. For example, width 110, desired 100 and
                            // indent 10+10 give k = 0.5 and 5+5. The fit check above guarantees
                            // the indent sum is non-zero whenever this division runs.
                            if (grid_new.Width < sizePlus.Width || grid_new.Height < sizePlus.Height)
                            {
                                if (grid_new.Width < sizePlus.Width)
                                {
                                    double k = (grid_new.Width - desiredSize.Width) / (indent.Left + indent.Right);
                                    indent.Left *= k;
                                    indent.Right *= k;
                                }
                                if (grid_new.Height < sizePlus.Height)
                                {
                                    double k = (grid_new.Height - desiredSize.Height) / (indent.Top + indent.Bottom);
                                    indent.Top *= k;
                                    indent.Bottom *= k;
                                }
                                sizePlus = new Size(desiredSize.Width + indent.Left + indent.Right, desiredSize.Height + indent.Top + indent.Bottom);
                            }
                            element.Width = sizePlus.Width;
                            element.Height = sizePlus.Height;
                            // Only the position written into element is used; the returned
                            // distance is ignored.
                            PlaceRect.NearCenter(grid_new, ref element, position);
                        }
                    }

                    // Write changes to child.
                    if (element.Width <= 0 || element.Height <= 0)
                    {
                        child.Arrange(element);
                        continue;
                    }
                    // Only the unindented child rectangle is arranged and added to the grid, so
                    // the indent area stays free for later children.
                    element.Width = desiredSize.Width;
                    element.Height = desiredSize.Height;
                    element.X += indent.Left;
                    element.Y += indent.Top;
                    child.Arrange(element);
                    // Занять место элемента в сетке.
                    grid.AddRectangle(element.Left, element.Right, element.Top, element.Bottom);

                }
            }
            return finalSize;
        }

        /// <summary>
        /// Same selection as PlaceRect.ChooseFromMany but without the empty-list guard. It is only
        /// called here when there is more than one candidate.
        /// </summary>
        private Rect ChooseFromMany(Size sizePlus, Point position, List<NonuniformGridDouble.GridRectangle> list)
        {
            double[] distances = new double[list.Count];
            Rect[] rects = new Rect[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                NonuniformGridDouble.GridRectangle element = list[i];
                Rect grid = new Rect(element.MinX, element.MinY, element.Width, element.Height);
                rects[i] = new Rect(0, 0, sizePlus.Width, sizePlus.Height);
                distances[i] = PlaceRect.NearCenter(grid, ref rects[i], position);
            }
            Array.Sort(distances, rects);
            // Присвоить положение элементу.
            return rects[0];
        }

        /// <summary>
        /// In Absolute mode Origin is returned unchanged.
        /// </summary>
        private Point GetAbsoluteOrigin(Size finalSize)
        {
            Point origin = Origin;
            if (OriginMode == OriginModeType.Relative)
            {
                origin.X *= finalSize.Width;
                origin.Y *= finalSize.Height;
            }
            return origin;
        }

        /// <summary>
        ///  Сдвиг координат position согласно выравниванию элемента, по умолчанию выравнить по центру.
        /// </summary>
        /// <param name="size">Размер элемента</param>
        static private void ApplyAlignment(Size size, ref Point position, HorizontalAlignment horizontal, VerticalAlignment vertical)
        {
            // PlaceInRect centres the slot on position, so moving the point by half the width
            // makes the slot's right or left edge land on the original target. For example, a
            // target of 300 with width 80 and Right alignment gives a slot of 220..300 when there
            // is no indent.
            if (horizontal == HorizontalAlignment.Right)
            {
                position.X -= size.Width * 0.5;
            }
            else if (horizontal == HorizontalAlignment.Left)
            {
                position.X += size.Width * 0.5;
            }
            // The same half-height shift on the vertical axis puts the bottom or top edge on the
            // target.
            if (vertical == VerticalAlignment.Bottom)
            {
                position.Y -= size.Height * 0.5;
            }
            else if (vertical == VerticalAlignment.Top)
            {
                position.Y += size.Height * 0.5;
            }
        }
        #endregion
    }
}
