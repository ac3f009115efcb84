/*
 * Tests the arch layout description: the shipped layout file must place every permanent tooth and
 * its connector sensibly, a saved description must load back with working lookups, duplicate tooth
 * ids must fail the load, and saving into a folder that does not exist must not throw. Each test
 * stands alone, and the file tests use temporary paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WPFToothSelectionControlv2.Utils;
using Xunit;

namespace WPFToothSelectionControlv2.Tests
{
    public class ArchDescriptionTests
    {
        [Fact]
        public void TheShippedLayoutPlacesEveryToothInsideItsJawAndEveryConnectorBetweenItsTeeth()
        {
            // The layout file is read from the test assembly's output folder, so it has to be
            // copied there with the build.
            ArchDescription arch = ArchDescription.Load(Path.Combine(AppContext.BaseDirectory, "ArchonWPF.xml"));

            Assert.True(arch.ToothLabelFontSize > 0);
            Assert.True(arch.ToothLabelOutlineThickness > 0);
            for (int quadrant = 1; quadrant <= 4; quadrant++)
            {
                // In FDI numbering quadrants 1 and 2 are the upper jaw, so their teeth are checked
                // against the upper jaw's size.
                bool upper = quadrant <= 2;
                double width = upper ? arch.UpperJawWidth : arch.LowerJawWidth;
                double height = upper ? arch.UpperJawHeight : arch.LowerJawHeight;
                for (int position = 1; position <= 8; position++)
                {
                    string id = $"{quadrant}{position}";
                    ToothControlData tooth = arch[id];
                    // (0,0) would mean "keep the XAML layout", which has none.
                    Assert.False(tooth.Left == 0 && tooth.Top == 0);
                    Assert.True(tooth.ToothWidth > 0 && tooth.ToothHeight > 0);
                    // The whole tooth box must fit inside its jaw: a tooth at Left 10 with width
                    // 40 needs a jaw at least 50 wide.
                    Assert.True(tooth.Left >= 0 && tooth.Left + tooth.ToothWidth <= width);
                    Assert.True(tooth.Top >= 0 && tooth.Top + tooth.ToothHeight <= height);
                    // Quadrants 1 and 4 stand on the viewer's left of the midline.
                    bool left = quadrant == 1 || quadrant == 4;
                    // The tooth's centre, not its edge, decides the side, so a tooth straddling
                    // the midline counts by where most of it lies.
                    Assert.Equal(left, tooth.Left + tooth.ToothWidth / 2 < width / 2);
                    Assert.NotNull(tooth.LabelPosition);

                    // 21 and 31 share the centre connector that 11 and 41 place.
                    if (id == "21" || id == "31")
                    {
                        Assert.Null(arch.GetConnector(id));
                        continue;
                    }
                    // The mesial neighbour is the previous position in the same quadrant, such as
                    // 12 for 13; position 1 crosses the midline, so 11 pairs with 21 and 41 with
                    // 31.
                    string mesial = position > 1 ? $"{quadrant}{position - 1}" : quadrant == 1 ? "21" : "31";
                    ToothControlData neighbour = arch[mesial];
                    ConnectorInfo connector = arch.GetConnector(id);

                    Assert.NotNull(connector);
                    // The connector's corner must lie within the box that spans both teeth it
                    // joins.
                    Assert.InRange(connector.Left, Math.Min(tooth.Left, neighbour.Left), Math.Max(tooth.Left + tooth.ToothWidth, neighbour.Left + neighbour.ToothWidth));
                    Assert.InRange(connector.Top, Math.Min(tooth.Top, neighbour.Top), Math.Max(tooth.Top + tooth.ToothHeight, neighbour.Top + neighbour.ToothHeight));
                }
            }
        }

        [Fact]
        public void ASavedDescriptionLoadsWithItsLookups()
        {
            var arch = new ArchDescription
            {
                ToothInfos = new List<ToothControlData> { new ToothControlData { ToothId = "11", Left = 5, Top = 7, ToothWidth = 40 } },
                ConnectorInfos = new List<ConnectorInfo> { new ConnectorInfo { Id = "11", Position = new CoordinateXY(3, 4) } },
                UpperJawWidth = 100,
            };
            // GetTempFileName creates the file, and the finally block removes it even when an
            // assertion fails.
            string file = Path.GetTempFileName();
            try
            {
                arch.SaveToFile(file);
                ArchDescription loaded = ArchDescription.Load(file);

                Assert.Equal(5, loaded["11"].Left);
                Assert.Equal(7, loaded["11"].Top);
                Assert.Equal(40, loaded["11"].ToothWidth);
                Assert.Equal(4, loaded.GetConnector("11").Top);
                Assert.Equal(100, loaded.UpperJawWidth);
                // An id that is absent from the description must throw rather than return a
                // default tooth.
                Assert.Throws<KeyNotFoundException>(() => loaded["12"]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ADuplicateToothIdFailsTheLoad()
        {
            // Two entries share the tooth id 11, and the load must reject them with
            // ArgumentException.
            string xml = "<ArchDescription><ToothInfos>" +
                "<ToothControlData><ToothId>11</ToothId></ToothControlData>" +
                "<ToothControlData><ToothId>11</ToothId></ToothControlData>" +
                "</ToothInfos></ArchDescription>";

            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)))
                Assert.Throws<ArgumentException>(() => ArchDescription.Load(stream));
        }

        [Fact]
        public void SavingToAMissingFolderIsOnlyReported()
        {
            var arch = new ArchDescription();

            // A fresh Guid as the folder name ensures the directory does not exist; there is no
            // assertion, so the test passes only if SaveToFile does not throw.
            arch.SaveToFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "arch.xml"));
        }
    }
}
