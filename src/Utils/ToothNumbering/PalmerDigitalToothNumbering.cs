/*
 * Converts between two-digit FDI tooth codes and codes made of a number from 1 to 32 followed by a
 * bar, using two static lookup tables filled once by the static constructor. The forward table is
 * written out by hand and the reverse one is derived from it, so both hold the same 32 pairs. Each
 * conversion throws ArgumentOutOfRangeException for a code not in its table.
 */
namespace WPFToothSelectionControlv2.Utils.ToothNumbering
{
    using global::DentalConfig;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Palmer Notation Tooth Number system.
    /// See: http://en.wikipedia.org/wiki/Dental_notation
    /// </summary>
    public class PalmerDigitalToothNumbering
    {
        #region static variables
        /// <summary>
        /// Keys are FDI codes such as "11"; values carry the trailing bar.
        /// </summary>
        private static Dictionary<string, string> mappingTableFDI2Palmer;
        /// <summary>
        /// Built only by inverting the forward table, so its keys include the bar.
        /// </summary>
        private static Dictionary<string, string> mappingTablePalmer2FDI;
        #endregion

        /// <summary>
        /// Static constructor, that intialize the Palmer Digital Tooth Numbering system.
        /// </summary>
        static PalmerDigitalToothNumbering()
        {
            mappingTableFDI2Palmer = new Dictionary<string, string>();
            mappingTablePalmer2FDI = new Dictionary<string, string>();

            // Upper teeth: FDI 11 to 18 map to 1| to 8|, and FDI 21 to 28 continue at 9| to 16|.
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
            // The lower quadrants run with FDI 4x before 3x, so 41 maps to 17| and 31 to 25|.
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

            // Inverting works because all 32 values are distinct; a repeated value would make Add
            // throw inside the static constructor.
            foreach (KeyValuePair<string, string> pair in mappingTableFDI2Palmer)
            {
                mappingTablePalmer2FDI.Add(pair.Value, pair.Key);
            }
        }

        /// <summary>
        /// Convert an FDI tooth number duet to an Palmer tooth number.
        /// </summary>
        public static string FDI2Palmer(string toothNumber)
        {
            // Codes match as exact strings, so "011" or " 11" is out of range; null makes
            // ContainsKey throw ArgumentNullException.
            if (!mappingTableFDI2Palmer.ContainsKey(toothNumber))
                throw new ArgumentOutOfRangeException(String.Format("The FDI tooth number is out of range: {0}", toothNumber));
            else
                return mappingTableFDI2Palmer[toothNumber];
        }

        /// <summary>
        /// Convert an Palmer tooth number duet to an FDI tooth number.
        /// </summary>
        public static string Palmer2FDI(string toothNumber)
        {
            // Input needs the bar: "9|" gives "21", while "9" is out of range.
            if (!mappingTablePalmer2FDI.ContainsKey(toothNumber))
                throw new ArgumentOutOfRangeException(String.Format("The ADA tooth number is out of range: {0}", toothNumber));
            else
                return mappingTablePalmer2FDI[toothNumber];
        }
    }
}
