namespace WPFToothSelectionControlv2.Utils.ToothNumbering
{
    using global::DentalConfig;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// This Tooth Numbering system numbers the teeth from 1 to 32 starting from the upper right third
    /// molar and continuing to the upper left third molar and down to the lower left third molar and back to the
    /// lower right third molar.
    /// </summary>
    public class ADAToothNumbering
    {
        #region static variables
        private static Dictionary<string, string> mappingTableFDI2ADA;
        private static Dictionary<string, string> mappingTableADA2FDI;
        #endregion

        /// <summary>
        /// Static constructor, that initialize the ADA Tooth Numbering System.
        /// </summary>
        static ADAToothNumbering()
        {
            mappingTableFDI2ADA = new Dictionary<string, string>();
            mappingTableADA2FDI = new Dictionary<string, string>();

            // Upper right runs 18..11 to ADA 1..8, so FDI 11 is ADA 8 and FDI 18 is ADA 1.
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
            // Lower right is ADA 25..32, counted from FDI 41 outward; lower left FDI 38..31 fills
            // ADA 17..24.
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

            // The reverse table is built from the forward one so the two always stay inverses.
            // This needs every value to be unique, otherwise Add throws in the static constructor
            // and every later use of the class fails with TypeInitializationException.
            foreach (KeyValuePair<string, string> pair in mappingTableFDI2ADA)
            {
                mappingTableADA2FDI.Add(pair.Value, pair.Key);
            }
        }

        /// <summary>
        /// Convert an FDI tooth number duet to an ADA tooth number.
        /// </summary>
        public static string FDI2ADA(string toothNumber)
        {
            // An unknown number throws instead of returning null. A null argument throws
            // ArgumentNullException from the dictionary. Lookup is an exact, case-sensitive string
            // match, so " 18" is not found.
            if (!mappingTableFDI2ADA.ContainsKey(toothNumber))
                throw new ArgumentOutOfRangeException(String.Format("The FDI tooth number is out of range: {0}", toothNumber));
            else
                return mappingTableFDI2ADA[toothNumber];
        }

        /// <summary>
        /// Convert an ADA tooth number duet to an FDI tooth number.
        /// </summary>
        public static string ADA2FDI(string toothNumber)
        {
            // Same rules as FDI2ADA: an unknown number throws, null throws ArgumentNullException,
            // and matching is exact.
            if (!mappingTableADA2FDI.ContainsKey(toothNumber))
                throw new ArgumentOutOfRangeException(String.Format("The ADA tooth number is out of range: {0}", toothNumber));
            else
                return mappingTableADA2FDI[toothNumber];
        }
    }
}
