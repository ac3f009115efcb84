/*
 * Hands out one visitor per dental notation. It creates the visitor on first request and returns
 * the cached instance afterwards, so all callers asking for the same notation share one object.
 */
using System.Collections.Generic;
using DentalConfig;
namespace WPFToothSelectionControlv2.Utils.Visitors
{
	public class VisitorFactory
	{
		private static Dictionary<DentalNotation, Visitor> _dentalNotationCache = new Dictionary<DentalNotation, Visitor>();

		public static Visitor GetDentalNotationVisitor(DentalNotation notation)
		{
			if (!_dentalNotationCache.ContainsKey(notation))
			{
				Visitor visitor = null;

				switch (notation)
				{
					case DentalNotation.NOTATION_FDI:
						visitor = new FDIVisitor();
						break;
					case DentalNotation.NOTATION_UniversalNumbering:
						visitor = new UniversalNumberingVisitor();
						break;
					case DentalNotation.NOTATION_PALMER:
						visitor = new PalmerVisitor();
						break;
					case DentalNotation.NOTATION_PALMER_Digital:
						visitor = new PalmerDigitalVisitor();
						break;
					// A notation with no case gets an FDIVisitor, cached under that notation's own
					// key so later calls skip the switch.
					default:
						visitor = new FDIVisitor();
						break;
				}
				_dentalNotationCache.Add(notation, visitor);
			}
			return _dentalNotationCache[notation];
		}
	}
}
