using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using DentalConfig;
using WPFToothSelectionControlv2.Utils;
using WPFToothSelectionControlv2.Utils.ImageProcessing;
using WPFToothSelectionControlv2.Utils.Visitors;

namespace WPFToothSelectionControlv2
{
    /// <summary>
    /// One tooth of a jaw. It shows its image, tinted by HighlightColor, and places its label, the
    /// jaw's ToothLabel named "l" + ToothId, at its own Canvas position plus the label's LabelLeft
    /// and LabelTop. A completed left click raises Click.
    /// </summary>
    public partial class ToothControl : UserControl, IDisposable
    {
        public static readonly DependencyProperty LabelLeftProperty = DependencyProperty.RegisterAttached(
            "LabelLeft", typeof(double), typeof(ToothControl), new PropertyMetadata(0.0));
        public static readonly DependencyProperty LabelTopProperty = DependencyProperty.RegisterAttached(
            "LabelTop", typeof(double), typeof(ToothControl), new PropertyMetadata(0.0));

        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ToothControl));

        private const double ClickedScale = 0.9;
        private static readonly Effect ClickedEffect = CreateGlow(Colors.DeepSkyBlue);
        private static readonly Effect MouseOverEffect = CreateGlow(Colors.White);

        private bool _clicked;
        private bool _mouseOver;
        private bool _decreaseSizeWhenClicked = true;
        // Black is the colour of "no key": the image is shown untinted.
        private Color _highlightColor = Colors.Black;
        private bool _imageOutdated = true;
        private ToothDisplayMode _toothNumberDisplayMode;
        private string _toothColorKey;
        private bool _connectorEnabled = true;
        private bool _connectorSelected;
        private bool _allowDragDropCopyToothControl;
        private System.Drawing.Bitmap _originalImage;
        // The label offset of the arch description while a notation's own offset replaces it.
        private Point? _layoutLabelOffset;
        private bool _pressed;
        private Point _pressPoint;
        private bool _disposed;

        public ToothControl()
        {
            InitializeComponent();
            this.Loaded += (sender, e) => UpdateControl();
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public event ToothColorKeyChangedHandler ToothColorKeyChanged;

        /// <summary>
        /// The FDI id, taken from the x:Name "tooth" + id.
        /// </summary>
        public string ToothId
        {
            get { return this.Name.Substring(5); }
        }

        internal AbstractJaw Jaw { get; set; }

        /// <summary>
        /// While false, property changes are kept and drawn with the next change made while true.
        /// </summary>
        public bool UpdateControlOnSinglePropertyChanged { get; set; } = true;

        public bool Clicked
        {
            get { return _clicked; }
            set { _clicked = value; OnAppearanceChanged(); }
        }

        public bool MouseOver
        {
            get { return _mouseOver; }
            set { _mouseOver = value; OnAppearanceChanged(); }
        }

        public bool DecreaseSizeWhenClicked
        {
            get { return _decreaseSizeWhenClicked; }
            set { _decreaseSizeWhenClicked = value; OnAppearanceChanged(); }
        }

        public Color HighlightColor
        {
            get { return _highlightColor; }
            set
            {
                _highlightColor = value;
                _imageOutdated = true;
                OnAppearanceChanged();
            }
        }

        public ToothDisplayMode ToothNumberDisplayMode
        {
            get { return _toothNumberDisplayMode; }
            set { _toothNumberDisplayMode = value; OnAppearanceChanged(); }
        }

        /// <summary>
        /// The legend key whose colour the tooth takes; null for none.
        /// </summary>
        public string ToothColorKey
        {
            get { return _toothColorKey; }
            set
            {
                if (_toothColorKey == value)
                    return;
                string oldKey = _toothColorKey;
                _toothColorKey = value;
                ToothColorKeyChanged?.Invoke(oldKey, value, this);
            }
        }

        public bool ConnectorEnabled
        {
            get { return _connectorEnabled; }
            set
            {
                _connectorEnabled = value;
                this.Jaw.SetConnectorEnabledForTooth(this.ToothId, value);
            }
        }

        public bool ConnectorSelected
        {
            get { return _connectorSelected; }
            set
            {
                _connectorSelected = value;
                this.Jaw.SetConnectorStateForTooth(this.ToothId, value);
            }
        }

        /// <summary>
        /// Takes the state the jaw reports, without calling the jaw again.
        /// </summary>
        internal void SetConnectorEnabledState(bool state)
        {
            _connectorEnabled = state;
        }

        internal void SetConnectorSelectionState(bool state)
        {
            _connectorSelected = state;
        }

        public bool AllowDragDropCopyToothControl
        {
            get { return _allowDragDropCopyToothControl; }
            set
            {
                _allowDragDropCopyToothControl = value;
                this.AllowDrop = value;
            }
        }

        public DragDropCopyToothControlHandler DragDropCopyToothControlHandler { get; set; }

        public static double GetLabelLeft(DependencyObject element)
        {
            return (double)element.GetValue(LabelLeftProperty);
        }

        public static void SetLabelLeft(DependencyObject element, double value)
        {
            element.SetValue(LabelLeftProperty, value);
        }

        public static double GetLabelTop(DependencyObject element)
        {
            return (double)element.GetValue(LabelTopProperty);
        }

        public static void SetLabelTop(DependencyObject element, double value)
        {
            element.SetValue(LabelTopProperty, value);
        }

        public void AcceptVisitor(Visitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Sets the label's text in its own font, size and offset.
        /// </summary>
        public void SetToothNumber(string text)
        {
            SetToothNumber(text, null);
        }

        /// <summary>
        /// A null font keeps the label's own font.
        /// </summary>
        public void SetToothNumber(string text, FontFamily font)
        {
            ApplyToothNumber(text, font, null, null);
        }

        public void SetToothNumber(string text, FontFamily font, Point offset, double fontSize)
        {
            ApplyToothNumber(text, font, offset, fontSize);
        }

        private void ApplyToothNumber(string text, FontFamily font, Point? offset, double? fontSize)
        {
            ToothLabel label = this.Label;
            if (label == null)
                return;

            label.Text = text;
            if (font != null)
                label.FontFamily = font;
            else
                label.ClearValue(FontFamilyProperty);
            label.FontSize = fontSize ?? this.Jaw.LabelFontSize;

            if (offset.HasValue)
            {
                if (!_layoutLabelOffset.HasValue)
                    _layoutLabelOffset = new Point(GetLabelLeft(label), GetLabelTop(label));
                SetLabelLeft(label, offset.Value.X);
                SetLabelTop(label, offset.Value.Y);
            }
            else if (_layoutLabelOffset.HasValue)
            {
                SetLabelLeft(label, _layoutLabelOffset.Value.X);
                SetLabelTop(label, _layoutLabelOffset.Value.Y);
                _layoutLabelOffset = null;
            }
            UpdateLabel(label);
        }

        /// <summary>
        /// Clears the colour key, the click, the hover and the connector selection.
        /// </summary>
        public void ResetControl()
        {
            this.ToothColorKey = null;
            this.Clicked = false;
            this.MouseOver = false;
            this.ConnectorSelected = false;
        }

        private ToothLabel Label
        {
            get { return this.Jaw?.GetToothLabelByToothId(this.ToothId); }
        }

        private void OnAppearanceChanged()
        {
            if (this.UpdateControlOnSinglePropertyChanged)
                UpdateControl();
        }

        private void UpdateControl()
        {
            if (_disposed)
                return;

            if (_imageOutdated)
            {
                if (_highlightColor == Colors.Black)
                {
                    toothImage.Source = ImageProvider.GetToothImage(this.ToothId);
                }
                else
                {
                    using (System.Drawing.Bitmap tinted = BitmapFilter.Color(this.OriginalImage, _highlightColor))
                        toothImage.Source = ImageHelper.ToBitmapSource(tinted);
                }
                _imageOutdated = false;
            }

            double scale = _clicked && _decreaseSizeWhenClicked ? ClickedScale : 1.0;
            clickScale.ScaleX = scale;
            clickScale.ScaleY = scale;
            toothImage.Effect = _clicked ? ClickedEffect : _mouseOver ? MouseOverEffect : null;

            ToothLabel label = this.Label;
            if (label != null)
                UpdateLabel(label);
        }

        private void UpdateLabel(ToothLabel label)
        {
            Canvas.SetLeft(label, Canvas.GetLeft(this) + GetLabelLeft(label));
            Canvas.SetTop(label, Canvas.GetTop(this) + GetLabelTop(label));

            bool shown = _toothNumberDisplayMode == ToothDisplayMode.Always
                || (_toothNumberDisplayMode == ToothDisplayMode.OnMouseOver && _mouseOver);
            label.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
        }

        private System.Drawing.Bitmap OriginalImage
        {
            get
            {
                if (_originalImage == null)
                    _originalImage = ImageHelper.ToWinFormsBitmap(ImageProvider.GetToothImage(this.ToothId));
                return _originalImage;
            }
        }

        private static Effect CreateGlow(Color color)
        {
            var glow = new DropShadowEffect { Color = color, ShadowDepth = 0, BlurRadius = 40, Opacity = 1 };
            glow.Freeze();
            return glow;
        }

        #region Click and drag-drop copy

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _pressed = true;
            _pressPoint = e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!_pressed || !_allowDragDropCopyToothControl || e.LeftButton != MouseButtonState.Pressed)
                return;

            Vector moved = e.GetPosition(this) - _pressPoint;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            // A drag is no click.
            _pressed = false;
            ReleaseMouseCapture();
            DragDrop.DoDragDrop(this, new DataObject(typeof(ToothControl), this), DragDropEffects.Copy);
            // DoDragDrop takes the button's release, so the jaw's release handling never sees it.
            this.Jaw?.tc_MouseLeftButtonUp(this, null);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            bool completed = _pressed && new Rect(this.RenderSize).Contains(e.GetPosition(this));
            _pressed = false;
            ReleaseMouseCapture();
            if (completed)
                RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            _pressed = false;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effects = DragSource(e) != null ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            ToothControl source = DragSource(e);
            if (source != null)
            {
                this.DragDropCopyToothControlHandler?.Invoke(source, this);
                e.Handled = true;
            }
        }

        private ToothControl DragSource(DragEventArgs e)
        {
            var source = e.Data.GetData(typeof(ToothControl)) as ToothControl;
            return _allowDragDropCopyToothControl && source != null && source != this ? source : null;
        }

        #endregion

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (_originalImage != null)
            {
                _originalImage.Dispose();
                _originalImage = null;
            }
            toothImage.Source = null;
            this.ToothColorKeyChanged = null;
            this.DragDropCopyToothControlHandler = null;
        }
    }
}
