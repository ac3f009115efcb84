/*
 * Finds and validates a hardware license dongle through a native DLL and caches the first
 * acceptable one for the rest of the process. Init stores the compiled customer id and an optional
 * validator, and it has to run before any lookup. IDCheck or GetDongle then enumerate dongles per
 * parameter set in PP, filter them by customer id and validator, and read the licensed modules.
 * Later calls only re-walk the dongles of the cached type to confirm the same device is still
 * present. Every native call goes through Evaluate, which checks the DLL's size and SHA-256 once
 * for each newly cached dongle.
 */
#pragma warning disable CA1416

using DentalConfig;
using DentalConfig.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;

namespace WPFToothSelectionControlv2
{
	public class DentalLCTSC
	{
		/// <summary>
		/// Both imports bind ordinal 1 of the same DLL; Evaluate picks one according to
		/// ConfigBase.Is64Bit.
		/// </summary>
		[DllImport("WPFToothSelectionControlv2Base.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true, EntryPoint = "#1")]
		private static extern ushort
		Evaluate64(ushort a, ref ushort b, ref uint c, ref uint d, ref ushort e, ref ushort f, ref ushort g, ref ushort h, byte[] i);
		
		[DllImport("WPFToothSelectionControlv2Base.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true, EntryPoint = "#1")]
		private static extern ushort
		Evaluate32(ushort a, ref ushort b, ref uint c, ref uint d, ref ushort e, ref ushort f, ref ushort g, ref ushort h, byte[] i);

		[DllImport("kernel32.dll")]
		private static extern bool IsDebuggerPresent();

		/// <summary>
		/// Sets the variable through kernel32 directly, in addition to the managed Environment call
		/// used in EnumerateDonglesCore.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetEnvironmentVariable")]
		static extern bool SetEnvironmentVariableForNativeCode(string lpName, string lpValue);

		/// <summary>
		/// Each entry pairs two values passed to the native calls as p1/p2 with a type number T
		/// that becomes Dongle.BuildDongleType. The property builds a new list on every access, and
		/// enumeration tries the entries in order T = 2, 3, 4, 5, 8, 18.
		/// </summary>
		private class PP
		{
			public ushort pp1 { get; set; }
			public ushort pp2 { get; set; }
			public int T { get; set; }
			public static List<PP> availPPs
			{
				get
				{
					var a = new List<PP>();
					a.Add(new PP { pp1 = 5397, pp2 = 6629, T = 2 });
					a.Add(new PP { pp1 = 5653, pp2 = 6442, T = 3 });
					a.Add(new PP { pp1 = 59669, pp2 = 59866, T = 4 });
					a.Add(new PP { pp1 = 58645, pp2 = 5846, T = 5 });
					a.Add(new PP { pp1 = 10773, pp2 = 58837, T = 8 });
					a.Add(new PP { pp1 = 54549, pp2 = 10970, T = 18 });
					return a;
				}
			}
		}

		private static void CheckIt()
		{
		}
		
		/// <summary>
		/// Holds the dongle for which Setup last verified the DLL, so the file is hashed again only
		/// when the cached dongle changes.
		/// </summary>
		private static Dongle SetupDone = null;
		private static Dongle _FirstValidD = null;

		private static readonly int _cid = 0;

		/// <summary>
		/// Union of 6, 12, 18, 21, 3, 53 with 25..49 (Range(25, 25)): customer ids that may stand
		/// in for one another in IsDongleCustomerMatchesCompiledOne.
		/// </summary>
		private static readonly List<uint> _substitutes = new List<uint> { 6, 12, 18, 21, 3, 53 }.
			Union(Enumerable.Range(25, 25).Select(i => (uint)i)).
			ToList();
		/// <summary>
		/// Ids 1..23 and 30..86 (Range(30, 57)), the candidates CheckModulesCore narrows to the
		/// modules the dongle grants.
		/// </summary>
		private static List<int> _modulesPossible = new(Enumerable.Range(1, 23).Union(Enumerable.Range(30, 30 + 27)));

		private const string LastDongleSerialKey = "LastDongleSerial";
		private const string PreferDongleSerialKey = "PreferDongleSerial";

		private static uint? _compiledCustomerId = null;
		private static Func<Dongle, bool> _additionalDongleCheck;
		private static bool _ignorePreferredOrLastSeriealBecauseAPIRequestedSpecialSerial = false;

		/// <summary>
		/// Does nothing until a dongle is cached. After that, any size mismatch, hash mismatch or
		/// I/O exception kills the process, with Environment.Exit(-1980) as the fallback.
		/// </summary>
		private static void Setup()
		{
			try
			{
				if (_FirstValidD != null)		// possible areas: distributed file, memory
				{
					if (!_FirstValidD.IsSame(SetupDone))
					{
						SetupDone = _FirstValidD;

						var fileName = System.Windows.Forms.Application.StartupPath + "\\" + "WPFToothSelectionControlv2Base.dll";
						var expectedSize = ConfigBase.Is64Bit ? 164592 : 123632;
						var fileInfo = new FileInfo(fileName);
						if (fileInfo.Length != expectedSize) 
							throw new Exception();

						using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
							if (BitConverter
								.ToString(SHA256.Create().ComputeHash(stream))
								.Replace("-", string.Empty) != (ConfigBase.Is64Bit ? "BFCA4D40B994DFB5186F1A81369389665DD812F835F4F52BEC111BBC3B7882F5" : "81ACF030F5F68F6371B8493E67446D7D0181BF464B0F4AB741676B92BD219EBB"))
								throw new Exception();
					}
				}
				
			}
			catch
			{
				try { Process.GetCurrentProcess().Kill(); }
				finally { Environment.Exit(-1980); }
			}
		}

		/// <summary>
		/// Copies at most 1024 bytes of buffer into a scratch array, calls the native function,
		/// then copies the same count back. For example, a 1000-byte buffer round-trips all 1000
		/// bytes, while a 2000-byte buffer round-trips only its first 1024. The ref values are
		/// written back only after the call returns.
		/// </summary>
		private static ushort Evaluate(ushort function, ref ushort handle, ref uint lp1, ref uint lp2, ref ushort p1, ref ushort p2, ref ushort p3, ref ushort p4, byte[] buffer)
		{
			CheckIt();
			const ushort DONGLE_MAX_COUNT = 1024;
			ushort bufferSize = DONGLE_MAX_COUNT;
			ushort numRef = handle;
			uint numRef2 = lp1;
			uint numRef3 = lp2;
			ushort numRef4 = p1;
			ushort numRef5 = p2;
			ushort numRef6 = p3;
			ushort numRef7 = p4;
			int h = buffer.Length;
			if (DONGLE_MAX_COUNT > h)		// DONGLE_MAX_COUNT = 1024
				bufferSize = (ushort)h;
			byte[] array = new byte[bufferSize];
			int i = 0; int j = bufferSize;
			if (0 < j)
				do array[i] = buffer[i]; while (++i < j);

			ushort result = 0x0000;
			if (ConfigBase.Is64Bit)
			{
				Setup();
				result = Evaluate64(function, ref numRef, ref numRef2, ref numRef3, ref numRef4, ref numRef5, ref numRef6, ref numRef7, array);
			}
			else
			{
				Setup();
				result = Evaluate32(function, ref numRef, ref numRef2, ref numRef3, ref numRef4, ref numRef5, ref numRef6, ref numRef7, array);
			}
			int k = 0; int l = bufferSize;
			if (0 < l)
				do buffer[k] = array[k]; while (++k < l);
			
			handle = numRef;
			lp1 = numRef2;
			lp2 = numRef3;
			p1 = numRef4;
			p2 = numRef5;
			p3 = numRef6;
			p4 = numRef7;
			return result;
		}

		/// <summary>
		/// In the WPF designer it returns true without touching hardware. The first call
		/// enumerates, and a failure there shows a message and exits with code 0. Later calls only
		/// re-check presence and return false, after a message, if the cached dongle is gone.
		/// </summary>
		public static bool IDCheck()
		{
			if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
				return true;
			if (_FirstValidD == null)
			{
				EnumerateDongles();

				if (_FirstValidD == null || !FindDongle()) // if no dongle then exit
				{
					System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(GetMessage.QueryDongle(262, 276), GetMessage.QueryDongle(38, 480));
					Environment.Exit(0);
					return false;
				}
			}
			else if (!FindDongle()) // if first dongle then try again (find)
			{
				System.Windows.Forms.MessageBox.Show(GetMessage.QueryDongle(297, 276), GetMessage.QueryDongle(38, 480));
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// The native call with function 3 must succeed before modules are checked; otherwise the
		/// process exits with -14. The module list is copied so that _modulesPossible itself is
		/// never shortened. Function 4 is issued in finally once function 3 has succeeded.
		/// </summary>
		private static List<int> ReadModulesFromDongle(PP pp, uint serial, List<int> possibleModules)
		{
			const int bufferSize = 1000;
			byte[] array = new byte[bufferSize];
			ushort handle = 0x0000;
			ushort p1 = pp.pp1, p2 = pp.pp2, p3 = 0x0000, p4 = 0x0000;
			int t = pp.T;
			uint lpserial = serial, lp2 = 0x00000000;
			if (Evaluate(3, ref handle, ref lpserial, ref lp2, ref p1, ref p2, ref p3, ref p4, array) != 0)
			{
				var r = DentalConfig.ExoMessageBox.Show(GetMessage.QueryDongle(262, 276), GetMessage.QueryDongle(38, 480));
				DentalConfig.DAccessSynchronizer.ApplicationShutdownInfo();
				Environment.Exit(-14);
				throw new System.ComponentModel.LicenseException(typeof(ToothSelectionControl));
			}

			try
			{
				var result = new List<int>(possibleModules);
				CheckModulesCore(result, pp);
				return result;
			}
			finally { Evaluate(4, ref handle, ref lpserial, ref lp2, ref p1, ref p2, ref p3, ref p4, array); }
		}

		/// <summary>
		/// Of the listed PP types, only T = 5 reaches this branch, so its dongles are treated as
		/// customer 0.
		/// </summary>
		private static uint MapDemoDongleCustomer(int ppt, uint customer)
		{
			if (ppt == 5 || ppt == 6)
			{
				return 0;   // demo dongle
			}
			else return customer;
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so a differing id fails unless both sides are
		/// substitutes (or the compiled id is 0 and the dongle id is a substitute), or unless it is
		/// one of the listed pairs. For example, compiled 6 with dongle 1012 gives 12; both are
		/// substitutes, so it is valid. Compiled 8 with dongle 1058 gives 58 via the pair rule.
		/// Compiled 0 with dongle 100 is invalid.
		/// </summary>
		private static bool IsDongleCustomerMatchesCompiledOne(uint customerFromDongleRaw)
		{
			// Throws InvalidOperationException if Init has not run.
			uint raw = _compiledCustomerId.Value;
			uint customerFromDongle = customerFromDongleRaw % 1000;
			var isValid = true;
			if (customerFromDongleRaw == 0)
			{
				;   // demo dongle always valid
			}
			else if (customerFromDongle != raw
				&& (raw != 0
					&& !_substitutes.Contains(raw) || !_substitutes.Contains(customerFromDongle))
				&& !(raw == 51 && customerFromDongle == 151)
				&& !(raw == 8 && customerFromDongle == 58)
				&& !(raw == 3 && customerFromDongle == 53)
				&& !(raw == 7 && customerFromDongle == 57)
				&& !(raw == 15 && customerFromDongle == 6)
					)
			{
				isValid = false;
			}
			return isValid;
		}

		private static uint ParseHexSerialShort(string hexString)
		{
			if (string.IsNullOrWhiteSpace(hexString))
				return 0;
			// Only the first eight characters are parsed as hex, e.g. "00A1B2C3FF" gives 0xA1B2C3.
			// Empty or unparsable input gives 0, which callers treat as no serial.
			return uint.TryParse(hexString.Length >= 8 ? hexString.Substring(0, 8) : hexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var serialValue) ? serialValue : 0;
		}

		private static void EnumerateDongles()
		{
			// Pass 0 considers the preferred and last serials and pass 1 ignores them. An Init
			// overload with a validator or serial starts at pass 1.
			for (int i = _ignorePreferredOrLastSeriealBecauseAPIRequestedSpecialSerial ? 1 : 0; i < 2; i++)
			{
				EnumerateDonglesCore(i != 0);
				if (_FirstValidD != null) 
					break;
				continue;
			}
		}
		
		/// <summary>
		/// Runs only while nothing is cached. If no dongle is accepted, it shows a message and
		/// exits with -12.
		/// </summary>
		private static void EnumerateDonglesCore(bool ignorePreferredOrLastDongle)
		{
			if (_FirstValidD == null)
			{
				var serialCandidates = new List<uint>();
				if(!ignorePreferredOrLastDongle)
				{
					// Candidate serials come, in this order, from the command line, the
					// PreferDongleSerial variable and the LastDongleSerial variable.
					serialCandidates.Add(ParseHexSerialShort(CommandLineUtils.ParseValueFromCommandLine(Environment.CommandLine, PreferDongleSerialKey)));
					serialCandidates.Add(ParseHexSerialShort(Environment.GetEnvironmentVariable(PreferDongleSerialKey)));
					serialCandidates.Add(ParseHexSerialShort(Environment.GetEnvironmentVariable(LastDongleSerialKey)));
				}
				
				serialCandidates = serialCandidates.Where(c => c != 0).ToList(); // remove any empty 
				var haveSerialCandidates = !ignorePreferredOrLastDongle && serialCandidates.Count > 0;
				Func<uint, bool> specialFilter = ! ignorePreferredOrLastDongle ?
					serial => true :
					serial => serialCandidates.Any(c => c != 0 && c == serial);
				using (new DAccessSynchronizer())
				{
					var hasDongle = false;
					foreach (var availPP in PP.availPPs)
					{
						if (hasDongle)
							break;
						uint serial = 0x000000000, customer = 0x00000000;
						int dongleVersion = 0;
						var first = true;
						// GetNext updates serial on success, so passing it back with first ==
						// false continues the walk from the previous dongle.
						while (GetNext(!first, availPP, ref serial, out customer, out dongleVersion))
						{
							first = false;
							var t = availPP.T;
							customer = MapDemoDongleCustomer(t, customer);

							if (IsDongleCustomerMatchesCompiledOne(customer))
							{
								Dongle d = CreateDongle(serial, customer, t, dongleVersion);
								if (d != null)
								{
									if (!(haveSerialCandidates && !specialFilter(serial)))
									{
										if (_additionalDongleCheck == null || _additionalDongleCheck(d))
										{
											_FirstValidD = d;
											hasDongle = true;
											// Modules are read with the same PP entry that found
											// the dongle.
											_FirstValidD.ActivatedModules = ReadModulesFromDongle(availPP, serial, _modulesPossible /* only for basic object */);

											try
											{
												ErrorReporting.AddMetaData("ClientHashIdentifyer", DongleUtils.CalculateCD(serial));
											}
											catch (Exception)
											{
											}

											var serialHex = _FirstValidD.SerialHex;
											// Recording the serial lets the next enumeration in
											// this process pick it up as a LastDongleSerial
											// candidate. Failures are reported but do not stop
											// acceptance.
											try { System.Environment.SetEnvironmentVariable(LastDongleSerialKey, serialHex); }
											catch (Exception exx) { ErrorReporting.HandleException(exx, true, "Can't set environment variable. Continuing anyways"); }
											try
											{
												var ok = SetEnvironmentVariableForNativeCode(LastDongleSerialKey, serialHex);
											}
											catch (Exception exx) { ErrorReporting.HandleException(exx, true, "Can't set environment variable (native calling). Continuing anyways"); break; }
											// Leaves the while loop; hasDongle then stops the
											// foreach.
											break;
										}
									}
									
								}
							}
						}
					}
				}
				if (_FirstValidD == null)
				{
					_ = System.Windows.Forms.MessageBox.Show(GetMessage.QueryDongle(262, 276), GetMessage.QueryDongle(519, 504));
					DentalConfig.DAccessSynchronizer.ApplicationShutdownInfo();
					Environment.Exit(-12);
					throw new System.ComponentModel.LicenseException(typeof(ToothSelectionControl));
				}
			}
		}
		
		private static bool FindDongle()
		{
			if (_FirstValidD == null)
				return false;   // not initialized

			// Only the PP entry whose T matches the cached dongle's type is searched.
			var availPP = PP.availPPs.FirstOrDefault(a => a.T == _FirstValidD.BuildDongleType);

			if (availPP == null)
				return false; // no dongle found due to type mismatch

			var serial = 0x000000000U;
			var customer = 0x00000000U; int dongleVersion = 0;
			var first = true;

			using (new DAccessSynchronizer())
			{
				while (GetNext(!first, availPP, ref serial, out customer, out dongleVersion))
				{
					first = false;
					var d = CreateDongle(serial, customer, availPP.T, dongleVersion);
					if (_FirstValidD.IsSame(d))
						return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Sequence: function 1 (first) or 2 (next) with the previous serial, then 3, 10 and 100;
		/// function 42 is added for versions of 768 or more. Function 4 follows in finally once 3
		/// has succeeded. The customer is whatever lpserial holds after these calls. If 100 fails,
		/// the dongle is still returned, with version 0.
		/// </summary>
		private static bool GetNext(bool nextInsteadOfFirst, PP pp, ref uint serial, out uint customer, out int dongleVersion)
		{
			// Without Init the process exits with -19 before any native call.
			if (!_compiledCustomerId.HasValue)
			{
				System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(GetMessage.QueryDongle(1368, 1789), GetMessage.QueryDongle(519, 504));
				DAccessSynchronizer.ApplicationShutdownInfo();
				Environment.Exit(-19);
			}

			customer = 0;
			dongleVersion = 0;

			const int bufferSize = 1000;
			byte[] array = new byte[bufferSize];
			ushort handle = 0x0000;
			ushort p1 = pp.pp1, p2 = pp.pp2, p3 = 0x0000, p4 = 0x0000;
			int t = pp.T;

			uint lpserial, y = 0x00000000, resultSerial = 0x00000000;
			lpserial = serial;
			if (Evaluate((ushort)(nextInsteadOfFirst ? 2 : 1), ref handle, ref lpserial, ref y, ref p1, ref p2, ref p3, ref p4, array) != 0)
				return false;
			resultSerial = lpserial;
			if (Evaluate(3, ref handle, ref lpserial, ref y, ref p1, ref p2, ref p3, ref p4, array) != 0)
				return false;

			try
			{
				if (Evaluate(10, ref handle, ref lpserial, ref y, ref p1, ref p2, ref p3, ref p4, array) != 0 || lpserial < 0) 
					return false;
				if (Evaluate(100, ref handle, ref lpserial, ref y, ref p1, ref p2, ref p3, ref p4, array) == 0)
				{
					dongleVersion = (int)y;

					var bSecondDevice = false;
					// For example, y = 768 (0x300) with a successful call 42 gives dongleVersion
					// 0x10300 = 66304; y = 512 keeps 512 with bit 0x10000 cleared.
					if (y >= 768 /* build 3 */)
					{
						var buffer = new char[16];
						p1 = 0x0; p2 = 0x8;
						if (Evaluate(42, ref handle, ref lpserial, ref y, ref p1, ref p2, ref p3, ref p4, array) == 0)
						{
							bSecondDevice = true;
						}
					}
					if (bSecondDevice)
					{
						dongleVersion = dongleVersion | 0x00010000;
					}
					else
					{
						dongleVersion =
							dongleVersion & ~0x00010000;
					}
				}
				// The serial from the first call is returned, because the later calls overwrite
				// lpserial.
				serial = resultSerial;
				customer = lpserial;
				return true;
			}
			finally { Evaluate(4, ref handle, ref lpserial, ref y, ref p1, ref p2, ref p3, ref p4, array); }
		}

		/// <summary>
		/// Mutates procList in place. An id of zero or less is skipped and kept. An id is removed
		/// when function 12 fails, yields lpmodid 0 or a nonzero p5, or throws.
		/// </summary>
		private static void CheckModulesCore(List<int> procList, PP pp)
		{
			if (procList == null || procList.Count == 0)
				return;
			const int bufferSize = 1000;
			byte[] array = new byte[bufferSize];
			ushort handle = 0x0000;
			ushort p1 = pp.pp1, p2 = pp.pp2;
			ushort p3 = 0x0000;
			uint serial = 0x00000000;
			uint lp2 = 0x00000008;

			int i = 0;
			while (i < procList.Count)
			{
				try
				{
					var currentModule = procList[i];
					if (currentModule <= 0)
					{
						++i;
						continue;
					}

					ushort dongleLicModule = (ushort)currentModule;
					ushort lpmodid = 0;
					ushort p5 = 0x0000;
					if (Evaluate(12, ref handle, ref serial, ref lp2, ref dongleLicModule, ref lpmodid, ref p5, ref p3, array) != 0 ||
						lpmodid == 0 || p5 != 0)
					{
						procList.RemoveAt(i);
						// The decrement cancels the ++i below, so the element that shifted into
						// index i is examined next.
						--i;
					}
				}
				catch
				{
					procList.RemoveAt(i);
					--i;
				}
				++i;
			}
		}

		/// <summary>
		/// EnumerateDongles does nothing once a dongle is cached, so repeat calls only re-check
		/// presence and return Dongle.NoDongle if the device is missing.
		/// </summary>
		internal static Dongle GetDongle()
		{
			if (!_compiledCustomerId.HasValue)
			{
				System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(GetMessage.QueryDongle(1368, 1789), GetMessage.QueryDongle(519, 504));
				DAccessSynchronizer.ApplicationShutdownInfo();
				Environment.Exit(-19);
			}
			EnumerateDongles();
			return (!FindDongle()) ? Dongle.NoDongle : _FirstValidD;
		}
		
		/// <summary>
		/// Worked examples: compiled 8 with raw 1058 and type 2 gives UserId 58, with
		/// UserIdOriginal and UserIdRaw 1058. Compiled 0 with type 5 (customer mapped to 0) is demo
		/// and gets userId 6. Compiled 0 with type 1 or 6 is forced to 2. Compiled 2 with any
		/// nonzero customer also becomes 2.
		/// </summary>
		private static Dongle CreateDongle(uint dongleId, uint userId, int buildDongleType, int dongleVersion)
		{
			var originaluserId = userId;
			var compileUserId = _compiledCustomerId.Value;
			if (dongleId == 0)
			{
				return Dongle.NoDongle;
			}

			if (compileUserId == 0)
			{
				// compiled without customer
				if (buildDongleType == 1 || buildDongleType == 6) // basic
				{
					userId = 2;
				}
			}

			if (userId == 0 && dongleId != 0)
			{
				// demo
				userId = compileUserId;
				if (userId == 0)
					userId = (uint)6;
			}
			else
			{
				// real mapping
				if (compileUserId == 2)
				{
					// compiled from within the demo, accept anything up to version 2
					userId = 2;
				}
			}

			var adjustedUserId = userId % 1000;

			var dongle = new Dongle
			{
				Id = dongleId,
				UserId = adjustedUserId,
				UserIdOriginal = userId,
				BuildDongleType = buildDongleType,
				DongleVersion = dongleVersion,
				UserIdRaw = originaluserId,
			};
			return dongle;
		}

		/// <summary>
		/// Uses the preferred and last serials and applies no extra validator.
		/// </summary>
		public static void Init(uint compiledCustomerId)
		{
			InitCore(compiledCustomerId, null, false);
		}

		public static void Init(uint compiledCustomerId, Func<Dongle, bool> additionalValidator)
		{
			InitCore(compiledCustomerId, additionalValidator, true);
		}

		/// <summary>
		/// Only stores settings; nothing is enumerated until IDCheck or GetDongle runs.
		/// </summary>
		private static void InitCore(uint compiledCustomerId, Func<Dongle, bool> additionalValidator, bool ignoreOtherDonglesBecauseAPIRequestedSpecialDongle)
		{
			_compiledCustomerId = compiledCustomerId;
			_additionalDongleCheck = additionalValidator;
			_ignorePreferredOrLastSeriealBecauseAPIRequestedSpecialSerial = ignoreOtherDonglesBecauseAPIRequestedSpecialDongle;
		}

		/// <summary>
		/// Accepts only the dongle whose Id equals serial; a zero serial throws ArgumentException.
		/// </summary>
		public static void Init(uint compiledCustomerId, uint serial)
		{
			if (serial == 0)
				throw new ArgumentException();
			InitCore(compiledCustomerId, d => serial == d?.Id, true);
		}
	}
}
#pragma warning restore CA1416
