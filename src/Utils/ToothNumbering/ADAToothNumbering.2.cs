/*
 * Converts tooth numbers, as strings, between two-digit FDI notation and ADA numbers 1 to 32, in
 * both directions. The static constructor fills the FDI-to-ADA table once. It then builds the
 * reverse table by swapping each key and value, so the two directions mirror each other. The
 * public methods look the number up and throw when it is not in the table.
 */
using System;
using System.Collections.Generic;

namespace WPFToothSelectionControlv2.Utils.ToothNumbering
{
    public class ADAToothNumbering
    {
        /// <summary>
        /// Keys are exact strings, so "8" maps back but "08" or " 8" does not.
        /// </summary>
        private static Dictionary<string, string> mappingTableFDI2ADA = new Dictionary<String, String>();
        private static Dictionary<string, string> mappingTableADA2FDI = new Dictionary<String, String>();

        static ADAToothNumbering()
        {
            mappingTableFDI2ADA.Add("11", "8");
            mappingTableFDI2ADA.Add("12", "7");
            mappingTableFDI2ADA.Add("13", "6");
            mappingTableFDI2ADA.Add("14", "5");
            mappingTableFDI2ADA.Add("15", "4");
            mappingTableFDI2ADA.Add("16", "3");
            mappingTableFDI2ADA.Add("17", "2");
            mappingTableFDI2ADA.Add("18", "1");
            mappingTableFDI2ADA.Add("21", "9");
            mappingTableFDI2ADA.Add("22", "10");
            mappingTableFDI2ADA.Add("23", "11");
            mappingTableFDI2ADA.Add("24", "12");
            mappingTableFDI2ADA.Add("25", "13");
            mappingTableFDI2ADA.Add("26", "14");
            mappingTableFDI2ADA.Add("27", "15");
            mappingTableFDI2ADA.Add("28", "16");
            // The ADA count continues around the lower arch. Quadrant 4 rises from 25 to 32, while
            // quadrant 3 falls from 24 to 17, so 38 is 17 and 48 is 32.
            mappingTableFDI2ADA.Add("41", "25");
            mappingTableFDI2ADA.Add("42", "26");
            mappingTableFDI2ADA.Add("43", "27");
            mappingTableFDI2ADA.Add("44", "28");
            mappingTableFDI2ADA.Add("45", "29");
            mappingTableFDI2ADA.Add("46", "30");
            mappingTableFDI2ADA.Add("47", "31");
            mappingTableFDI2ADA.Add("48", "32");
            mappingTableFDI2ADA.Add("31", "24");
            mappingTableFDI2ADA.Add("32", "23");
            mappingTableFDI2ADA.Add("33", "22");
            mappingTableFDI2ADA.Add("34", "21");
            mappingTableFDI2ADA.Add("35", "20");
            mappingTableFDI2ADA.Add("36", "19");
            mappingTableFDI2ADA.Add("37", "18");
            mappingTableFDI2ADA.Add("38", "17");

            // Every ADA value must stay unique, or this Add throws and the type fails to
            // initialize.
            foreach (var item in mappingTableFDI2ADA)
                mappingTableADA2FDI.Add(item.Value, item.Key);
        }

        /// <summary>
        /// E.g. "11" returns "8" and "28" returns "16". A null argument makes ContainsKey throw.
        /// </summary>
        public static String FDI2ADA(String toothNumber)
        {
            if (!mappingTableFDI2ADA.ContainsKey(toothNumber))
                throw new ArgumentOutOfRangeException($"No matching ADA tooth number was found for {toothNumber}!");

            return mappingTableFDI2ADA[toothNumber];
        }

        /// <summary>
        /// E.g. "32" returns "48" and "9" returns "21".
        /// </summary>
        public static String ADA2FDI(String toothNumber)
        {
            if (!mappingTableADA2FDI.ContainsKey(toothNumber))
                throw new ArgumentOutOfRangeException($"No matching FDI tooth number was found for {toothNumber}!");

            return mappingTableADA2FDI[toothNumber];
        }
    }
}
