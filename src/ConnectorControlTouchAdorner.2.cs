/*
 * Builds an enlarged, nearly invisible touch target around a ConnectorControl and routes touches
 * on it to the connector. The constructor draws a polygon covering the control plus a funnel
 * reaching three control widths to one side. It rotates the polygon about the control's centre,
 * clips it to the room available inside the jaw, and adds it as the adorner's only visual child. A
 * touch either replays as a mouse press for a locked connector, so the lock handling runs, or
 * clicks it. If the control does not sit on a Canvas inside an AbstractJaw with a set height, no
 * path is kept and the adorner lays out and renders nothing.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace WPFToothSelectionControlv2
{
    internal class ConnectorControlTouchAdorner : Adorner
    {
        private Path _path;
        private VisualCollection visualChildren;

        public ConnectorControlTouchAdorner(ConnectorControl adornedElement, double angle)
            : base(adornedElement)
        {
            visualChildren = new VisualCollection(this);

            double width = adornedElement.Width;
            double height = adornedElement.Height;

            PathGeometry path = new PathGeometry();
            path.FillRule = FillRule.Nonzero;
            PathFigure figure = new PathFigure();
            figure.IsClosed = true;
            path.Figures.Add(figure);
            figure.StartPoint = new Point(width, 0);
            // Traced with width 10 and height 20: from (10,0) up to (10,-10), out to (-30,-30),
            // down to (-30,50), back to (10,30), then round the control's own rectangle, giving
            // the control plus a funnel 4 heights tall reaching 3 widths left.
            figure.Segments.Add(new LineSegment() { Point = new Point(width, -0.5 * height) });
            figure.Segments.Add(new LineSegment() { Point = new Point(-3 * width, -1.5 * height) });
            figure.Segments.Add(new LineSegment() { Point = new Point(-3 * width, 2.5 * height) });
            figure.Segments.Add(new LineSegment() { Point = new Point(width, 1.5 * height) });
            figure.Segments.Add(new LineSegment() { Point = new Point(width, height) });
            figure.Segments.Add(new LineSegment() { Point = new Point(0, height) });
            figure.Segments.Add(new LineSegment() { Point = new Point(0, 0) });
            figure.Segments.Add(new LineSegment() { Point = new Point(width, 0) });

            _path = new Path() { Data = path };

            // The fallback brush has alpha 1, so the area is practically invisible, yet as a
            // non-null fill it still receives hit tests and touches.
            Brush brush = TryFindResource("TTSConnectorFilteredAreaBackgroundColor") as Brush ?? new SolidColorBrush(Color.FromArgb(0x01, 0x00, 0x00, 0x00));

            _path.Fill = brush;

            _path.PreviewTouchDown += new System.EventHandler<TouchEventArgs>(_path_PreviewTouchDown);


            double top = Canvas.GetTop(adornedElement);
            double left = Canvas.GetLeft(adornedElement);
            string name = adornedElement.Name;

            // The rotation pivots on the control's centre, so the funnel turns by angle around the
            // connector itself.
            _path.RenderTransform = new RotateTransform(angle, width / 2.0, height / 2.0);
            Canvas parentCanvas = adornedElement.Parent as Canvas;
            if (parentCanvas != null)
            {
                AbstractJaw jaw = parentCanvas.Parent as AbstractJaw;
                if (parentCanvas != null && jaw != null)
                {
                    if (!double.IsNaN(jaw.Height))
                    {
                        if (jaw is LowerJaw)
                        {
                            // For a lower jaw the leftward reach is limited by the room below the
                            // control, jaw.Height - top - width, capped at 3 widths and then
                            // scaled by 0.75.
                            RectangleGeometry clipGeometry = new RectangleGeometry(new Rect(-System.Math.Min(3 * width, jaw.Height - top - width) * 0.75, -1.5 * height,
                                System.Math.Min(3 * width, jaw.Height - top - width) * 0.75 + width, 4 * height));
                            _path.Clip = clipGeometry;
                        }
                        else
                        {
                            // Otherwise the reach uses top, the room above the control; for
                            // example, width 10, height 20 and top 15 give min(30,15)*0.75 =
                            // 11.25, so the clip spans x from -11.25 to 10 and y from -30 to 50.
                            RectangleGeometry clipGeometry = new RectangleGeometry(new Rect(-System.Math.Min(3 * width, top) * 0.75, -1.5 * height,
                                System.Math.Min(3 * width, top) * 0.75 + width, 4 * height));
                            _path.Clip = clipGeometry;
                        }
                        visualChildren.Add(_path);
                        adornedElement.IsVisibleChanged +=
                            new DependencyPropertyChangedEventHandler(adornedElement_IsVisibleChanged);

                        // Called once by hand so the adorner's visibility matches the control's
                        // current state, not only after the next change.
                        adornedElement_IsVisibleChanged(AdornedElement,
                            new DependencyPropertyChangedEventArgs());

                        return;
                    }
                }
            }
            // No path is kept, so MeasureOverride and ArrangeOverride return an empty size, and
            // nothing was added to visualChildren.
            _path = null;
        }

        void _path_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            ConnectorControl connector = AdornedElement as ConnectorControl;
            if (connector == null) return;

            if (connector.IsLocked)
            {
                // A locked connector gets a synthesized left-button preview mouse-down, so the
                // touch goes through the same lock handling as a mouse press instead of toggling.
                AdornedElement.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, e.Timestamp, MouseButton.Left)
                {
                    RoutedEvent = Mouse.PreviewMouseDownEvent,
                    Source = AdornedElement
                });
            }
            else
            {
                // An unlocked connector toggles through FireOnClick, because the touch lands on
                // the adorner rather than on the control.
                connector.FireOnClick();
            }
            e.Handled = true;
        }

        private void adornedElement_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hidden, rather than Collapsed, keeps the adorner's layout slot while the control is
            // not visible.
            Visibility = AdornedElement.IsVisible ? Visibility.Visible : Visibility.Hidden;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (_path == null) return new Size();
            _path.Measure(constraint);
            return _path.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_path == null) return new Size();
            _path.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                // This is zero when construction found no jaw, because the path is added only on
                // that branch.
                return visualChildren.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }
    }
}
