using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Globalization;

namespace WPFToothSelectionControlv2
{
    public class Dongle
    {
        public Dongle() { }

        /// <summary>
        /// Shared instance returned whenever no key fits; callers must not change it.
        /// </summary>
        public static readonly Dongle NoDongle
            = new Dongle()
            {
                Id = 0,
                UserId = 0,
                ActivatedModules = new List<int>()
            };

        public uint Id { get; internal set; }
        public string CD => DongleUtils.CalculateCD(Id);
        public uint UserId { get; internal set; }

        public int DongleVersion { get; internal set; }

        public uint? UserIdOriginal { get; internal set; }

        public uint UserIdRaw { get; internal set; }

        #region Types
        /// <summary>
        /// Returns if the dongle should show chart by default without the need of manully activating it with AllowChart
        /// </summary>
        /// <value>
        /// True if the base dongle has been created to see chart by default
        /// </value>
        public bool IsDongleTypeWithoutCADByDefault
        {
            get
            {
                //takes userid with branding and dongle "type"
                uint id = UserIdOriginal ?? UserId;
                // Ids of 1000 or more carry the no-CAD flag in the thousands.
                if (id >= 1000)
                    return true;
                if (id % 1000 == 23) //MDLNC-2642
                    return true;
                return DongleTypeWithBranding >= 100;
            }
        }

        public int BuildDongleType { get; internal set; }


        public int DongleTypeWithBranding => GetBrandedDongleType((int)(UserIdOriginal ?? UserId), BuildDongleType, DongleVersion);

        /// <summary>
        /// Example: raw id 1045, build type 2, version bit 16 set: 45 is in the special brand
        /// range, so 2 becomes 7; bit 16 adds 10, giving 17; id of 1000 or more adds 100, giving
        /// 117.
        /// </summary>
        private static int GetBrandedDongleType(int RawUID, int BrandedDongleType, int DongleVersion)
        {
            int dongleType = BrandedDongleType;           
            int bModulo = RawUID % 1000;
            
            bool chart = dongleType >= 100;

            // spezial Branding I
            if ((bModulo >= 40 && bModulo <= 49) || (bModulo >= 51 && bModulo <= 80))
            {
                // Types 8 and 18 move to their brand variants 9 and 19.
                if (dongleType % 100 == 0 || dongleType % 100 == 2)
                    dongleType = 7;
                else if (dongleType == 8 || dongleType == 18)
                    dongleType++;
            }

            // Only plain types 1 to 7 get the +10 driver variant, so 8, 9, 18 and 19 keep their
            // numbers.
            if (dongleType % 100 >= 1 && dongleType % 100 <= 7 && (DongleVersion & (1 << 16)) != 0)
            {
                dongleType += 10;
            }

            bool uidThousandBitTest = (RawUID >= 1000|| RawUID % 1000 == 23);
            // spezial Branding II MDLNC-2642
            if((uidThousandBitTest) || chart)
                dongleType = dongleType < 100 ? dongleType + 100 : dongleType;

            return dongleType;
        }

        /// <summary>
        /// Returns if the dongle should only enable Core and Advanced feature by default
        /// </summary>
        /// <value>
        /// True if the base dongle has been created to enable Core and Advanced features by default
        /// </value>
        public bool IsBasicAdvancedDongleType
        {
            get
            {
                uint id = ((UserIdOriginal ?? UserId) % 1000);
                // Compared on the last three digits, so 1024 counts the same as 24.
                return id == 24 || (id >= 25 && id <= 45);
            }
        }

        public bool IsPayPerUseDongle => (DongleTypeWithBranding % 100) == 3;

        public bool IsPurpleDongle => DongleTypeWithBranding == 4 || DongleTypeWithBranding == (4 + 10);

        /// <summary>
        /// Used for dongles that were not created to allow restorative or ortho, not to be confused with dongle chart
        /// </summary>
        public bool IsNOCADDongle => DongleTypeWithBranding >= 100;


        public bool IsDemoDongle => BuildDongleType == 5 ||
            BuildDongleType == 6 ||
                DongleTypeWithBranding == 5 ||
                DongleTypeWithBranding == 6;

        public bool IsChairsideDongle
        {
            get
            {
                int plainType = DongleTypeWithBranding % 100;
                return plainType == 18 || plainType == 19;
            }
        }

        public bool IsImplantPlanningDongle
        {
            get
            {
                int plainType = DongleTypeWithBranding % 100;
                return plainType == 8 || plainType == 9;
            }
        }

        public string DongleColor
        {
            get
            {
                int mod = DongleTypeWithBranding % 100;
                // Driver variants 11 to 17 share the colour of types 1 to 7; 117 gives 17 and then
                // 7.
                if (mod > 10 && mod <= 17)
                    mod -= 10;
                switch (mod)
                {
                    case 1:
                        return "#FF005592";
                    case 2:
                        return "#FF003A5D";
                    case 3:
                        return "#FF990607";
                    case 4:
                        return "#FFB1A9FF";
                    case 5:
                        return "#FF8900B6";
                    case 6:
                        return "#FFC9C9C9";
                    case 7:
                        return "#FF8C00FF";
                    case 8:
                        return "#FF4F4F4F";
                    case 9:
                        return "#FFFCA17F";
                    case 18:
                        return "#FF31BE48";
                    case 19:
                        return "#FF585AA3";
                    default:
                        return "#FF999999";
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns if the dongle can be used with Advanced
        /// </summary>
        /// <value>
        /// True if the advanced module is activated on the dongle
        /// </value>
        public bool IsAdvancedModuleActive => ActivatedModules?.Contains(10) ?? false;
        public bool IsDentalCADModuleActive => ActivatedModules?.Contains(22) ?? false;

        public IList<int> ActivatedModules { get; internal set; }
        /// <summary>
        /// Bit n is set for module n; module numbers of 64 and above cannot be represented and are
        /// left out.
        /// </summary>
        public ulong ActivatedModules64HardwareDongleOnly
        {
            get
            {
                ulong ret = 0UL;
                if (ActivatedModules == null || ActivatedModules.Count == 0) return ret;
                foreach (var i in ActivatedModules)
                {
                    if (i >= 0 && i < 64)
                        ret |= 1UL << i;
                }
                return ret;
            }
        }

        public string SerialHex
        {
            get { return $"{Id:X8}"; }
            // Empty or unparsable text sets Id to 0 instead of throwing.
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    Id = 0;
                    return;
                }
                try
                {
                    Id = uint.Parse(value, NumberStyles.AllowHexSpecifier);
                }
                catch
                {
                    Id = 0;
                }
            }
        }

        public string ExtendedSerialHex
        {
            get
            {
                if (Id == 0) return "";
                return ComputeSerialNumber((int)UserId, Id, DongleVersion);
            }

        }

        /// <summary>
        /// Output is eight hex digits of the serial, four check digits from the two little-endian
        /// bytes of the rotated value, and eight digits from hash bytes 9 down to 6 XORed with the
        /// mask.
        /// </summary>
        private string ComputeSerialNumber(int customerid, uint serial, int DongleVersion)
        {
            string snum = $"{serial:X8}";
            ushort v1 = (ushort)serial;
            ushort cid = (ushort)customerid;
            ushort v2 = (ushort)(serial / 65535);

            v1 = LeftShift(v1, 3);
            ushort v1cid = LeftShift((ushort)(cid ^ v1), 6);
            v2 = LeftShift(v2, 2);

            byte[] check = BitConverter.GetBytes(LeftShift((ushort)(v1cid ^ v2), 1));

            string rnum = "";
            foreach (byte b in check)
                rnum += b.ToString("X2");

            // v3
            byte[] snumArr = BitConverter.GetBytes(serial);
            byte[] comArr = new byte[snumArr.Length + check.Length];
            snumArr.CopyTo(comArr, 0);
            check.CopyTo(comArr, snumArr.Length);
            byte[] shahash = SHA1.Create().ComputeHash(comArr);
            string chnum = "";
            // The mask is 19 plus the branded type, modulo 256; types 0, 1, 2 and, for the listed
            // customers, 3 all use 19, so they give the same suffix.
            byte cryptMask = (byte)(1 + 18); //18 is for IMPORTANT BRANDING (ToSC)
            int brandedType = DongleTypeWithBranding;
            switch (brandedType)
            {
                //18 is for IMPORTANT BRANDING (ToSC)
                case 0:
                case 1:
                case 2:
                case 3 when (customerid == 10 || customerid == 11 || customerid == 13 || customerid == 19): //Dongles with 3 and 10,11,13 and 19 are pay per use special, they are omly active and should be treated as normal ppu
                    brandedType = 0;
                    break;
            }
            cryptMask = (byte)((cryptMask + brandedType) % 256);
            for (int i = 9; i > 5; i--)
                chnum += ((byte)(shahash[i] ^ cryptMask)).ToString("X2");
            return snum + "-" + rnum + "-" + chnum;
        }

        /// <summary>
        /// Circular left-shift for 16-bit integer
        /// </summary>
        public static ushort LeftShift(ushort value, ushort shift)
        {
            // Shift 0 returns value unchanged, since value >> 16 of a 16-bit value is 0.
            shift &= 0x0f; // Limit to range 0..15
            return (ushort)((value << shift) | (value >> (16 - shift)));
        }
        /// <summary>
        /// Circular left-shift for 32-bit integer
        /// </summary>
        public static uint LeftShift(uint value, uint shift)
        {
            // The uint's right shift by 32 is masked to 0 by C#, so shift 0 also returns value
            // unchanged.
            shift &= 0x01f; // Limit to range 0..31
            return ((value << (ushort)shift) | (value >> (32 - (ushort)shift)));
        }

        
        /// <summary>
        /// Compares the raw user id, so two keys with the same last three digits but different raw
        /// ids are not the same.
        /// </summary>
        internal bool IsSame(Dongle other)
        {
            if (other == null) return false;
            return other.Id == Id && other.UserIdRaw == UserIdRaw && other.DongleVersion == DongleVersion;
        }
    }
}
