/*
 * Visitors that set the number label on a ToothControl. FDIVisitor shows the FDI id as it is.
 * PalmerDigitalVisitor converts the id with PalmerDigitalToothNumbering, adds a "P" prefix and
 * looks up a label offset for each tooth. When an offset is found, it is passed to SetToothNumber
 * together with 55; otherwise the plain overload is used.
 */
using System;
using WPFToothSelectionControlv2.Utils.ToothNumbering;

namespace WPFToothSelectionControlv2.Utils.Visitors
{
	public class FDIVisitor : Visitor
	{
		public void Visit(ToothControl tc)
		{
			// FDI
			tc.SetToothNumber(tc.ToothId);
		}
	}

	public class PalmerDigitalVisitor : Visitor
	{
		public void Visit(ToothControl tc)
		{
			var fdiToothNumber = tc.ToothId;
			// Parsed as a number for the range checks below, so an id that is not numeric makes
			// int.Parse throw FormatException.
			var fdiToothId = int.Parse(fdiToothNumber);

			var palmerNumbering = "P" + PalmerDigitalToothNumbering.FDI2Palmer(fdiToothNumber);

            // Label-Offsets je Zahn (bezogen auf die linke Zahnseite)
            Nullable<System.Windows.Point> d;
            d = null;

            // The ranges in the chains below do not overlap, so at most one of them sets d. For
            // example, 16 gives (-20, 15) and 13 gives (-30, 10).
            if (fdiToothId <= 18 && fdiToothId >= 14)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-20, 15));
            }
            
            else if (fdiToothId < 14 && fdiToothId >= 12)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-30, 10));
            }
            else if (fdiToothId == 11)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-35, -5));
            }

            // Quadrant 2 uses 24 to 28 for (-25, 15), 22 and 23 for (-25, 10), and 21 for (-25,
            // -5).
            if (fdiToothId <= 28 && fdiToothId >= 24)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-25, 15));
            }
            else if (fdiToothId < 24 && fdiToothId >= 22)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-25, 10));
            }
            else if (fdiToothId == 21)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-25, -5));
            }

            // In quadrant 3, teeth 35 to 38 share one offset, and 34, 33, 32 and 31 each get their
            // own.
            if (fdiToothId <= 38 && fdiToothId >= 35)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-15, 10));
            }
            if (fdiToothId == 34)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-25, 10));
            }

            if (fdiToothId == 33)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-20, 30));
            }
            else if (fdiToothId == 32)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-5, 20));
            }
            else if (fdiToothId == 31)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-10, 20));
            }

            // In quadrant 4, teeth 44 to 48 all get (-25, 10), and 43, 42 and 41 each get their
            // own.
            if (fdiToothId <= 48 && fdiToothId >= 45)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-25, 10));
            }
            if (fdiToothId == 44)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-25, 10));
            }

            if (fdiToothId == 43)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-20, 30));
            }
            else if (fdiToothId == 42)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-35, 20));
            }
            else if (fdiToothId == 41)
            {
                d = new Nullable<System.Windows.Point>(new System.Windows.Point(-25, 20));
            }

            // Any id outside the ranges above falls through to the default label placement.
            if (d!= null)
            {
                tc.SetToothNumber(palmerNumbering, null, d.Value, 55);
            }
            else
                tc.SetToothNumber(palmerNumbering);
        }
	}
}
