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

            // Keys and values are both ToothNums constants, one entry per quadrant position, so
            // the values must be the same 32 strings as the keys in another order.
            mappingTableFDI2ADA.Add(ToothNums.UL8, ToothNums.UR8);
            mappingTableFDI2ADA.Add(ToothNums.UL7, ToothNums.UR7);
            mappingTableFDI2ADA.Add(ToothNums.UL6, ToothNums.UR6);
            mappingTableFDI2ADA.Add(ToothNums.UL5, ToothNums.UR5);
            mappingTableFDI2ADA.Add(ToothNums.UL4, ToothNums.UR4);
            mappingTableFDI2ADA.Add(ToothNums.UL3, ToothNums.UR3);
            mappingTableFDI2ADA.Add(ToothNums.UL2, ToothNums.UR2);
            mappingTableFDI2ADA.Add(ToothNums.UL1, ToothNums.UR1);
            mappingTableFDI2ADA.Add(ToothNums.UR8, ToothNums.UL8);
            mappingTableFDI2ADA.Add(ToothNums.UR7, ToothNums.UL7);
            mappingTableFDI2ADA.Add(ToothNums.UR6, ToothNums.UL6);
            mappingTableFDI2ADA.Add(ToothNums.UR5, ToothNums.UL5);
            mappingTableFDI2ADA.Add(ToothNums.UR4, ToothNums.UL4);
            mappingTableFDI2ADA.Add(ToothNums.UR3, ToothNums.UL3);
            mappingTableFDI2ADA.Add(ToothNums.UR2, ToothNums.UL2);
            mappingTableFDI2ADA.Add(ToothNums.UR1, ToothNums.UL1);
            mappingTableFDI2ADA.Add(ToothNums.LL8, ToothNums.LR8);
            mappingTableFDI2ADA.Add(ToothNums.LL7, ToothNums.LR7);
            mappingTableFDI2ADA.Add(ToothNums.LL6, ToothNums.LR6);
            mappingTableFDI2ADA.Add(ToothNums.LL5, ToothNums.LR5);
            mappingTableFDI2ADA.Add(ToothNums.LL4, ToothNums.LR4);
            mappingTableFDI2ADA.Add(ToothNums.LL3, ToothNums.LR3);
            mappingTableFDI2ADA.Add(ToothNums.LL2, ToothNums.LR2);
            mappingTableFDI2ADA.Add(ToothNums.LL1, ToothNums.LR1);
            mappingTableFDI2ADA.Add(ToothNums.LR1, ToothNums.LL1);
            mappingTableFDI2ADA.Add(ToothNums.LR2, ToothNums.LL2);
            mappingTableFDI2ADA.Add(ToothNums.LR3, ToothNums.LL3);
            mappingTableFDI2ADA.Add(ToothNums.LR4, ToothNums.LL4);
            mappingTableFDI2ADA.Add(ToothNums.LR5, ToothNums.LL5);
            mappingTableFDI2ADA.Add(ToothNums.LR6, ToothNums.LL6);
            mappingTableFDI2ADA.Add(ToothNums.LR7, ToothNums.LL7);
            mappingTableFDI2ADA.Add(ToothNums.LR8, ToothNums.LL8);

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
