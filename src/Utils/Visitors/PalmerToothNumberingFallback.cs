/*
 * Holds the same FDI-to-Palmer mapping as the letter table, but each value is a digit 1–8 beside a
 * box-drawing corner, in plain characters. PalmerVisitor uses it when the "Free Palmer" font
 * lookup returns null. Both tables are built in the static constructor. Either lookup throws
 * ArgumentOutOfRangeException for any code outside the 32 permanent teeth.
 */
using WPFToothSelectionControlv2.Utils.Visitors;
using System.Collections.Generic;
using System;
namespace WPFToothSelectionControlv2.Utils.Visitors
{
	class PalmerToothNumberingFallback 
	{
		private static Dictionary<string, string> mappingTableFDI2Palmer;
		private static Dictionary<string, string> mappingTablePalmer2FDI;

		static PalmerToothNumberingFallback()
		{
			mappingTableFDI2Palmer = new Dictionary<string, string>();
			mappingTablePalmer2FDI = new Dictionary<string, string>();
 
			// The digit is the FDI code's second digit. Right-quadrant teeth put it left of the
			// corner ("8┘" for 18), and left-quadrant teeth put it right ("└8" for 28).
			mappingTableFDI2Palmer.Add("18", "8┘");
			mappingTableFDI2Palmer.Add("17", "7┘");
			mappingTableFDI2Palmer.Add("16", "6┘");
			mappingTableFDI2Palmer.Add("15", "5┘");
			mappingTableFDI2Palmer.Add("14", "4┘");
			mappingTableFDI2Palmer.Add("13", "3┘");
			mappingTableFDI2Palmer.Add("12", "2┘");
			mappingTableFDI2Palmer.Add("11", "1┘");

			mappingTableFDI2Palmer.Add("21", "└1");
			mappingTableFDI2Palmer.Add("22", "└2");
			mappingTableFDI2Palmer.Add("23", "└3");
			mappingTableFDI2Palmer.Add("24", "└4");
			mappingTableFDI2Palmer.Add("25", "└5");
			mappingTableFDI2Palmer.Add("26", "└6");
			mappingTableFDI2Palmer.Add("27", "└7");
			mappingTableFDI2Palmer.Add("28", "└8");

			// Lower teeth use ┐ and ┌ where upper teeth use ┘ and └, so 48 becomes "8┐" and 38
			// becomes "┌8".
			mappingTableFDI2Palmer.Add("48", "8┐");
			mappingTableFDI2Palmer.Add("47", "7┐");
			mappingTableFDI2Palmer.Add("46", "6┐");
			mappingTableFDI2Palmer.Add("45", "5┐");
			mappingTableFDI2Palmer.Add("44", "4┐");
			mappingTableFDI2Palmer.Add("43", "3┐");
			mappingTableFDI2Palmer.Add("42", "2┐");
			mappingTableFDI2Palmer.Add("41", "1┐");

			mappingTableFDI2Palmer.Add("31", "┌1");
			mappingTableFDI2Palmer.Add("32", "┌2");
			mappingTableFDI2Palmer.Add("33", "┌3");
			mappingTableFDI2Palmer.Add("34", "┌4");
			mappingTableFDI2Palmer.Add("35", "┌5");
			mappingTableFDI2Palmer.Add("36", "┌6");
			mappingTableFDI2Palmer.Add("37", "┌7");
			mappingTableFDI2Palmer.Add("38", "┌8");

			// Each of the 32 strings pairs one digit with one of four corners, so no value repeats
			// and the inverse Add calls cannot collide. Palmer2FDI needs the exact corner
			// character: "8┘" gives "18", while "8|" is rejected.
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
