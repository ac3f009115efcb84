/*
 * Maps the 32 permanent teeth from two-digit FDI codes to single letters and back. Both tables are
 * filled once in the static constructor before any lookup runs. FDI2Palmer and Palmer2FDI check
 * the key first and throw ArgumentOutOfRangeException for any code outside the table, such as a
 * primary tooth like "51".
 */
using WPFToothSelectionControlv2.Utils.Visitors;
using System.Collections.Generic;
using System;
namespace WPFToothSelectionControlv2.Utils.Visitors
{
	class PalmerToothNumbering
	{
		/// <summary>
		/// Keys are FDI strings such as "18". Lookups match exactly, so "018" or " 18" is not
		/// found.
		/// </summary>
		private static Dictionary<string, string> mappingTableFDI2Palmer;
		private static Dictionary<string, string> mappingTablePalmer2FDI;

		static PalmerToothNumbering()
		{
			mappingTableFDI2Palmer = new Dictionary<string, string>();
			mappingTablePalmer2FDI = new Dictionary<string, string>();

			// Letters run by quadrant: upper right 18 down to 11 take A–H, upper left 21 up to 28
			// take I–P, lower right 48 down to 41 take Q–X, and lower left 31 up to 38 take Y, Z,
			// then a–f.
			mappingTableFDI2Palmer.Add("18", "A");
			mappingTableFDI2Palmer.Add("17", "B");
			mappingTableFDI2Palmer.Add("16", "C");
			mappingTableFDI2Palmer.Add("15", "D");
			mappingTableFDI2Palmer.Add("14", "E");
			mappingTableFDI2Palmer.Add("13", "F");
			mappingTableFDI2Palmer.Add("12", "G");
			mappingTableFDI2Palmer.Add("11", "H");

			mappingTableFDI2Palmer.Add("21", "I");
			mappingTableFDI2Palmer.Add("22", "J");
			mappingTableFDI2Palmer.Add("23", "K");
			mappingTableFDI2Palmer.Add("24", "L");
			mappingTableFDI2Palmer.Add("25", "M");
			mappingTableFDI2Palmer.Add("26", "N");
			mappingTableFDI2Palmer.Add("27", "O");
			mappingTableFDI2Palmer.Add("28", "P");

			mappingTableFDI2Palmer.Add("48", "Q");
			mappingTableFDI2Palmer.Add("47", "R");
			mappingTableFDI2Palmer.Add("46", "S");
			mappingTableFDI2Palmer.Add("45", "T");
			mappingTableFDI2Palmer.Add("44", "U");
			mappingTableFDI2Palmer.Add("43", "V");
			mappingTableFDI2Palmer.Add("42", "W");
			mappingTableFDI2Palmer.Add("41", "X");

			mappingTableFDI2Palmer.Add("31", "Y");
			mappingTableFDI2Palmer.Add("32", "Z");
			mappingTableFDI2Palmer.Add("33", "a");
			mappingTableFDI2Palmer.Add("34", "b");
			mappingTableFDI2Palmer.Add("35", "c");
			mappingTableFDI2Palmer.Add("36", "d");
			mappingTableFDI2Palmer.Add("37", "e");
			mappingTableFDI2Palmer.Add("38", "f");

			// The reverse table is the exact inverse, and Add would throw on a repeated letter.
			// "A" and "a" stay distinct because the default string comparer is case-sensitive, so
			// "C" gives "16" while "c" gives "35".
			foreach (KeyValuePair<string, string> entry in mappingTableFDI2Palmer)
			{
				mappingTablePalmer2FDI.Add(entry.Value, entry.Key);
			}
		}


		public static string FDI2Palmer(string toothNumber)
		{
			if (!mappingTableFDI2Palmer.ContainsKey(toothNumber))
			{
				throw new ArgumentOutOfRangeException(string.Format("Tooth number {0} is not defined in the Palmer notation.", toothNumber));
			}
			return mappingTableFDI2Palmer[toothNumber];
		}

		public static string Palmer2FDI(string toothNumber)
		{
			if (!mappingTablePalmer2FDI.ContainsKey(toothNumber))
			{
				throw new ArgumentOutOfRangeException(string.Format("Tooth number {0} is not defined in the FDI notation.", toothNumber));
			}
			return mappingTablePalmer2FDI[toothNumber];
		}
	}
}
