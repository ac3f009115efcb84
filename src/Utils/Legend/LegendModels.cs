/*
 * Keeps legend entries as unique text-to-color pairs and picks a font size at which the widest
 * legend text fits one row of a given area. DetermineFontSizeFittingAllLegendItem finds the widest
 * string at the base size, derives a size ceiling from the area's smaller side, and gives each
 * string an equal share of the height. GetTextDimensionInfo scales the base size into that row,
 * clamps it, measures again and shrinks once more if the text plus a margin is too wide.
 */
namespace WPFToothSelectionControlv2.Utils.Legend
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    public class Legend : ILegend
    {
        /// <summary>
        /// Keys are legend texts and must be unique; values are their colors.
        /// </summary>
        private Dictionary<string, Color> _legend;

        public Legend()
        {
            _legend = new Dictionary<string, Color>();
        }

        public void AddLegend(string text, Color color)
        {
            // Duplicate text throws ArgumentException, so an entry's color can only change by
            // removing it and adding it again.
            if (_legend.ContainsKey(text))
                throw new ArgumentException("The legend text already has been added" + text, "AddLegend");
            else
                _legend.Add(text, color);
        }

        public void RemoveLegend(string key)
        {
            // Removing an absent key does nothing, since Dictionary.Remove then just returns
            // false.
            _legend.Remove(key);
        }

        internal bool IsEmpty
        {
            get { return _legend.Count == 0; }
        }

        internal int Count
        {
            get { return _legend.Count; }
        }

        internal Dictionary<string, Color> LegendPair
        {
            // Returns the live dictionary instance, so changes made through it alter this legend.
            get { return _legend; }
        }
    }

    public class TextDimensionInfo
    {
        public TextDimensionInfo(int fontSize, double height)
        {
            this.FontSize = fontSize;
            this.Height = height;
        }

        public int FontSize { get; private set; }
        public double Height { get; private set; }
    }

    public class LegendRenderHelper
    {
        private double _maxFontSize;
        private double _fontSize;
        private Typeface _typeface;
        private FontFamily _fontFamily = new FontFamily("Calibri, Arial");
        private double _pixelsPerDip;

        private double _space = 0.1;

        public LegendRenderHelper(FontFamily fontFamily, double fontSize, double maxFontSize,
            double pixelsPerDip)
        {
            this._maxFontSize = maxFontSize;
            this._fontSize = fontSize;
            this._fontFamily = fontFamily;
            this._typeface = new Typeface(_fontFamily, 
                System.Windows.FontStyles.Normal, 
                System.Windows.FontWeights.Normal, 
                new FontStretch());
            this._pixelsPerDip = pixelsPerDip;
        }

        public TextDimensionInfo DetermineFontSizeFittingAllLegendItem(IEnumerable<string> stringList, System.Windows.Size availSpace)
        {
            string s = GetMaxStringLength(stringList);
            // The smaller side sets the ceiling: above 700 the configured maximum, from just over
            // 70 up to 700 a linear ramp, and at 70 or below 8, equal to the floor.
            double totalWidth = Math.Min(availSpace.Width, availSpace.Height);
            double minFontSize = 8;
            double maxFontSize = 8;

            if (totalWidth > 700)
                maxFontSize = _maxFontSize;
            else if (totalWidth <= 700 && totalWidth > 70)
            {
                // Ramp from 8 near 70 to 88 at 700; a side of 385 gives (1 + 10 * 0.5) * 8 = 48.
                maxFontSize = GetTruncatedValue(((1 + 10 * ((totalWidth - 70) / (700 - 70))) * minFontSize));
            }

            // Each row gets the full width and the height divided by the string count, truncated
            // to a whole number; the list is enumerated again here after GetMaxStringLength.
            return GetTextDimensionInfo(s,
                new Size(
                    availSpace.Width,
                    (int)(availSpace.Height / stringList.Count())),
                  minFontSize, maxFontSize);
        }

        private TextDimensionInfo GetTextDimensionInfo(string s, Size layoutSize, double minFontSize, double maxFontSize)
        {
            // With no gap between floor and ceiling the floor is used directly, as for any side of
            // 70 or less.
            if (maxFontSize == minFontSize)
                return new TextDimensionInfo(GetTruncatedValue(minFontSize), layoutSize.Height);

            // Reached when the configured maximum is below 8; the base font size is then returned
            // unscaled.
            if (maxFontSize <= minFontSize)
                return new TextDimensionInfo(GetTruncatedValue(_fontSize), layoutSize.Height);

            Size size = GetSampleSize(s, _fontSize);
            double sampleHeight = size.Height;
            double sampleWidth = size.Width;

            double reducingRatioBasedOnHeight = (layoutSize.Height) / sampleHeight;
            double reducingRatioBasedOnWidth = layoutSize.Width / sampleWidth;
            double reducingRatio = reducingRatioBasedOnHeight < reducingRatioBasedOnWidth ?
                        reducingRatioBasedOnHeight : reducingRatioBasedOnWidth;

            double fontSize = _fontSize * reducingRatio;

            if (fontSize < minFontSize)
                fontSize = minFontSize;
            else if (fontSize > maxFontSize)
                fontSize = maxFontSize;

            size = GetSampleSize(s, fontSize);
            sampleWidth = size.Width;
            sampleHeight = size.Height;

            // Adds 1.1 times the font size to the measured text width.
            double totalWidth = sampleWidth + (1 + _space) * fontSize;

            if (totalWidth > layoutSize.Width)
            {
                // Example: width 200 and text 180 at size 20 give 180 + 22 = 202, ratio 200 / 203,
                // size about 19.7, truncated to 19; the height is scaled by the same ratio but not
                // floored.
                double newReducingRatio = layoutSize.Width / (1 + totalWidth);

                fontSize = fontSize * newReducingRatio;
                if (fontSize < minFontSize)
                    fontSize = minFontSize;

                return new TextDimensionInfo(GetTruncatedValue(fontSize),
                    size.Height * newReducingRatio);
            }
            else
                return new TextDimensionInfo(GetTruncatedValue(fontSize), size.Height);
        }

        public static int GetTruncatedValue(double d)
        {
            // Truncates toward zero, so 19.7 gives 19 and -2.5 gives -2.
            return (int)Math.Truncate(d);
        }

        private Size GetSampleSize(string s, double fontSize)
        {
            FormattedText ft = CreateFormattedText(s, fontSize);
            return new Size(ft.WidthIncludingTrailingWhitespace, ft.Height);
        }

        /// <summary>
        /// Chooses by width measured at the base font size, not by character count; a null list
        /// gives an empty string and ties keep the earlier string.
        /// </summary>
        private string GetMaxStringLength(IEnumerable<string> strings)
        {
            string maxLengthString = string.Empty;

            if (strings == null)
                return maxLengthString;

            double maxWidth = 0;

            foreach (string s in strings)
            {
                FormattedText ft = CreateFormattedText(s, _fontSize);

                if (maxWidth < ft.WidthIncludingTrailingWhitespace)
                {
                    maxWidth = ft.WidthIncludingTrailingWhitespace;
                    maxLengthString = s;
                }
            }

            return maxLengthString;
        }

        private FormattedText CreateFormattedText(string s, double fontSize)
        {
            // Culture, flow direction and brush are fixed, so only the string and size vary
            // between measurements.
            return new FormattedText(s,
                new System.Globalization.CultureInfo("en-us"),
                System.Windows.FlowDirection.LeftToRight,
                _typeface,
                fontSize,
                new SolidColorBrush(System.Windows.Media.Colors.Black),
                _pixelsPerDip);
        }
    }
}
