using System.Collections.Generic;
using Xunit;

namespace WPFToothSelectionControlv2.Tests
{
    public class DongleTests
    {
        [Fact]
        public void SerialHexResetsTheIdOnInvalidInput()
        {
            var dongle = new Dongle { Id = 0x1A2B3C };
            dongle.SerialHex = "not hex";
            Assert.Equal(0u, dongle.Id);

            dongle.Id = 0x1A2B3C;
            dongle.SerialHex = "";
            Assert.Equal(0u, dongle.Id);
        }

        [Fact]
        public void ExtendedSerialHexIsSerialRotatedCustomerAndCheck()
        {
            Assert.Equal("", Dongle.NoDongle.ExtendedSerialHex);

            // Middle part: 0x2345 rotated by 3 is 0x1A29, XOR customer 10 and rotated by 6 is 0x88C6,
            // XOR (0x12345 / 65535 = 1 rotated by 2) and rotated by 1 is 0x1185, written as bytes
            // 85 11. Check part: SHA-1 of 45 23 01 00 85 11, bytes 9 to 6, each XOR the key.
            // Type 2 keys with 19.
            Assert.Equal("12345-8511-3E69AAF9", new Dongle { Id = 0x12345, UserId = 10, BuildDongleType = 2 }.ExtendedSerialHex);
            // Type 7 keys with 19 + 7 = 26.
            Assert.Equal("12345-8511-3760A3F0", new Dongle { Id = 0x12345, UserId = 10, BuildDongleType = 7 }.ExtendedSerialHex);
        }

        [Fact]
        public void BrandedTypeFollowsThePriceSpecials()
        {
            // 11.0 original dongle, hardware build, without CAD by customer id: 2 -> 7 -> 17 -> 117.
            Assert.Equal(117, new Dongle { UserId = 1045, BuildDongleType = 2, DongleVersion = 0x10300 }.DongleTypeWithBranding);
            // The +100 of a NO-CAD type is kept through the reset to 7.
            Assert.Equal(107, new Dongle { UserId = 45, BuildDongleType = 102 }.DongleTypeWithBranding);
            // Old QP dongles step up by one; outside the special ranges nothing changes.
            Assert.Equal(9, new Dongle { UserId = 60, BuildDongleType = 8 }.DongleTypeWithBranding);
            Assert.Equal(8, new Dongle { UserId = 50, BuildDongleType = 8 }.DongleTypeWithBranding);
            // UserIdOriginal wins over UserId.
            Assert.Equal(102, new Dongle { UserId = 10, UserIdOriginal = 23, BuildDongleType = 2 }.DongleTypeWithBranding);
        }

        [Fact]
        public void ColourFollowsTheBrandedType()
        {
            Assert.Equal("Green", new Dongle { UserId = 1045, BuildDongleType = 2, DongleVersion = 0x10300 }.DongleColor);
            Assert.Equal("Blue", new Dongle { UserId = 10, BuildDongleType = 18 }.DongleColor);
            Assert.Equal("Blue", new Dongle { UserId = 10, BuildDongleType = 0 }.DongleColor);
        }

        [Fact]
        public void ModuleMaskTakesOnlyIdsZeroTo63()
        {
            var dongle = new Dongle { ActivatedModules = new List<int> { 0, 3, 63, 64, -1 } };

            Assert.Equal(1UL | (1UL << 3) | (1UL << 63), dongle.ActivatedModules64HardwareDongleOnly);
            Assert.Equal(0UL, new Dongle { ActivatedModules = new List<int> { 64, -1 } }.ActivatedModules64HardwareDongleOnly);
            Assert.Equal(0UL, Dongle.NoDongle.ActivatedModules64HardwareDongleOnly);
        }

        [Fact]
        public void IsSameComparesIdRawUserAndVersion()
        {
            var dongle = new Dongle { Id = 7, UserIdRaw = 1051, UserId = 51, DongleVersion = 768 };

            Assert.True(dongle.IsSame(new Dongle { Id = 7, UserIdRaw = 1051, UserId = 2, DongleVersion = 768 }));
            Assert.False(dongle.IsSame(new Dongle { Id = 8, UserIdRaw = 1051, DongleVersion = 768 }));
            Assert.False(dongle.IsSame(new Dongle { Id = 7, UserIdRaw = 1051, DongleVersion = 769 }));
            Assert.False(dongle.IsSame(new Dongle { Id = 7, UserIdRaw = 51, DongleVersion = 768 }));
            Assert.False(dongle.IsSame(null));
        }

        [Fact]
        public void CdIsTheUppercaseSha256OfTheIdInBraces()
        {
            Assert.Equal("8559FC1BF2C8EDAA685D662D74732E84037A4424B00BE43018729586981616E6", DongleUtils.CalculateCD(5));
        }
    }
}
