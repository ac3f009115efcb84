/*
 * Carries the result of legend font fitting: a whole-number font size and the matching row height,
 * both read-only from outside.
 */
namespace WPFToothSelectionControlv2.Utils.Legend
{
    public class TextDimensionInfo
    {
        #region properties

        public int FontSize { get; private set; }

        public double Height { get; private set; }

        #endregion

        #region ctor
        public TextDimensionInfo(int fontSize, double height)
        {
            FontSize = fontSize;
            Height = height;
        }
        #endregion
    }
}
