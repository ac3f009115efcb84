/*
 * Locates a hardware dongle through a native library, checks it against the customer id stored by
 * Init, and caches the first accepted dongle together with its activated modules. EnumerateDongles
 * walks the PP entries in order, calls GetNext to read each attached dongle, builds Dongle objects
 * with CreateDongle and fills their modules through ReadModulesFromDongle. FindDongle later
 * re-scans to confirm that the cached dongle is still attached, and IDCheck and GetDongle are the
 * public entry points. Every native call goes through Evaluate, which copies the arguments, runs
 * Setup to verify the library file and picks the 64- or 32-bit import. Init must run before
 * GetNext or CreateDongle, because both read _compiledCustomerId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using DentalConfig;
using DentalConfig.DWindows;
using WPFToothSelectionControlv2;
using WinForms = System.Windows.Forms;

namespace WPFToothSelectionControlv2
{
    public partial class DentalLCTSC
    {

        /// <summary>
        /// Both imports bind the same export by ordinal, and Evaluate chooses one of them with
        /// ConfigBase.Is64Bit.
        /// </summary>
        [DllImport("WPFToothSelectionControlv2Base.dll", EntryPoint = "#1", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern ushort Evaluate64(ushort a, ref ushort b, ref uint c, ref uint d,
            ref ushort e, ref ushort f, ref ushort g, ref ushort h, byte[] i);


        [DllImport("WPFToothSelectionControlv2Base.dll", EntryPoint = "#1", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern ushort Evaluate32(ushort a, ref ushort b, ref uint c, ref uint d,
            ref ushort e, ref ushort f, ref ushort g, ref ushort h, byte[] i);

        [DllImport("kernel32.dll")]
        private static extern bool IsDebuggerPresent();


        private static readonly int _cid = 0;


        /// <summary>
        /// Holds the dongle for which Setup last verified the library file. Setup repeats the file
        /// check only when _FirstValidD is not IsSame as this value.
        /// </summary>
        private static Dongle SetupDone = null;
        /// <summary>
        /// Cached dongle accepted by EnumerateDongles. FindDongle compares fresh scans against it,
        /// GetDongle returns it, and a non-null value stops EnumerateDongles from scanning again.
        /// </summary>
        private static Dongle _FirstValidD = null;


        /// <summary>
        /// Candidate module numbers 1 to 23 and 30 to 86: Range(30, 57) starts at 30 with 57
        /// values. That gives 80 entries, which ReadModulesFromDongle filters.
        /// </summary>
        private static List<int> _modulesPossible = new List<int>(Enumerable.Range(1, 23).Union(Enumerable.Range(30, 57)));

        /// <summary>
        /// Set by Init. Null means Init has not run, which GetNext and GetDongle treat as fatal.
        /// </summary>
        private static uint? _compiledCustomerId;
        /// <summary>
        /// Optional filter from Init. EnumerateDongles skips any dongle for which it returns false.
        /// </summary>
        private static Func<Dongle, bool> _additionalDongleCheck;


        static void CheckIt()
        {
            return;
        }


        /// <summary>
        /// Once _FirstValidD holds a dongle that differs from SetupDone, records it and checks the
        /// library file's length and uppercase SHA-256 digest against the expected values for the
        /// current bitness. A mismatch, or any exception while reading the file, lands in the
        /// catch, which kills the process and then calls Environment.Exit in the finally. With no
        /// cached dongle, it does nothing.
        /// </summary>
        static void Setup()
        {
            try
            {
                if (_FirstValidD != null)
                {
                    switch (_FirstValidD.IsSame(SetupDone))
                    {
                        case true:
                            return;
                        case false:
                            // Recorded before the check runs, so later calls for the same dongle
                            // take the early return.
                            SetupDone = _FirstValidD;
                            string p = WinForms.Application.StartupPath + "\\" + "WPFToothSelectionControlv2Base.dll";
                            long ss = DentalConfig.ConfigBase.Is64Bit ? 164592 : 123632;
                            FileInfo fi = new FileInfo(p);
                            if (fi.Length != ss)
                            {
                                // Thrown only to reach the catch below, which ends the process.
                                throw new NullReferenceException();
                            }
                            using (Stream fs = new FileStream(p, FileMode.Open, FileAccess.Read))
                            {
                                // Hex digest with the dashes removed, the same form as the
                                // expected strings.
                                string hs = BitConverter.ToString(SHA256.Create().ComputeHash(fs)).Replace("-", String.Empty);

                                if (hs != (DentalConfig.ConfigBase.Is64Bit ? "BFCA4D40B994DFB5186F1A81369389665DD812F835F4F52BEC111BBC3B7882F5" : "81ACF030F5F68F6371B8493E67446D7D0181BF464B0F4AB741676B92BD219EBB"))
                                {
                                    throw new NullReferenceException();
                                }
                            }
                            return;
                        default:
                            return;
                    }
                }
            }
            catch
            {
                try
                {
                    Process.GetCurrentProcess().Kill();
                }
                finally
                {
                    Environment.Exit(-1980);
                }
            }
        }

        /// <summary>
        /// Wraps the native call. It copies every ref argument into locals and at most the first
        /// 1024 bytes of buffer into a scratch array, runs Setup, calls the import for the current
        /// bitness, then copies the scratch bytes and the locals back. Example: a 1000-byte buffer
        /// gives length 1000, so all of it round-trips. A 2000-byte buffer passes only bytes 0 to
        /// 1023, and the rest stay untouched. An empty buffer gives length 0, and neither copy loop
        /// runs. A null buffer throws at buffer.Length.
        /// </summary>
        private static ushort Evaluate(ushort function, ref ushort handle, ref uint lp1,
            ref uint lp2, ref ushort p1, ref ushort p2, ref ushort p3, ref ushort p4, byte[] buffer)
        {
            CheckIt();
            ushort length = 1024;

            ushort CS_E_handle = handle;
            uint CS_E_lp1 = lp1;
            uint CS_E_lp2 = lp2;
            ushort CS_E_p1 = p1;
            ushort CS_E_p2 = p2;
            ushort CS_E_p3 = p3;
            ushort CS_E_p4 = p4;

            int cs_e_ubound = buffer.Length;

            // Capping at the buffer size keeps both copy loops inside a buffer shorter than 1024
            // bytes.
            if (1024 > cs_e_ubound)
            {
                length = (ushort)cs_e_ubound;
            }

            byte[] CS_E_buf = new byte[length];
            {
                var loop1_to = (int)length;
                int loop1_index = 0;
                if (0 < loop1_to)
                {
                    do
                    {
                        CS_E_buf[loop1_index] = buffer[loop1_index];
                        loop1_index = loop1_index + 1;
                    } while (!(loop1_index >= loop1_to));
                }
            }

            ushort CS_FUNCTION_RETURN_COSMOS = 0;
            if (DentalConfig.ConfigBase.Is64Bit)
            {
                // Setup runs before every native call, but it checks the file only after
                // _FirstValidD has received a dongle that has not been checked yet.
                Setup();
                CS_FUNCTION_RETURN_COSMOS = Evaluate64(function, ref CS_E_handle, ref CS_E_lp1,
                        ref CS_E_lp2, ref CS_E_p1, ref CS_E_p2, ref CS_E_p3, ref CS_E_p4, CS_E_buf);
            }
            else
            {
                Setup();
                CS_FUNCTION_RETURN_COSMOS = Evaluate32(function, ref CS_E_handle, ref CS_E_lp1,
                        ref CS_E_lp2, ref CS_E_p1, ref CS_E_p2, ref CS_E_p3, ref CS_E_p4, CS_E_buf);
            }


            {
                var loop1_to = (int)length;
                int loop1_index = 0;
                if (0 < loop1_to)
                {
                    do
                    {
                        buffer[loop1_index] = CS_E_buf[loop1_index];
                        loop1_index = loop1_index + 1;
                    } while (!(loop1_index >= loop1_to));
                }
            }

            // Written back so callers see what the native call changed, such as the handle from
            // function 1 or 2 that later calls reuse.
            handle = CS_E_handle;
            lp1 = CS_E_lp1;
            lp2 = CS_E_lp2;
            p1 = CS_E_p1;
            p2 = CS_E_p2;
            p3 = CS_E_p3;
            p4 = CS_E_p4;
            return CS_FUNCTION_RETURN_COSMOS;
        }

        /// <summary>
        /// Returns true at once when running in the WPF designer. On first use it enumerates
        /// dongles and confirms that one is attached; otherwise it shows a message and exits with
        /// code 0. Once a dongle is cached, a failed FindDongle only shows a message and returns
        /// false, and the process keeps running.
        /// </summary>
        public static bool IDCheck()
        {
            // Design mode is read from the default metadata of IsInDesignModeProperty on
            // DependencyObject.
            if((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
                return true;

            if (_FirstValidD == null)
            {
                EnumerateDongles();

                if (_FirstValidD == null || !FindDongle())
                {
                    WinForms.DialogResult errorwarn = WinForms.MessageBox.Show(DongleErrorLoadFallback1,
                        LaunchDongleWarnCaption);
                    Environment.Exit(0);
                    return false;
                }
            }
            else if (!FindDongle())
            {
                WinForms.DialogResult errorwarn = WinForms.MessageBox.Show(DongleErrorLoadAfterLaunchFallback1,
                    LaunchDongleWarnCaption);
                return false;
            }
            return true;
        }

        #region PP

        /// <summary>
        /// pp1 and pp2 seed p1 and p2 for the calls in GetNext, ReadModulesFromDongle and
        /// CheckModulesCore. T becomes the dongle's BuildDongleType, and FindDongle uses it to look
        /// the entry up again.
        /// </summary>
        private class PP
        {
            public ushort pp1 { get; set; }
            public ushort pp2 { get; set; }
            public int T { get; set; }


            /// <summary>
            /// Builds a new list of six entries on each read. Their order is the order in which
            /// EnumerateDongles searches.
            /// </summary>
            public static List<PP> availPPs
            {
                get
                {
                    const int version = 0;

                    List<PP> ret = new List<PP>();
                    switch (version)
                    {
                        case 0: 
                            ret.Add(new PP {pp1 = 5397, pp2 = 6629, T = 2});

                            ret.Add(new PP { pp1 = 5653, pp2 = 6442, T = 3 });
                            ret.Add(new PP { pp1 = 59669, pp2 = 59866, T = 4 });
                            ret.Add(new PP { pp1 = 58645, pp2 = 5846, T = 5 });

                            ret.Add(new PP { pp1 = 10773, pp2 = 58837, T = 8 });
                            ret.Add(new PP { pp1 = 54549, pp2 = 10970, T = 18 });

                            break;
                    }
                    return ret;
                }
            }

        }

        #endregion

        #region Enum
        /// <summary>
        /// Calls function 3 with the serial in lp1. On success it copies possibleModules and lets
        /// CheckModulesCore drop the modules that are not active, then returns the survivors, with
        /// function 4 in the finally. If function 3 fails, it shows an error, signals shutdown and
        /// exits with -14.
        /// </summary>
        private static List<int> ReadModulesFromDongle(PP pp, uint serial, List<int> possibleModules)
        {
            byte[] CS_E_buf = new byte[1000];
            ushort CS_E_handle = 0;
            ushort CS_E_p1 = pp.pp1;
            ushort CS_E_p2 = pp.pp2;
            ushort CS_E_p3 = 0;
            ushort CS_E_p4 = 0;
            int CS_E_type = pp.T;
            uint CS_E_lp1 = 0;
            uint CS_E_lp2 = 0;

            CS_E_lp1 = serial;
            if (Evaluate(3, ref CS_E_handle, ref CS_E_lp1,
                   ref CS_E_lp2, ref CS_E_p1, ref CS_E_p2, ref CS_E_p3,
                   ref CS_E_p4, CS_E_buf) != 0)
            {
                MessageBoxResult dongleerror =
                    SolverenMessageBox.Show(DongleErrorLoadFallback1, LaunchDongleWarnCaption);
                DAccessSynchronizer.ApplicationShutdownInfo();
                Environment.Exit(-14);
                throw new LicenseException(typeof(ToothSelectionControl));
            }
            try
            {
                // Working on a copy leaves _modulesPossible unchanged between calls.
                List<int> validFeatures = new List<int>(possibleModules);
                CheckModulesCore(validFeatures, pp);
                return validFeatures;
            }
            finally
            {
                ushort CS_FUNCTION_RETURN_COSMOS = Evaluate(4, ref CS_E_handle, ref CS_E_lp1,
                   ref CS_E_lp2, ref CS_E_p1, ref CS_E_p2, ref CS_E_p3,
                   ref CS_E_p4, CS_E_buf);
            }
        }
        #endregion

        #region Dongle detection and enumeration

        /// <summary>
        /// Does nothing if a dongle is already cached. Otherwise, inside a DAccessSynchronizer
        /// scope, it tries each PP in order and reads dongles through GetNext. The first dongle
        /// that passes _additionalDongleCheck is cached, has its modules read and its CD added to
        /// the error-report metadata, and ends both loops. If no dongle is accepted, it shows an
        /// error, signals shutdown and exits with -12.
        /// </summary>
        private static void EnumerateDongles()
        {
            if (_FirstValidD != null) return;

            using (new DAccessSynchronizer())
            {
                bool valid = false;
                foreach (PP p in PP.availPPs)
                {
                    PP v = p;
                    // Checked at the top of each pass, so the outer loop ends right after the
                    // inner loop breaks on an accepted dongle.
                    if (valid) break;
                    uint userId = 0;
                    uint serial = 0;
                    int dongleSoftwareVersion = 0;

                    bool isFirst = true;
                    // isFirst makes the first GetNext call use function 1 and the later calls use
                    // function 2.
                    while (GetNext(!isFirst, v, out serial, out userId, out dongleSoftwareVersion))
                    {

                        isFirst = false;

                        Dongle d = CreateDongle(serial, userId, v.T, dongleSoftwareVersion);
                        if (_additionalDongleCheck != null && !_additionalDongleCheck(d))
                            continue;
                        // Caching before ReadModulesFromDongle means that call's first Evaluate
                        // triggers Setup's library check for this dongle.
                        _FirstValidD = d;
                        valid = true;
                        d.ActivatedModules = ReadModulesFromDongle(v, serial, _modulesPossible);
                        // A failure while adding the metadata is ignored; either way the search
                        // ends here.
                        try
                        {
                            ErrorReporting.AddMetaData("Dongle CD", DongleUtils.CalculateCD(serial));
                            break;
                        }
                        catch (Exception)
                        {
                            break;
                        }
                    }
                }
            }

            if (_FirstValidD != null) return;
            WinForms.DialogResult inputAccepted = WinForms.MessageBox.Show(DongleErrorLoadFallback1,
           LaunchDongleWarnBtn);
            DAccessSynchronizer.ApplicationShutdownInfo();
            Environment.Exit(-12);
            throw new LicenseException(typeof(ToothSelectionControl));
        }

        /// <summary>
        /// Finds the PP whose T equals the cached dongle's BuildDongleType, re-scans with GetNext
        /// and rebuilds each dongle found with CreateDongle. Returns true on the first one IsSame
        /// as the cache, which compares Id, UserIdRaw and DongleVersion. Returns false when nothing
        /// is cached, no PP matches or no scanned dongle matches.
        /// </summary>
        private static bool FindDongle()
        {
            if (_FirstValidD == null) return false;
            PP pp = PP.availPPs.FirstOrDefault(a => a.T == _FirstValidD.BuildDongleType);
            if (pp == null) return false;

            uint userId = 0;
            uint serial = 0;
            int dongleSoftwareVersion = 0;

            bool isFirst = true;
            using (new DAccessSynchronizer())
            {
                while (GetNext(!isFirst, pp, out serial, out userId, out dongleSoftwareVersion))
                {

                    isFirst = false;

                    Dongle d = CreateDongle(serial, userId, pp.T, dongleSoftwareVersion);
                    if (_FirstValidD.IsSame(d))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the first (function 1) or next (function 2) dongle for the PP. Between function 3
        /// and function 4 it then reads the customer value (function 10), applies the branding
        /// rules against _compiledCustomerId and reads version data (function 100). Returns false
        /// when no dongle is found or a step rejects it; on true, serial, customer and
        /// dongleVersion are set. Exits with -19 if Init has not run.
        /// </summary>
        private static bool GetNext(bool nextInsteadOfFirst, PP pp, out uint serial, out uint customer, out int dongleVersion)
        {
            

            if (_compiledCustomerId == null)
            {
                WinForms.DialogResult errorwarn = WinForms.MessageBox.Show(DongleErrorCompile,
                    LaunchDongleWarnBtn);
                DAccessSynchronizer.ApplicationShutdownInfo();
                Environment.Exit(-19);
            }

            serial = 0;
            customer = 0;
            dongleVersion = 0;

            byte[] CS_E_buf = new byte[1000];
            ushort CS_E_handle = 0;
            ushort CS_E_p1 = pp.pp1;
            ushort CS_E_p2 = pp.pp2;
            ushort CS_E_p3 = 0;
            ushort CS_E_p4 = 0;
            int CS_E_type = pp.T;
            uint CS_E_lp1 = 0;
            uint CS_E_lp2 = 0;
            uint SNUMBER = 0;
            CS_E_lp1 = SNUMBER;
            if (Evaluate((ushort) (nextInsteadOfFirst ? 2 : 1), ref CS_E_handle, ref CS_E_lp1,
                   ref CS_E_lp2, ref CS_E_p1, ref CS_E_p2, ref CS_E_p3, ref CS_E_p4, CS_E_buf) != 0)
            {
                // No (more) dongles
                return false;
            }
            // The serial comes back in lp1. It is saved here because lp1 is reused for the
            // customer value.
            SNUMBER = CS_E_lp1;

            // lp1 still holds the serial just found when function 3 is called.
            if (Evaluate(3, ref CS_E_handle, ref CS_E_lp1,
                   ref CS_E_lp2, ref CS_E_p1, ref CS_E_p2, ref CS_E_p3,
                   ref CS_E_p4, CS_E_buf) != 0)
            {
                return false;
            }
            try
            {
                if (Evaluate(10, ref CS_E_handle, ref CS_E_lp1,
                       ref CS_E_lp2, ref CS_E_p1, ref CS_E_p2, ref CS_E_p3,
                       ref CS_E_p4, CS_E_buf) != 0 || CS_E_lp1 < 0)
                {
                    return false;
                }

                // The main customers are 6, 12 and 18 plus 25 through 49, which makes 28 values in
                // all.
                var mainCustomers = new List<uint>() {6, 12, 18}; // Default supported dongle types
                for (uint ccd = 25; ccd < 50; ccd++)
                {
                    mainCustomers.Add(ccd);
                }

                // Only the last three digits count for branding; for example, 1151 gives 151.
                uint realCustomer = CS_E_lp1 % 1000;
                uint compiledCustomer = _compiledCustomerId.Value;

                // For PP types 5 and 6 the customer is set to 0 and the branding check is skipped.
                if ((CS_E_type == 5) || (CS_E_type == 6))
                {
                    CS_E_lp1 = 0;
                }
                else if (CS_E_lp1 != 0)
                {
                    // When the compiled and dongle customers differ, an unbranded or main-customer
                    // build accepts only main-customer dongles, three fixed pairs are accepted,
                    // and everything else is rejected. Example: compiled 12 with dongle value 1030
                    // gives real customer 30, a main customer, so the dongle is accepted. Compiled
                    // 51 with real customer 52 is rejected.
                    if (compiledCustomer != realCustomer)
                    {
                        // Check brandings.
                        if (compiledCustomer == 0 || mainCustomers.Contains(compiledCustomer))
                        {
                            // this Platform is not branded but dongle is branded (OR: we have a generic Core dongle)
                            if (!mainCustomers.Contains(realCustomer))
                            {
                                // this is not the basic Core dongle with 0 - rej
                                return false;
                            }
                        }
                        else if (compiledCustomer == 51 && realCustomer == 151)
                        {
                        }
                        else if (compiledCustomer == 8 && realCustomer == 58)
                        {
                        }
                        else if (compiledCustomer == 15 && realCustomer == 6)
                        {
                        }

                        else
                        {
                            // Branding of this Platform does NOT match Dongle - rej
                            return false;
                        }
                    }
                }

                // If this call fails, dongleVersion stays 0, but the dongle is still accepted.
                if (Evaluate(100, ref CS_E_handle, ref CS_E_lp1, ref CS_E_lp2, ref CS_E_p1, ref CS_E_p2, ref CS_E_p3, ref CS_E_p4, CS_E_buf) == 0)
                {
                    dongleVersion = (int)CS_E_lp2;
                    bool canUseOwnHIDType1Drivers = false;

                    // Versions of 768 and up try function 42. Example: lp2 800 with function 42
                    // succeeding gives 800 | 65536 = 66336.
                    if (CS_E_lp2 >= 768) // Starting from version 255.3.0
                    {
                        char[] fw20ed = new char[16];

                        CS_E_p1 = 0;
                        CS_E_p2 = 8; // SOLVEREN_E_GET_FW_20_DATA

                        if (Evaluate(42, ref CS_E_handle, ref CS_E_lp1, ref CS_E_lp2, ref CS_E_p1, ref CS_E_p2, ref CS_E_p3, ref CS_E_p4, CS_E_buf) == 0)
                        {
                            canUseOwnHIDType1Drivers = true;
                        };
                    }

                    // Bit 16 is set or cleared explicitly, so only the function 42 result decides
                    // it. Dongle's branded type reads this bit.
                    if (canUseOwnHIDType1Drivers)
                    {
                        // Set bit 16
                        dongleVersion |= (1 << 16);
                    }
                    else
                    {
                        // Clear bit 16
                        dongleVersion &= ~(1 << 16);
                    }
                }

                serial = SNUMBER;
                customer = CS_E_lp1;
                return true;
            }
            finally
            {
                // Reached on every path after function 3 succeeded, including the early returns
                // above.
                ushort CS_FUNCTION_RETURN_COSMOS = Evaluate(4, ref CS_E_handle, ref CS_E_lp1,
                   ref CS_E_lp2, ref CS_E_p1, ref CS_E_p2, ref CS_E_p3,
                   ref CS_E_p4, CS_E_buf);
            }
        }


        /// <summary>
        /// Filters procList in place. For each positive module it calls function 12 with the module
        /// number in p1 and lp2 set to 8. The entry is removed when the call fails, p2 comes back
        /// 0, p3 comes back nonzero, or an exception is thrown; non-positive entries are kept.
        /// </summary>
        private static void CheckModulesCore(List<int> procList, PP pp)
        {
            // A null or empty list returns without any native call.
            if (procList == null || procList.Count == 0) return;
            byte[] CS_E_buf = new byte[1000];
            ushort CS_E_handle = 0;
            ushort CS_E_p1 = pp.pp1;
            ushort CS_E_p2 = pp.pp2;
            ushort CS_E_p3 = 0;
            ushort CS_E_p4 = 0;
            uint CS_E_lp1 = 0;
            uint CS_E_lp2 = 0;

            CS_E_lp2 = 8;

            for (int L = 0; L < procList.Count; L++)
            {
                try
                {
                    int module = procList[L];

                    if (module > 0)
                    {
                        // Read next module
                        ushort module16 = (ushort)module;
                        ushort has_module = 0;
                        ushort has_module_err = 0;

                        if (Evaluate(12, ref CS_E_handle, ref CS_E_lp1, ref CS_E_lp2, ref module16, ref has_module, ref has_module_err, ref CS_E_p4, CS_E_buf) != 0 || has_module == 0 || has_module_err != 0)
                        {
                            procList.RemoveAt(L);
                            // Stepping L back keeps the index on the element that shifted into the
                            // removed slot.
                            L--;
                        }
                    }
                }
                catch //Move on
                {
                    procList.RemoveAt(L);
                    L--;
                }
            }
        }

        #endregion

        #region FinalAccess

        /// <summary>
        /// Returns the cached dongle if it is still attached, otherwise Dongle.NoDongle. It exits
        /// with -19 if Init has not run, and EnumerateDongles exits the process on first use when
        /// no dongle is accepted.
        /// </summary>
        internal static Dongle GetDongle()
        {
            if (_compiledCustomerId == null)
            {
                WinForms.DialogResult errorwarn = WinForms.MessageBox.Show(DongleErrorCompile,
                    LaunchDongleWarnBtn);
                DAccessSynchronizer.ApplicationShutdownInfo();
                Environment.Exit(-19);
            }
            EnumerateDongles();

            if (!FindDongle())
            {
                return Dongle.NoDongle;
            }


            return _FirstValidD;
        }



        #endregion

        #region Helper

        /// <summary>
        /// Normalises the user id before building the Dongle. Serial 0 yields NoDongle. An
        /// unbranded build maps types 1 and 6 to 2. A zero id falls back to the compiled customer,
        /// or to 6 when that is 0. A compiled customer of 2 forces 2. Example: userId 1023,
        /// compiled 12, type 2 gives UserId 23, UserIdOriginal 1023 and UserIdRaw 1023.
        /// </summary>
        private static Dongle CreateDongle(uint dongleId, uint userId, int buildDongleType, int dongleVersion)
        {
            uint RawUid = userId;

            // Nullable Value throws InvalidOperationException if Init has not run.
            uint compiledCustomer = _compiledCustomerId.Value;

            if (dongleId == 0) return Dongle.NoDongle;

            if (compiledCustomer == 0) // no branding / generic Core
            {
                if (buildDongleType == 1 || buildDongleType == 6)
                {
                    userId = 2;
                }
            }

            if (userId == 0 && dongleId != 0)
            {
                // a missing userId is invalid, use compiled cid:
                userId = compiledCustomer;
                if (userId == 0)
                    userId = 6; // MDLNC-1266 missing customerId should always be 6
            }
            else if (compiledCustomer == 2)
            {
                // self branding
                userId = 2;
            }

            // Keeps the value from before the mod 1000, thousands digit included, because Dongle's
            // type properties read it.
            uint origUserid = userId;
            userId = userId % 1000;
            return new Dongle()
            {
                Id = dongleId,
                UserId = userId,
                UserIdOriginal = origUserid,
                BuildDongleType = buildDongleType,
                DongleVersion = dongleVersion,
                UserIdRaw = RawUid
            };
        }

        #endregion

        #region END

        /// <summary>
        /// Without a validator, EnumerateDongles accepts any dongle that GetNext returns.
        /// </summary>
        public static void Init(uint compiledCustomerId)
        {
            Init(compiledCustomerId, null);
        }

        /// <summary>
        /// Must run before any dongle access. It replaces both the customer id and the validator on
        /// every call.
        /// </summary>
        public static void Init(uint compiledCustomerId, Func<Dongle, bool> additionalValidator)
        {
            _compiledCustomerId = compiledCustomerId;
            _additionalDongleCheck = additionalValidator;
        }

        /// <summary>
        /// Accepts only the dongle whose Id equals serial; a serial of 0 throws ArgumentException.
        /// </summary>
        public static void Init(uint compiledCustomerId, uint serial)
        {
            if (serial == 0) throw new ArgumentException();
            Init(compiledCustomerId, (d) => d != null && serial == d.Id);
        }
        #endregion
    }
}
