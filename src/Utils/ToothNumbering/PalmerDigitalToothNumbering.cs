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
        private static Dictionary<string, string> mappingTableFDI2Palmer;
        private static Dictionary<string, string> mappingTablePalmer2FDI;
        #endregion

        /// <summary>
        /// Static constructor, that intialize the Palmer Digital Tooth Numbering system.
        /// </summary>
        static PalmerDigitalToothNumbering()
        {
            mappingTableFDI2Palmer = new Dictionary<string, string>();
            mappingTablePalmer2FDI = new Dictionary<string, string>();

            // Every key and value is a ToothNums constant, and the values must be a reordering of
            // the keys for the reverse table to build.
            mappingTableFDI2Palmer.Add(ToothNums.UL8, ToothNums.UR8);
            mappingTableFDI2Palmer.Add(ToothNums.UL7, ToothNums.UR7);
            mappingTableFDI2Palmer.Add(ToothNums.UL6, ToothNums.UR6);
            mappingTableFDI2Palmer.Add(ToothNums.UL5, ToothNums.UR5);
            mappingTableFDI2Palmer.Add(ToothNums.UL4, ToothNums.UR4);
            mappingTableFDI2Palmer.Add(ToothNums.UL3, ToothNums.UR3);
            mappingTableFDI2Palmer.Add(ToothNums.UL2, ToothNums.UR2);
            mappingTableFDI2Palmer.Add(ToothNums.UL1, ToothNums.UR1);
            mappingTableFDI2Palmer.Add(ToothNums.UR8, ToothNums.UL8);
            mappingTableFDI2Palmer.Add(ToothNums.UR7, ToothNums.UL7);
            mappingTableFDI2Palmer.Add(ToothNums.UR6, ToothNums.UL6);
            mappingTableFDI2Palmer.Add(ToothNums.UR5, ToothNums.UL5);
            mappingTableFDI2Palmer.Add(ToothNums.UR4, ToothNums.UL4);
            mappingTableFDI2Palmer.Add(ToothNums.UR3, ToothNums.UL3);
            mappingTableFDI2Palmer.Add(ToothNums.UR2, ToothNums.UL2);
            mappingTableFDI2Palmer.Add(ToothNums.UR1, ToothNums.UL1);
            mappingTableFDI2Palmer.Add(ToothNums.LL8, ToothNums.LR8);
            mappingTableFDI2Palmer.Add(ToothNums.LL7, ToothNums.LR7);
            mappingTableFDI2Palmer.Add(ToothNums.LL6, ToothNums.LR6);
            mappingTableFDI2Palmer.Add(ToothNums.LL5, ToothNums.LR5);
            mappingTableFDI2Palmer.Add(ToothNums.LL4, ToothNums.LR4);
            mappingTableFDI2Palmer.Add(ToothNums.LL3, ToothNums.LR3);
            mappingTableFDI2Palmer.Add(ToothNums.LL2, ToothNums.LR2);
            mappingTableFDI2Palmer.Add(ToothNums.LL1, ToothNums.LR1);
            mappingTableFDI2Palmer.Add(ToothNums.LR1, ToothNums.LL1);
            mappingTableFDI2Palmer.Add(ToothNums.LR2, ToothNums.LL2);
            mappingTableFDI2Palmer.Add(ToothNums.LR3, ToothNums.LL3);
            mappingTableFDI2Palmer.Add(ToothNums.LR4, ToothNums.LL4);
            mappingTableFDI2Palmer.Add(ToothNums.LR5, ToothNums.LL5);
            mappingTableFDI2Palmer.Add(ToothNums.LR6, ToothNums.LL6);
            mappingTableFDI2Palmer.Add(ToothNums.LR7, ToothNums.LL7);
            mappingTableFDI2Palmer.Add(ToothNums.LR8, ToothNums.LL8);

            // The reverse table is derived from the forward one so they cannot drift apart. A
            // duplicate value would make Add throw here and leave the type unusable with
            // TypeInitializationException.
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
            // An unknown number throws rather than returning null. A null argument throws
            // ArgumentNullException. Keys must match exactly, including case and whitespace.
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
            // Accepts only strings produced as values of the forward table; anything else throws.
            if (!mappingTablePalmer2FDI.ContainsKey(toothNumber))
                throw new ArgumentOutOfRangeException(String.Format("The ADA tooth number is out of range: {0}", toothNumber));
            else
                return mappingTablePalmer2FDI[toothNumber];
        }
    }
}
