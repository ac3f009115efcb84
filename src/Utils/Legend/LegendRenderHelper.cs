/*
 * Picks a font size at which the widest of a set of legend strings fits its share of an available
 * area. DetermineFontSizeFittingAllLegendItem finds the widest string at the base size, derives an
 * upper size bound from the area's shorter side, and gives each string an equal slice of the
 * height. GetTextDimensionInfo then scales the base size to that slice and clamps it. If the text
 * plus a margin is still too wide, it shrinks the size again. All measuring uses WPF FormattedText
 * with the constructor's typeface and pixels-per-dip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace WPFToothSelectionControlv2.Utils.Legend
{
    public class LegendRenderHelper
    {
        #region vars
        private double _maxFontSize;
        private double _fontSize;
        private Typeface _typeface;
        private FontFamily _fontFamily = new FontFamily("Tahoma");
        /// <summary>
        /// Extra margin, as a fraction of the font size, added to the text width on top of one full
        /// font size when checking horizontal fit.
        /// </summary>
        private double _space = 0.1;
        private double _pixelsPerDip;
        #endregion

        #region ctor
        public LegendRenderHelper(FontFamily fontFamily, double fontSize, double maxFontSize, double pixelsPerDip)
        {
            _maxFontSize = maxFontSize;
            _fontSize = fontSize;
            _fontFamily = fontFamily;
            _typeface = new Typeface(_fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            _pixelsPerDip = pixelsPerDip;
        }
        #endregion

        public TextDimensionInfo DetermineFontSizeFittingAllLegendItem(IEnumerable<string> stringList, Size availSpace)
        {
            // Width is measured at the base size, so a short string in wide glyphs can win over a
            // longer one.
            string maxString = GetMaxStringLength(stringList);

            var minHeightWidth = Math.Min(availSpace.Width, availSpace.Height);
            double minSize = 8.0d;
            double maxSize = 8.0d;
            // Above 700 the caller's maximum applies. From 70 to 700 the bound rises linearly from
            // 8 to 88, e.g. 385 gives (1 + 10 * 0.5) * 8 = 48. At 70 or less it stays 8, and
            // GetTextDimensionInfo returns 8 without measuring.
            if (minHeightWidth > 700.0d)
            {
                maxSize = _maxFontSize;
            }
            else if (minHeightWidth <= 700.0d && minHeightWidth > 70.0d)
            {
                maxSize = GetTruncatedValue((1 + (10 * ((minHeightWidth - 70) / 630))) * minSize);    
            }

            // Each string gets an equal row height, cut to a whole number, e.g. height 100 over 3
            // strings gives 33. The full width is passed on.
            return GetTextDimensionInfo(maxString, new Size(availSpace.Width, (int)(availSpace.Height / stringList.Count())), minSize, maxSize);
        }

        #region private

        private TextDimensionInfo GetTextDimensionInfo(string s, Size layoutSize, double minFontSize, double maxFontSize)
        {
            // Equal bounds need no measuring. This is the path for small areas.
            if (maxFontSize == minFontSize)
            {
                return new TextDimensionInfo(GetTruncatedValue(minFontSize), layoutSize.Height);
            }

            // A maximum under the minimum can come only from a caller maximum below 8. The base
            // font size is then returned unclamped.
            if (maxFontSize <= minFontSize)
            {
                return new TextDimensionInfo(GetTruncatedValue(_fontSize), layoutSize.Height);
            }

            var textHeightWidth = GetSampleSize(s, _fontSize);
            var textHeight = textHeightWidth.Height;
            var maxTextWidth = textHeightWidth.Width;

            // The smaller ratio makes the text fit both ways. E.g. text 10 high and 100 wide at
            // base size 12 in a 30 by 200 slot gives factors 3 and 2, so the size is 24.
            var factorHeight = layoutSize.Height / textHeight;
            var factorWidth = layoutSize.Width / maxTextWidth;
            var factor = (factorHeight < factorWidth) ? factorHeight : factorWidth;
            double fontSize = _fontSize * factor;
            if (fontSize < minFontSize)
                fontSize = minFontSize;
            else if (fontSize > maxFontSize)
                fontSize = maxFontSize;

            // The text is measured again because clamping to the minimum can leave it larger than
            // the slot.
            textHeightWidth = GetSampleSize(s, fontSize);
            maxTextWidth = textHeightWidth.Width;
            textHeight = textHeightWidth.Height;

            // Needed width is the text plus (1 + _space) font sizes, e.g. 100 + 1.1 * 20 = 122 at
            // size 20.
            var globalTextWidth = maxTextWidth + (1 + _space) * fontSize;

            if (globalTextWidth > layoutSize.Width)
            {
                // Doesn't appear to fit. Let's scale down the font to fit
                var factorTextWidth = layoutSize.Width / (1 + globalTextWidth);

                fontSize = fontSize * factorTextWidth;
                if (fontSize < minFontSize)
                    fontSize = minFontSize;

                return new TextDimensionInfo(GetTruncatedValue(fontSize), (textHeightWidth.Height * factorTextWidth));
            }
            else
            {
                return new TextDimensionInfo(GetTruncatedValue(fontSize), textHeightWidth.Height);
            }
        }

        /// <summary>
        /// Drops the fraction toward zero, e.g. 47.9 becomes 47.
        /// </summary>
        public static int GetTruncatedValue(double d)
        {
            return (int)Math.Truncate(d);
        }

        private Size GetSampleSize(string s, double fontSize)
        {
            var formattedText = CreateFormattedText(s, fontSize);
            return new Size(formattedText.WidthIncludingTrailingWhitespace, formattedText.Height);
        }

        /// <summary>
        /// Returns the widest string at the base size, not the longest by characters. Ties keep the
        /// first one found. A null or all-empty input gives an empty string.
        /// </summary>
        private string GetMaxStringLength(IEnumerable<string> strings)
        {
            var l = string.Empty;
            if (strings == null)
                return l;

            double max = 0;
            foreach (var s in strings)
            {
                var formattedText = CreateFormattedText(s, _fontSize);

                if (max < formattedText.WidthIncludingTrailingWhitespace)
                {
                    max = formattedText.WidthIncludingTrailingWhitespace;
                    l = s;
                }
            }
            return l;
        }

        private FormattedText CreateFormattedText(string s, double fontSize)
        {
            // Uses a fixed en-us culture and left-to-right flow regardless of the UI culture.
            return new FormattedText(s,
                        new System.Globalization.CultureInfo("en-us"),
                        FlowDirection.LeftToRight,
                        _typeface,
                        fontSize,
                        new SolidColorBrush(Colors.Black),
                        _pixelsPerDip
                );
        }
        #endregion
    }
}
