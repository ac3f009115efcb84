/*
 * Labels a tooth control in Palmer notation. It uses the letter table with the "Free Palmer" font
 * when GetFont finds that font, and the box-drawing table otherwise.
 */
using DentalConfig;
using System.Windows.Media;
using WPFToothSelectionControlv2.Utils.Visitors;
namespace WPFToothSelectionControlv2.Utils.Visitors
{
	public class PalmerVisitor : Visitor
	{
		public const string PALMER_FONT_NAME = "FreePalmer";

		public void Visit(ToothControl tc)
		{
			string toothNum = tc.ToothId;

			FontFamily palmerFont = DentalConfig.Utils.Appearence.GetFont("Free Palmer");
			if (palmerFont == null)
			{
				// Both branches add a "T" prefix, so FDI "16" becomes "T6┘" here and "TC" with the
				// font.
				string toothNumber = "T" + PalmerToothNumberingFallback.FDI2Palmer(toothNum);
				tc.SetToothNumber(toothNumber);
			}
			else
			{
				string toothNumber = "T" + PalmerToothNumbering.FDI2Palmer(toothNum);
				tc.SetToothNumber(toothNumber, palmerFont);
			}
		}
	}
}
