using System.Windows;
using System.Windows.Controls;
using Ralrilor.Algorithm;
using System.Collections.Generic;
using System;
using Iveonik.Algorithm;

namespace Iveonik.WordCloud
{
    /// <summary>
    /// Создает облако из элементов.
    /// </summary>
    public class CloudPanel : Panel
    {
        /// <summary>
        /// Тип значения точки отсчета координат на элементе CloudPanel.
        /// </summary>
        public enum OriginModeType
        {
            /// <summary>
            /// Относительное знаячение. 0.5, 0.5 - центр.
            /// </summary>
            Relative,
            /// <summary>
            /// Абсолютное значение.
            /// </summary>
            Absolute
        };

        public static readonly DependencyProperty OriginProperty =
            DependencyProperty.Register(
                "Origin",
                typeof(Point),
                typeof(CloudPanel),
                new PropertyMetadata(new Point(0.5,0.5)));

        public static readonly DependencyProperty OriginModeProperty =
            DependencyProperty.Register(
                "OriginMode",
                typeof(OriginModeType),
                typeof(CloudPanel),
                new PropertyMetadata(OriginModeType.Relative));

        public static readonly DependencyProperty DesiredPositionProperty =
            DependencyProperty.RegisterAttached(
                "DesiredPosition",
                typeof(Point),
                typeof(CloudPanel),
                new PropertyMetadata(new Point(0,0)));

        public static readonly DependencyProperty IndentProperty =
            DependencyProperty.RegisterAttached(
                "Indent",
                typeof(Thickness),
                typeof(CloudPanel),
                new PropertyMetadata(new Thickness()));

        /// <summary>
        /// Точка отсчета координат.
        /// </summary>
        public Point Origin
        {
            set { this.SetValue(OriginProperty, value); }
            get { return (Point)this.GetValue(OriginProperty); }
        }

        /// <summary>
        /// Тип значения Origin.
        /// </summary>
        public OriginModeType OriginMode
        {
            set { this.SetValue(OriginModeProperty, value); }
            get { return (OriginModeType)this.GetValue(OriginModeProperty); }
        }

        public static void SetDesiredPosition(
            UIElement element, Point value)
        {
            element.SetValue(DesiredPositionProperty, value);
        }

        public static Point GetDesiredPosition(UIElement element)
        {
            return (Point)element.GetValue(DesiredPositionProperty);
        }

        public static void SetIndent(
            UIElement element, Thickness value)
        {
            element.SetValue(IndentProperty, value);
        }

        public static Thickness GetIndent(UIElement element)
        {
            return (Thickness)element.GetValue(IndentProperty);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double areaSum = 0;
            double maxSize = 0;
            double minSize = 0;
            foreach (UIElement element in Children)
            {
                element.Measure(availableSize);

                if (!element.DesiredSize.IsEmpty)
                {
                    Thickness indent = GetIndent(element);
                    double width = element.DesiredSize.Width + indent.Left + indent.Right;
                    double height = element.DesiredSize.Height + indent.Top + indent.Bottom;

                    areaSum += width * height;
                    minSize = Math.Max(minSize, height);
                    maxSize = Math.Max(maxSize, width);
                }
            }

            // Подсчитываем желаемый размер панели
            Size size = new Size();
            size.Width = Math.Min(availableSize.Width,
                                  Math.Max(Math.Sqrt(areaSum) * 1.5, maxSize));
            size.Height = 0.0 < size.Width
                              ? Math.Min(availableSize.Height,
                                         Math.Max(areaSum * 1.5 / size.Width, minSize))
                              : 0.0;
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if ((0 < finalSize.Width) && (0 < finalSize.Height) && (0 < Children.Count))
            {
                Point origin = GetAbsoluteOrigin(finalSize);

                NonuniformGridDouble ngrid = new NonuniformGridDouble(Children.Count,
                    0, finalSize.Width, 0, finalSize.Height);

                foreach (UIElement element in Children)
                {
                    
                    if(element.Visibility == Visibility.Collapsed)
                        continue;

                    Size elementSize = element.DesiredSize;
                    if ((0 >= elementSize.Width) || (0 >= elementSize.Height))
                        continue;

                    // Подсчитываем индент
                    Thickness indent = GetIndent(element);
                    Size elementSizePlus = new Size(
                        elementSize.Width + indent.Left + indent.Right,
                        elementSize.Height + indent.Top + indent.Bottom);

                    // Подсчитываем сдвижку, если будет выравнивание
                    Point position = GetDesiredPosition(element);
                    position.X = position.X * (finalSize.Width - origin.X) + origin.X;
                    position.Y = -position.Y * (finalSize.Height - origin.Y) + origin.Y;

                    HorizontalAlignment horizontal = HorizontalAlignment.Center;
                    VerticalAlignment vertical = VerticalAlignment.Center;
                    if (element is FrameworkElement)
                    {
                        FrameworkElement el = (FrameworkElement)element;
                        horizontal = el.HorizontalAlignment;
                        vertical = el.VerticalAlignment;
                    }
                    ApplyAlignment(elementSize, ref position, horizontal, vertical);
                    

                    List<NonuniformGridDouble.GridRectangle> vacantList =
                        ngrid.GetEmptyRectangles(
                        new NonuniformGridDouble.GridSize(elementSizePlus.Width, elementSizePlus.Height),
                        new NonuniformGridDouble.GridSize(elementSize.Width, elementSize.Height) );


                    Rect rect = new Rect();
                    if (1 < vacantList.Count)
                    {
                        rect = ChooseFromMany(elementSizePlus, position, vacantList);
                    }
                    else if (0 < vacantList.Count)
                    {
                        if ((vacantList[0].Width >= elementSize.Width) &&
                            (vacantList[0].Height >= elementSize.Height))
                        {
                            Rect vacant = new Rect(
                                vacantList[0].MinX, vacantList[0].MinY,
                                vacantList[0].Width, vacantList[0].Height);

                            // Если не вмещается, сжимаем отступы, если есть
                            if ((vacant.Width < elementSizePlus.Width) ||
                                (vacant.Height < elementSizePlus.Height))
                            {
                                if (vacant.Width < elementSizePlus.Width)
                                {
                                    double multi = (vacant.Width - elementSize.Width) / (indent.Left + indent.Right);
                                    indent.Left *= multi;
                                    indent.Right *= multi;
                                }
                                if (vacant.Height < elementSizePlus.Height)
                                {
                                    double multi = (vacant.Height - elementSize.Height) / (indent.Top + indent.Bottom);
                                    indent.Top *= multi;
                                    indent.Bottom *= multi;
                                }
                                elementSizePlus = new Size(
                                    elementSize.Width + indent.Left + indent.Right,
                                    elementSize.Height + indent.Top + indent.Bottom);
                            }

                            rect.Width = elementSizePlus.Width;
                            rect.Height = elementSizePlus.Height;

                            PlaceRect.NearCenter(vacant, ref rect, position);
                        }
                    }

                    if ((0 >= rect.Width) || (0 >= rect.Height))
                    {
                        // Если не можем его расположить, то прячем элемент так же, как и при уменьшении размера
                        element.Arrange(rect);
                        continue;
                    }
                    
                    // Ставим 
                    rect.Width = elementSize.Width;
                    rect.Height = elementSize.Height;
                    rect.X += indent.Left;
                    rect.Y += indent.Top;

                    element.Arrange(rect);
                    ngrid.AddRectangle(rect.Left, rect.Right, rect.Top, rect.Bottom);
                }
            }

            // Мы не можем делать арендж больше финалсайз
            return finalSize;
        }

        private Rect ChooseFromMany(Size sizePlus, Point position, List<NonuniformGridDouble.GridRectangle> list)
        {
            double[] rates = new double[list.Count];
            Rect[] newRects = new Rect[list.Count];

            int i;

            // 1. Размещаем каждый прямоугольник рядом с позицией элемента (или же как ближе получится)
            for (i = 0; i < list.Count; i ++)
            {
                NonuniformGridDouble.GridRectangle newRect = list[i];
                Rect vacant = new Rect(
                    newRect.MinX, newRect.MinY,
                    newRect.Width, newRect.Height);

                newRects[i] = new Rect(0.0, 0.0, sizePlus.Width, sizePlus.Height);

                rates[i] = PlaceRect.NearCenter(
                    vacant, ref newRects[i], position );
            }

            // 2. Сортируем расстояния вместе с прямоугольниками
            Array.Sort(rates, newRects);

            // Возвращаем один из прямоугольников
            return newRects[0];
        }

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

        private static void ApplyAlignment(Size size, ref Point position,
            HorizontalAlignment horizontal, VerticalAlignment vertical)
        {
            if (horizontal == HorizontalAlignment.Right)
            {
                position.X -= size.Width / 2;
            }
            else if (horizontal == HorizontalAlignment.Left)
            {
                position.X += size.Width / 2;
            }

            if (vertical == VerticalAlignment.Bottom)
            {
                position.Y -= size.Height / 2;
            }
            else if (vertical == VerticalAlignment.Top)
            {
                position.Y += size.Height / 2;
            }
        }
    }
}
