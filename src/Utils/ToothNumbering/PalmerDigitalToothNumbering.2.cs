/*
 * Converts tooth numbers between two-digit FDI notation and strings made of a number 1 to 32
 * followed by a vertical bar, in both directions. The static constructor fills the FDI table once
 * and derives the reverse table by swapping keys and values, so each direction mirrors the other.
 * Each lookup throws when the number is not in its table. As with the ADA mapping, the string is
 * the key, so the exact text must match.
 */
using System;
using System.Collections.Generic;

namespace WPFToothSelectionControlv2.Utils.ToothNumbering
{
    public class PalmerDigitalToothNumbering
    {
        /// <summary>
        /// Numbering runs through quadrants 1, 2, 4 and 3, counting up with the FDI digit in each.
        /// So 18 is "8|", 48 is "24|" and 38 is "32|".
        /// </summary>
        private static Dictionary<string, string> mappingTableFDI2Palmer = new Dictionary<String, String>();
        private static Dictionary<string, string> mappingTablePalmer2FDI = new Dictionary<String, String>();

        static PalmerDigitalToothNumbering()
        {
            mappingTableFDI2Palmer.Add("11", "1|");
            mappingTableFDI2Palmer.Add("12", "2|");
            mappingTableFDI2Palmer.Add("13", "3|");
            mappingTableFDI2Palmer.Add("14", "4|");
            mappingTableFDI2Palmer.Add("15", "5|");
            mappingTableFDI2Palmer.Add("16", "6|");
            mappingTableFDI2Palmer.Add("17", "7|");
            mappingTableFDI2Palmer.Add("18", "8|");
            mappingTableFDI2Palmer.Add("21", "9|");
            mappingTableFDI2Palmer.Add("22", "10|");
            mappingTableFDI2Palmer.Add("23", "11|");
            mappingTableFDI2Palmer.Add("24", "12|");
            mappingTableFDI2Palmer.Add("25", "13|");
            mappingTableFDI2Palmer.Add("26", "14|");
            mappingTableFDI2Palmer.Add("27", "15|");
            mappingTableFDI2Palmer.Add("28", "16|");
            // Quadrant 4 continues at 17 and quadrant 3 at 25, both counting up, unlike the ADA
            // table where quadrant 3 counts down.
            mappingTableFDI2Palmer.Add("41", "17|");
            mappingTableFDI2Palmer.Add("42", "18|");
            mappingTableFDI2Palmer.Add("43", "19|");
            mappingTableFDI2Palmer.Add("44", "20|");
            mappingTableFDI2Palmer.Add("45", "21|");
            mappingTableFDI2Palmer.Add("46", "22|");
            mappingTableFDI2Palmer.Add("47", "23|");
            mappingTableFDI2Palmer.Add("48", "24|");
            mappingTableFDI2Palmer.Add("31", "25|");
            mappingTableFDI2Palmer.Add("32", "26|");
            mappingTableFDI2Palmer.Add("33", "27|");
            mappingTableFDI2Palmer.Add("34", "28|");
            mappingTableFDI2Palmer.Add("35", "29|");
            mappingTableFDI2Palmer.Add("36", "30|");
            mappingTableFDI2Palmer.Add("37", "31|");
            mappingTableFDI2Palmer.Add("38", "32|");

            // Values must stay unique, or building the reverse table throws during type
            // initialization.
            foreach (var item in mappingTableFDI2Palmer)
                mappingTablePalmer2FDI.Add(item.Value, item.Key);
        }

        /// <summary>
        /// E.g. "26" returns "14|" and "31" returns "25|".
        /// </summary>
        public static String FDI2Palmer(String toothNumber)
        {
            if (!mappingTableFDI2Palmer.ContainsKey(toothNumber))
                throw new ArgumentOutOfRangeException($"No matching ADA tooth number was found for {toothNumber}!");

            return mappingTableFDI2Palmer[toothNumber];
        }

        /// <summary>
        /// The bar is part of the key, so "14" alone throws while "14|" returns "26".
        /// </summary>
        public static String Palmer2FDI(String toothNumber)
        {
            if (!mappingTablePalmer2FDI.ContainsKey(toothNumber))
                throw new ArgumentOutOfRangeException($"No matching FDI tooth number was found for {toothNumber}!");

            return mappingTablePalmer2FDI[toothNumber];
        }
    }
}
