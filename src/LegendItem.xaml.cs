using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFToothSelectionControlv2
{
    /// <summary>
    /// One legend row: a marker in the legend colour beside the legend text.
    /// </summary>
    public partial class LegendItem : UserControl
    {
        public static readonly DependencyProperty ItemTextProperty = DependencyProperty.Register(
            "ItemText", typeof(string), typeof(LegendItem), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty MarkerBorderBrushProperty = DependencyProperty.Register(
            "MarkerBorderBrush", typeof(Brush), typeof(LegendItem), new PropertyMetadata(Brushes.Black));
        public static readonly DependencyProperty MarkerBorderThicknessProperty = DependencyProperty.Register(
            "MarkerBorderThickness", typeof(Thickness), typeof(LegendItem), new PropertyMetadata(new Thickness(1)));
        public static readonly DependencyProperty TextBackgroundProperty = DependencyProperty.Register(
            "TextBackground", typeof(Brush), typeof(LegendItem), new PropertyMetadata(Brushes.White));
        public static readonly DependencyProperty TextForegroundProperty = DependencyProperty.Register(
            "TextForeground", typeof(Brush), typeof(LegendItem), new PropertyMetadata(Brushes.Black));
        public static readonly DependencyProperty TextStrokeThicknessProperty = DependencyProperty.Register(
            "TextStrokeThickness", typeof(double), typeof(LegendItem), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TextFontSizeProperty = DependencyProperty.Register(
            "TextFontSize", typeof(double), typeof(LegendItem), new PropertyMetadata(12.0));

        public LegendItem()
        {
            InitializeComponent();
        }

        public LegendItem(string text, Color markerColor, Color textBackgroundColor, Color textColor,
            double fontSize, double borderThickness, FontFamily fontFamily)
            : this()
        {
            this.ItemText = text;
            marker.Background = new SolidColorBrush(markerColor);
            this.TextBackground = new SolidColorBrush(textBackgroundColor);
            this.TextForeground = new SolidColorBrush(textColor);
            this.TextFontSize = fontSize;
            this.MarkerBorderThickness = new Thickness(borderThickness);
            this.FontFamily = fontFamily;
        }

        public string ItemText
        {
            get { return (string)GetValue(ItemTextProperty); }
            set { SetValue(ItemTextProperty, value); }
        }

        public Brush MarkerBorderBrush
        {
            get { return (Brush)GetValue(MarkerBorderBrushProperty); }
            set { SetValue(MarkerBorderBrushProperty, value); }
        }

        public Thickness MarkerBorderThickness
        {
            get { return (Thickness)GetValue(MarkerBorderThicknessProperty); }
            set { SetValue(MarkerBorderThicknessProperty, value); }
        }

        public Brush TextBackground
        {
            get { return (Brush)GetValue(TextBackgroundProperty); }
            set { SetValue(TextBackgroundProperty, value); }
        }

        public Brush TextForeground
        {
            get { return (Brush)GetValue(TextForegroundProperty); }
            set { SetValue(TextForegroundProperty, value); }
        }

        public double TextStrokeThickness
        {
            get { return (double)GetValue(TextStrokeThicknessProperty); }
            set { SetValue(TextStrokeThicknessProperty, value); }
        }

        public double TextFontSize
        {
            get { return (double)GetValue(TextFontSizeProperty); }
            set { SetValue(TextFontSizeProperty, value); }
        }
    }
}
