/*
 * Models a license dongle as an id, user ids, a version, a build type and a list of activated
 * module ids, and derives read-only values from them: a branded type, type flags, a color name, a
 * module bitmask and display codes. Most flags start from DongleTypeWithBranding, which
 * GetBrandedDongleType recomputes on every read from UserIdOriginal (or UserId when that is null),
 * BuildDongleType and DongleVersion, so changing any of these changes every flag.
 * ExtendedSerialHex chains ComputeSerialNumber, the 16-bit LeftShift rotation and a SHA-1 hash
 * into a three-part code, while CD hashes Id through DongleUtils. Setters are internal, so only
 * this assembly fills the values in.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

#nullable enable

namespace WPFToothSelectionControlv2
{
    public class Dongle
    {
        /// <summary>
        /// The shared placeholder dongle has Id and UserId zero and an empty module list, so both
        /// module checks are false and the bitmask is 0.
        /// </summary>
        public static readonly Dongle NoDongle = new Dongle() { Id = 0, UserId = 0, ActivatedModules = new List<int>() };

        public uint Id { get; internal set; }
        /// <summary>
        /// Ready to use CD of the dongle 
        /// </summary>
        public string CD => DongleUtils.CalculateCD(Id);
        public uint UserId { get; internal set; }
        public int DongleVersion { get; internal set; }
        public uint? UserIdOriginal { get; internal set; }
        public uint UserIdRaw { get; internal set; }
        /// <summary>
        /// True when the raw user id is 1000 or more, when it has remainder 23 modulo 1000, or when
        /// the branded type is 100 or more. For example, UserId 1023 meets the first test and 523
        /// meets the second.
        /// </summary>
        public bool IsDongleTypeWithoutCADByDefault { get
            {
                var rawUID = UserIdOriginal ?? UserId;
                if (rawUID >= 1000) return true; //default behavior OTF dongles, not base on product key
                if (rawUID % 1000 == 23) return true; //default behavior NO-CAD dongles
                if (DongleTypeWithBranding >= 100)
                    return true; //default behavior 11.0 basic dongles true
                return false;
            } }
        public int BuildDongleType { get; internal set; }

        /// <summary>
        /// Dongle type adjusted for the different price brandings
        /// </summary>
        public int DongleTypeWithBranding => GetBrandedDongleType((int)(UserIdOriginal ?? UserId), BuildDongleType, DongleVersion);

        /// <summary>
        /// Starts from the build type. For raw ids whose last three digits are 40–49 or 51–80, a
        /// type whose last two digits are 00 or 02 becomes 7, and a type of 8 or 18 gains one. A
        /// type whose last two digits are 1–7 gains 10 when DongleVersion has bit 0x10000 set.
        /// Finally 100 is added once when the raw id is 1000 or more, ends in 23, or the input type
        /// was already 100 or more. Example: raw 1045, build 0 and version 0x10000 give 7, then 17,
        /// then 117.
        /// </summary>
        static private int GetBrandedDongleType(int RawUID, int BrandedDongleType, int DongleVersion)
        {
            int outputDongleType = BrandedDongleType;
            int rawUID = RawUID % 1000;
            // This is captured before any change. A type of 100 or more that the rules below
            // reduce to 7 therefore still gets its 100 back at the end.
            bool isNOCADDongle = outputDongleType >= 100;

            //configuration for 11.0 HW-dongle price specials
            if ((rawUID >= 40 &&
                rawUID <= 49) ||
                (rawUID >= 51 && rawUID <= 80))
            {
                //is_11_original_dongle
                if (BrandedDongleType % 100 == 0 || BrandedDongleType % 100 == 2)
                {
                    outputDongleType = 7;
                }
                //is_11_old_qp_dongle
                else if (BrandedDongleType == 8 || BrandedDongleType == 18)
                {
                    outputDongleType++; // is always affected by 11.0 policy (plus 1)
                }
            }
            //is_11_HW_dongle
            if ((outputDongleType % 100 >= 1 && outputDongleType % 100 <= 7) && (DongleVersion & 0x10000) > 0)
            {
                outputDongleType += 10;
            }

            if ((RawUID >= 1000 || RawUID % 1000 == 23 || isNOCADDongle) && !(outputDongleType >= 100))
            {
                outputDongleType += 100;
            }
            return outputDongleType;
        }

        /// <summary>
        /// True exactly when the last three digits of the raw user id fall in 24 to 45.
        /// </summary>
        public bool IsBasicAdvancedDongleType { get
            {
                var rawUID = (UserIdOriginal ?? UserId) % 1000;
                if (rawUID == 24 || rawUID >= 25 && rawUID <= 45) return true;
                return false;
            } 
        }
        /// <summary>
        /// Only the last two digits are tested, so branded types 3, 13, 103 and 113 all count.
        /// </summary>
        public bool IsPayPerUseDongle => DongleTypeWithBranding % 100 == 3;
        public bool IsPurpleDongle => DongleTypeWithBranding == 4 || DongleTypeWithBranding == 14;

        public bool IsNOCADDongle => DongleTypeWithBranding >= 100;
        /// <summary>
        /// Both the build type and the branded type are checked, because branding can move a 5 or 6
        /// away: with bit 0x10000 set in DongleVersion, a 6 becomes 16.
        /// </summary>
        public bool IsDemoDongle => BuildDongleType == 5 || BuildDongleType == 6 || DongleTypeWithBranding == 5 || DongleTypeWithBranding == 6;
        public bool IsChairsideDongle { get
            {
                // Only the last two digits are compared, so 118 and 119 also count.
                var DongleType = DongleTypeWithBranding % 100;
                return DongleType == 18 || DongleType == 19;
            }
        }
        public bool IsImplantPlanningDongle { get
            {
                var DongleType = DongleTypeWithBranding % 100;
                return DongleType == 8 || DongleType == 9;

            }
        }

        public string DongleColor { get
            {
                var dongleType = DongleTypeWithBranding % 100;

                // Types 11–17 fold onto 1–7 so that they share colors with those types, while 18
                // and 19 stay as they are. Example: branded 117 gives 17, then 7, which is Green.
                if (dongleType > 10 && dongleType < 18)
                    dongleType -= 10;

                switch (dongleType)
                {
                    case 1:
                        return "Red";
                    case 2:
                        return "Red";
                    case 3:
                        return "Yellow";
                    case 4:
                        return "Purple";
                    case 5:
                        return "Orange";
                    case 6:
                        return "Orange";
                    case 7:
                        return "Green";
                    case 8:
                        return "Turquoise";
                    case 9:
                        return "Turquoise";
                    case 18:
                        return "Blue";
                    case 19:
                        return "Orange";
                    // Covers 0, 10 and every value not listed above.
                    default:
                        return "Blue";
                }
            }
        }

        /// <summary>
        /// Module ids 10 and 22 are tested by value, and a null module list counts as inactive.
        /// </summary>
        public bool IsAdvancedModuleActive => ActivatedModules!=null && ActivatedModules.Contains(10);
        public bool IsDentalCADModuleActive => (ActivatedModules != null && ActivatedModules.Contains(22));

        /// <summary>
        /// List of module ids that are activated for the DongleId/UserId combination.
        /// </summary>
        public IList<int>? ActivatedModules { get; internal set; }

        /// <summary>
        /// FOR LEGACY REASONS - THIS TAKES TOP 64 ENTRIES AND TURNS THEM INTO A BITMASK
        /// 
        /// DONT DO THIS, USE ActivatedModules INSTEAD
        /// </summary>
        public UInt64 ActivatedModules64HardwareDongleOnly
        {
            get
            {
                // Each module id from 0 to 63 sets the bit at that position, and other ids are
                // dropped. Example: modules {10, 22} give 0x400400.
                UInt64 msk = 0;

                if (ActivatedModules == null || ActivatedModules.Count == 0) return msk;

                foreach (var a in ActivatedModules)
                {
                    if (a >= 0 && a < 64)
                    {
                        msk |= ((UInt64)1) << a;
                    }
                }

                return msk;
            }
        }

        /// <summary>
        /// Hexadezimale Seriennummer
        /// </summary>
        public string SerialHex
        {
            // The hex is uppercase with no padding or prefix, so Id 255 reads "FF".
            get => $"{Id:X}";
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    Id = 0;
                    return;
                }
                try
                {
                    // Only bare hex digits parse. A "0x" prefix, invalid digits or a value above
                    // uint.MaxValue land in the catch, which resets Id to 0.
                    Id = uint.Parse(value, System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                catch
                {
                    Id = 0;
                }
            }
        }

        /// <summary>
        /// Empty for Id 0. Otherwise it uses UserId, not UserIdOriginal, cast to int.
        /// </summary>
        public string ExtendedSerialHex => Id == 0 ? "" : ComputeSerialNumber((int)UserId, Id, DongleVersion);

        /// <summary>
        /// Computes the readable serial code: serial, rotated customer part and check hash, separated by "-".
        /// </summary>
        /// <param name="customerid"></param>
        /// <param name="serial"></param>
        /// <returns></returns>
        private string ComputeSerialNumber(int customerid, uint serial, int DongleVersion)
        {
            string serialhex = string.Format("{0:X}", serial);
            // Only the low 16 bits of serial and customer id enter the middle part, mixed with
            // serial divided by 65535 after that value is rotated left by 2.
            ushort uSerial = (ushort)serial;
            ushort uCustomerid = (ushort)customerid;
            ushort serial1632 = (ushort)(serial / 65535);
            uSerial = Dongle.LeftShift(uSerial, (ushort)3);
            ushort crotated = Dongle.LeftShift((ushort)(uCustomerid ^ uSerial), (ushort)6);
            serial1632 = Dongle.LeftShift(serial1632, (ushort)2);
            // The middle part is these two bytes in the machine's byte order, each written as two
            // hex digits, so it is always four characters.
            byte[] bcrotated = BitConverter.GetBytes(Dongle.LeftShift((ushort)(crotated ^ serial1632), (ushort)1));

            string sbcrotated = "";
            foreach (var b in bcrotated)
                sbcrotated += b.ToString("X2");
            //Step 4: Create hash key
            byte[] raw = BitConverter.GetBytes(serial);
            // The hash input is the four serial bytes followed by the two middle-part bytes.
            byte[] rawhash = new byte[raw.Length + bcrotated.Length];
            raw.CopyTo(rawhash, 0);
            bcrotated.CopyTo(rawhash, raw.Length);
            byte[] hash = SHA1.Create().ComputeHash(rawhash);

            string hash3 = "";

            ushort reuse_hashkey = 19;

            int startByte = DongleTypeWithBranding;
            // Branded types 0, 1 and 2, and type 3 for customer ids 10, 11, 13 and 19, use offset
            // 0. Any other branded type is added to 19, so 117 gives key 136.
            if (startByte == 0 || startByte == 1 || startByte == 2 || (startByte == 3 && (customerid == 10 || customerid == 11 || customerid == 13 || customerid == 19)))
                startByte = 0;

            reuse_hashkey = (ushort)((reuse_hashkey + startByte) % 256);
            // Hash bytes 9, 8, 7 and 6 are taken in that order, XORed with the key and written as
            // eight hex digits.
            for (int i = 9; i > 5; i--)
                hash3 += ((byte)(hash[i] ^ reuse_hashkey)).ToString("X2");

            //Return encoded parts of serial separated by "-".Last part is the check hash.
            return serialhex + "-" + sbcrotated + "-" + hash3;
        }

        #region Shift Left Methods

        /// <summary>
        /// Shift Left Method for 16-bit
        /// </summary>
        /// <param name="value"></param>
        /// <param name="shift"></param>
        /// <returns></returns>
        public static UInt16 LeftShift(UInt16 value, UInt16 shift)
        {
            // The count is masked to 0–15 so the rotation stays within 16 bits. A count of 0
            // returns the value unchanged, because shifting the promoted int right by 16 yields 0.
            // Example: 0x8001 rotated by 3 gives 0x000C.
            shift &= 0xF;
            return (UInt16)((value << shift) | (value >> (16 - shift)));
        }

        public static UInt32 LeftShift(UInt32 value, UInt32 shift)
        {
            // This is the same rotation on 32 bits. With a count of 0, C# takes the shift by 32
            // modulo 32, so both halves equal the value and it comes back unchanged.
            shift &= 0x1F;
            return (value << (ushort)shift) | (value >> (ushort)(32 - shift));
        }
        #endregion

        /// <summary>
        /// Only Id, UserIdRaw and DongleVersion are compared; modules, UserId and build type are
        /// not, and null is never the same.
        /// </summary>
        internal bool IsSame(Dongle? other)
        {
            if (other == null) return false;
            return other.Id == Id 
                && other.UserIdRaw == UserIdRaw
                && other.DongleVersion == DongleVersion;
        }
    }
}
