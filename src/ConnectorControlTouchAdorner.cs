/*
 * Attaches a larger touch target to a connector: a closed path covering the connector and widening
 * into a funnel toward negative x, rotated by the given angle about the connector's centre. The
 * funnel is clipped so it extends less far when the connector sits near the jaw's edge. A touch on
 * the path either replays a left mouse press on a locked connector, so its lock handling runs, or
 * toggles the connector directly. The adorner's visibility follows the connector's. If the
 * connector is not in a Canvas whose parent is an AbstractJaw with a set height, no path is kept
 * and the adorner measures to zero size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WPFToothSelectionControlv2
{
    class ConnectorControlTouchAdorner : Adorner
    {
        protected override int VisualChildrenCount
        {
            get
            {
                return visualChildren.Count;
            }
        }

        private Path _path;
        VisualCollection visualChildren;
        /// <summary>
        /// The outline, with width 10 and height 20, runs (10,0), (10,-10), (-30,-30), (-30,50),
        /// (10,30), (10,20), (0,20), (0,0) and back to (10,0). That is the connector rectangle plus
        /// a funnel 4 heights tall reaching 3 widths to the left.
        /// </summary>
        public ConnectorControlTouchAdorner(ConnectorControl adornedElement, double angle)
            : base(adornedElement)
        {
            visualChildren = new VisualCollection(this);

            double width = adornedElement.Width;
            double height = adornedElement .Height;
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.FillRule = FillRule.Nonzero;

            PathFigure pathFigure = new PathFigure();
            pathFigure.IsClosed = true;
            pathGeometry.Figures.Add(pathFigure);
            pathFigure.StartPoint = new Point(width, 0);

            LineSegment lineSegment = new LineSegment
            {
                Point = new Point(width, -0.5 * height)
            };
            pathFigure.Segments.Add(lineSegment);

            lineSegment = new LineSegment
            {
                Point = new Point(-3 * width, -1.5 * height)
            };
            pathFigure.Segments.Add(lineSegment);

            lineSegment = new LineSegment
            {
                Point = new Point(-3 * width, 2.5 * height)
            };
            pathFigure.Segments.Add(lineSegment);

            lineSegment = new LineSegment
            {
                Point = new Point(width, 1.5 * height)
            };
            pathFigure.Segments.Add(lineSegment);

            lineSegment = new LineSegment
            {
                Point = new Point(width, height)
            };
            pathFigure.Segments.Add(lineSegment);

            lineSegment = new LineSegment
            {
                Point = new Point(0, height)
            };
            pathFigure.Segments.Add(lineSegment);

            lineSegment = new LineSegment
            {
                Point = new Point(0, 0)
            };
            pathFigure.Segments.Add(lineSegment);


            lineSegment = new LineSegment
            {
                Point = new Point(width, 0)
            };
            pathFigure.Segments.Add(lineSegment);

            Path path = new Path();
            path.Data = pathGeometry;

            _path = path;

            // A fully transparent brush is still hit-testable in WPF, unlike a null fill, so the
            // default keeps the shape invisible but still able to receive touches.
            Brush color = TryFindResource("ConnectorControlTouchAdorner_ShadowColor") as Brush;
            if (color == null)
                color = new SolidColorBrush(Color.FromArgb(00, 00, 00, 00));

            _path.Fill = color;
            _path.PreviewTouchDown += new System.EventHandler<System.Windows.Input.TouchEventArgs>(_path_PreviewTouchDown);

            var top = Canvas.GetTop(adornedElement);
            var left = Canvas.GetLeft(adornedElement);

            var name = adornedElement.Name;
            // The rotation applies to the clipped shape as a whole. The clip rectangles below are
            // therefore given in the path's unrotated coordinates.
            this._path.RenderTransform = new RotateTransform(angle, width / 2, height / 2);
            if (adornedElement.Parent is not Canvas canvas || canvas.Parent is not AbstractJaw jaw || double.IsNaN(jaw.Height))
            {
                this._path = null;
            }
            else
            {

                if (jaw is LowerJaw)
                {
                    // The funnel reaches at most three quarters of the smaller of 3 widths and the
                    // room left below the connector inside the jaw. The clip's vertical span, from
                    // -1.5 to 2.5 heights, matches the outline.
                    _path.Clip = new RectangleGeometry(new Rect(-Math.Min(3 * width, jaw.Height - top - width) * 0.75, -1.5 * height,
                        Math.Min(3 * width, jaw.Height - top - width) * 0.75 + width, 4 * height));
                }
                else
                {
                    // The available room here is the connector's top offset. For example, with
                    // width 10 and top 20, min(30, 20) * 0.75 = 15, so the clip spans x from -15
                    // to 10.
                    _path.Clip = new RectangleGeometry(new Rect(-Math.Min(3 * width, top) * 0.75, -1.5 * height,
                     Math.Min(3 * width, top) * 0.75 + width, 4 * height));
                }

                visualChildren.Add(_path);
                this.AdornedElement.IsVisibleChanged
                    += new DependencyPropertyChangedEventHandler(adornedElement_IsVisibleChanged);

                // Called once immediately so the initial visibility matches the connector's. The
                // handler ignores the empty event arguments.
                adornedElement_IsVisibleChanged(
                    this.AdornedElement, new DependencyPropertyChangedEventArgs());
            }
        }

        void _path_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            var connenctorControl = AdornedElement as ConnectorControl;
            if (connenctorControl == null)
                return;

            if (connenctorControl.IsLocked)
            {
                // Raised as a left-button preview mouse-down on the connector, so that its
                // locked-press handling, including the lock notification, runs as it does for a
                // mouse press.
                AdornedElement.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = Mouse.PreviewMouseDownEvent, Source = AdornedElement });
            }
            else
            {
                connenctorControl.FireOnClick();
            }
            // Marking the touch handled ends its routing here, so the touch does not also act on
            // the elements under it.
            e.Handled = true;
        }

        void adornedElement_IsVisibleChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            this.Visibility = this.AdornedElement.IsVisible ?
                Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// With no path there are no visual children, so a zero size is reported.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if (this._path == null)
                return new Size(0, 0);

            this._path.Measure(constraint);
            return this._path.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this._path == null)
                return new Size(0, 0);

            this._path.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// Only called for indexes below VisualChildrenCount, which is zero when the path was
        /// dropped.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }
    }
}
