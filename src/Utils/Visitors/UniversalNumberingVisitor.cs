/*
 * Labels a tooth control with the ADA number converted from its FDI ID, adding "T" only to
 * one-character results: "8" becomes "T8", while "12" stays "12".
 */
using WPFToothSelectionControlv2;
using WPFToothSelectionControlv2.Utils.Visitors;
using WPFToothSelectionControlv2.Utils.ToothNumbering;
namespace WPFToothSelectionControlv2.Utils.Visitors
{
	public class UniversalNumberingVisitor : Visitor
	{
		public void Visit(ToothControl tc)
		{
			string toothNumber = ADAToothNumbering.FDI2ADA(tc.ToothId);
			if (toothNumber.Length == 1)
			{
				toothNumber = "T" + toothNumber;
			}
			tc.SetToothNumber(toothNumber);
		}
	}
}
