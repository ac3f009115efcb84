// Stand-in for the host program's exoScanManager library, which can't be had. Only the members the
// tooth selection control calls are here, computed from the FDI tooth number.
namespace exoScanManager
{
    public enum Jaws
    {
        Upper,
        Lower,
        None
    }

    public static class ToothServices
    {
        // Each jaw's teeth in chart order, from the viewer's left to right on the upper jaw and
        // from right to left on the lower one.
        private static readonly int[][] ChartOrder =
        {
            new[] { 18, 17, 16, 15, 14, 13, 12, 11, 21, 22, 23, 24, 25, 26, 27, 28 },
            new[] { 38, 37, 36, 35, 34, 33, 32, 31, 41, 42, 43, 44, 45, 46, 47, 48 },
        };

        /// <summary>
        /// The tooth before it in its jaw's chart order; 0, no tooth, before the first.
        /// </summary>
        public static int TOOTH_NUMBER_PREV(int toothNumber)
        {
            return Neighbour(toothNumber, -1);
        }

        /// <summary>
        /// The tooth after it in its jaw's chart order; 0, no tooth, after the last.
        /// </summary>
        public static int TOOTH_NUMBER_NEXT(int toothNumber)
        {
            return Neighbour(toothNumber, 1);
        }

        private static int Neighbour(int toothNumber, int step)
        {
            foreach (int[] jaw in ChartOrder)
            {
                int index = System.Array.IndexOf(jaw, toothNumber);
                if (index >= 0)
                {
                    index += step;
                    return index >= 0 && index < jaw.Length ? jaw[index] : 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// A permanent tooth: quadrant 1 to 4, position 1 to 8.
        /// </summary>
        public static bool VALID_TOOTH_NUMBER(int toothNumber)
        {
            int quadrant = toothNumber / 10;
            int position = toothNumber % 10;
            return quadrant >= 1 && quadrant <= 4 && position >= 1 && position <= 8;
        }

        public static Jaws GetJawForTooth(string toothId)
        {
            if (!int.TryParse(toothId, out int toothNumber) || !VALID_TOOTH_NUMBER(toothNumber))
                return Jaws.None;
            return toothNumber / 10 <= 2 ? Jaws.Upper : Jaws.Lower;
        }
    }
}
