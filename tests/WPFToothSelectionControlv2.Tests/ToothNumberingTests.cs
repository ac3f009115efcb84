/*
 * Tests the tables that convert FDI tooth numbers to ADA, Palmer digital, Palmer letter and Palmer
 * corner notation and back. Each order test builds the expected sequence of FDI numbers from whole
 * quadrants and checks that the tooth at index i gets number i + 1 both ways.
 */
using System;
using System.Linq;
using WPFToothSelectionControlv2.Utils.ToothNumbering;
using WPFToothSelectionControlv2.Utils.Visitors;
using Xunit;

namespace WPFToothSelectionControlv2.Tests
{
    public class ToothNumberingTests
    {
        /// <summary>
        /// Gives a quadrant's eight FDI numbers, from the midline outward (11 to 18) or from the
        /// back inward (18 to 11).
        /// </summary>
        private static string[] Quadrant(int quadrant, bool fromMidline)
        {
            var positions = Enumerable.Range(1, 8);
            return (fromMidline ? positions : positions.Reverse()).Select(p => $"{quadrant}{p}").ToArray();
        }

        [Fact]
        public void AdaNumbersTheTeethFromUpperRightRoundToLowerRight()
        {
            // The order runs 18 to 11, 21 to 28, 38 to 31, then 41 to 48, so 18 is ADA 1, 28 is
            // 16, 38 is 17 and 48 is 32.
            string[] chartOrder = Quadrant(1, false).Concat(Quadrant(2, true))
                .Concat(Quadrant(3, false)).Concat(Quadrant(4, true)).ToArray();

            for (int i = 0; i < chartOrder.Length; i++)
            {
                Assert.Equal((i + 1).ToString(), ADAToothNumbering.FDI2ADA(chartOrder[i]));
                Assert.Equal(chartOrder[i], ADAToothNumbering.ADA2FDI((i + 1).ToString()));
            }
        }

        [Fact]
        public void PalmerDigitalCountsQuadrantFourBeforeThree()
        {
            // Every quadrant counts outward from the midline, with quadrant 4 ahead of 3: 11 is
            // "1|", 21 is "9|", 41 is "17|" and 31 is "25|".
            string[] order = Quadrant(1, true).Concat(Quadrant(2, true))
                .Concat(Quadrant(4, true)).Concat(Quadrant(3, true)).ToArray();

            for (int i = 0; i < order.Length; i++)
            {
                Assert.Equal($"{i + 1}|", PalmerDigitalToothNumbering.FDI2Palmer(order[i]));
                Assert.Equal(order[i], PalmerDigitalToothNumbering.Palmer2FDI($"{i + 1}|"));
            }
            // The bar is part of the number.
            Assert.Throws<ArgumentOutOfRangeException>(() => PalmerDigitalToothNumbering.Palmer2FDI("9"));
        }

        [Fact]
        public void PalmerSymbolCodesAreCaseSensitive()
        {
            // Letter codes differ by case, so "A" is 18 while "a" is 33.
            Assert.Equal("A", PalmerToothNumbering.FDI2Palmer("18"));
            Assert.Equal("X", PalmerToothNumbering.FDI2Palmer("41"));
            Assert.Equal("f", PalmerToothNumbering.FDI2Palmer("38"));
            Assert.Equal("18", PalmerToothNumbering.Palmer2FDI("A"));
            Assert.Equal("33", PalmerToothNumbering.Palmer2FDI("a"));
        }

        [Fact]
        public void PalmerFallbackMarksTheQuadrantWithItsCorner()
        {
            Assert.Equal("8┘", PalmerToothNumberingFallback.FDI2Palmer("18"));
            Assert.Equal("└1", PalmerToothNumberingFallback.FDI2Palmer("21"));
            Assert.Equal("┌3", PalmerToothNumberingFallback.FDI2Palmer("33"));
            Assert.Equal("8┐", PalmerToothNumberingFallback.FDI2Palmer("48"));
            Assert.Equal("48", PalmerToothNumberingFallback.Palmer2FDI("8┐"));
        }

        [Fact]
        public void AnUnknownNumberThrowsInEveryTable()
        {
            // Each case lies outside its table: 55 is not a permanent tooth, ADA "33" is past 32,
            // " 18" keeps its leading space, and 19 has position 9.
            Assert.Throws<ArgumentOutOfRangeException>(() => ADAToothNumbering.FDI2ADA("55"));
            Assert.Throws<ArgumentOutOfRangeException>(() => ADAToothNumbering.ADA2FDI("33"));
            Assert.Throws<ArgumentOutOfRangeException>(() => PalmerDigitalToothNumbering.FDI2Palmer(" 18"));
            Assert.Throws<ArgumentOutOfRangeException>(() => PalmerToothNumbering.FDI2Palmer("55"));
            Assert.Throws<ArgumentOutOfRangeException>(() => PalmerToothNumberingFallback.FDI2Palmer("19"));
        }
    }
}
