/*
 * Reports facts about the running platform and machine: OS family, runtime, process and OS
 * bitness, desktop session, installed Linux packages, hardware vendor and Windows graphics
 * details. Mono, Android and iOS detection runs on first read and is cached in nullable fields,
 * while most other properties recompute on every read. Windows queries go through
 * ManagementObjectSearcher with dynamic results; Linux paths read environment variables, a sysfs
 * file or package lists from DebianPackageUtils. Reading LongLinuxVersionString resets and then
 * fills PackageName and PackageVersion, so read it before relying on those two.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace PtxUtils
{
	public static class Platform
	{
		/// <summary>
		/// Null means not yet detected; each is filled on first access of its property and kept for
		/// the life of the process.
		/// </summary>
		private static bool? _isMono;
		private static bool? _isAndroid;
		private static bool? _isIos;

		public static string PackageName
		{
			get;
			set;
		}

		public static string PackageVersion
		{
			get;
			set;
		}

		/// <summary>
		/// Read once when the type initializes, so later changes to the variable are not seen by
		/// IsCinnamonDesktop.
		/// </summary>
		private static readonly string _GdmSessionEnvVar = System.Environment.GetEnvironmentVariable("GDMSESSION");

		public static string BaseDirectory
		{
			get;
			set;
		} = AppDomain.CurrentDomain.BaseDirectory ?? string.Empty;

		static Platform()
		{
			// Pointer size decides process bitness: 8 bytes gives 64, any other size 32.
			ApplicationArchitecture = IntPtr.Size == 8 ? 64 : 32;
		}

		public static bool IsLinux => Environment.OSVersion.Platform == PlatformID.Unix;

		public static bool IsAndroid
		{
			get
			{
				if (!_isAndroid.HasValue)
				{
					// Any one of the three variables being set is enough to count as Android.
					_isAndroid = Environment.GetEnvironmentVariable("ANDROID_DATA") != null ||
					             Environment.GetEnvironmentVariable("ANDROID_ROOT") != null ||
					             Environment.GetEnvironmentVariable("ANDROID_PROPERTY_WORKSPACE") != null;
				}

				return _isAndroid.Value;
			}
		}

		// This is our way of checking whether we're in a Forms application
		public static bool IsIos
		{
			get
			{
				if (!_isIos.HasValue)
				{
					var asm = Assembly.GetEntryAssembly();
					// A null entry assembly makes the comparison false instead of throwing; only a
					// direct reference from the entry assembly counts.
					_isIos = asm?.GetReferencedAssemblies()?.Any(x => x.Name == "Xamarin.Forms.Platform.iOS") == true;
				}

				return _isIos.Value;
			}
		}

		/// <summary>
		/// Defined as the negation of IsLinux, so any platform ID other than Unix, MacOSX included,
		/// is treated as Windows.
		/// </summary>
		public static bool IsWindows => !IsLinux;

		public static bool IsMono
		{
			get
			{
				if (!_isMono.HasValue)
					_isMono = Type.GetType("Mono.Runtime") != null;
				return _isMono.Value;
			}
		}

		public static bool IsCinnamonDesktop => _GdmSessionEnvVar == "cinnamon";

		public enum SupportedMonoVersion
		{
			None = 0,
			v2_10_8_1,
			v3_2_8,
			v4_2_1
		};

		public static SupportedMonoVersion MonoVersion
		{
			get
			{
				// IsMono is mutually exclusive of IsDotNet, so only return the mono version if we are using mono
				if (IsDotNet)
					return SupportedMonoVersion.None;

				var type = Type.GetType("Mono.Runtime");
				if (type == null)
					return SupportedMonoVersion.None;

				// The method is private and static, so reflection needs NonPublic; if it is absent
				// the result is None.
				var displayName = type.GetMethod("GetDisplayName", BindingFlags.NonPublic | BindingFlags.Static);
				if (displayName == null)
					return SupportedMonoVersion.None;

				var monoVersion = (string) displayName.Invoke(null, null);
				if (string.IsNullOrEmpty(monoVersion))
					return SupportedMonoVersion.None;

				// Only text before the first space is compared, so "4.2.1 (extra)" becomes
				// "4.2.1"; an index of 0 leaves the string whole.
				int index = monoVersion.IndexOf(" ", StringComparison.Ordinal);
				if (index > 0)
					monoVersion = monoVersion.Substring(0, index);

				// Exact match only: a release not listed, such as 4.2.2, maps to None.
				switch (monoVersion)
				{
					case "4.2.1":
						return SupportedMonoVersion.v4_2_1;
					case "3.2.8":
						return SupportedMonoVersion.v3_2_8;
					case "2.10.8.1":
						return SupportedMonoVersion.v2_10_8_1;
					default:
						return SupportedMonoVersion.None;
				}
			}
		}

		public static bool IsDotNet => !IsMono;

		/// <summary>
		/// Empty on Windows, but just what is needed in a tool tip on Linux.
		/// </summary>
		public static string ShortLinuxVersionString => IsLinux ? "-Linux" : string.Empty;

		/// <summary>
		/// Empty on Windows.  On Linux, a complete version string.
		/// </summary>
		public static string LongLinuxVersionString
		{
			get
			{
				if (!IsLinux)
					return string.Empty;

				var versionInfo = string.Empty;
				// Cleared first so values from an earlier read do not survive when no package is
				// found.
				PackageName = string.Empty;
				PackageVersion = string.Empty;

				var validPackages = DebianPackageUtils.FindInstalledPackages("paratext-?.*").ToList();
				if (validPackages.Any())
				{
					var keyValuePair = validPackages.First();
					PackageName = keyValuePair.Key;
					PackageVersion = keyValuePair.Value;
					versionInfo = string.Format("package {0}", keyValuePair);
				}

				// With no matching package this yields "-Linux " with a trailing space; otherwise
				// the first matching package is appended.
				return string.Format("{0} {1}", ShortLinuxVersionString, versionInfo);
			}
		}

		/// <summary>
		/// Empty on Windows.  On Linux, complete version string.
		/// </summary>
		public static string FieldWorksVersionString
		{
			get
			{
				if (!IsLinux)
					return string.Empty;

				var versionInfo = string.Empty;
				// The second package name is tried only when the first finds nothing; with neither
				// installed the result is empty.
				var validPackages = DebianPackageUtils.FindInstalledPackages("fieldworks").ToList();
				if (!validPackages.Any())
					validPackages = DebianPackageUtils.FindInstalledPackages("fieldworks-applications").ToList();
				if (validPackages.Any())
					versionInfo = string.Format("package {0}", validPackages.First());
				return versionInfo;
			}
		}

		public static string ComputerName => IsWindows ? Environment.GetEnvironmentVariable("COMPUTERNAME") : Environment.MachineName;

		public static string Manufacturer
		{
			get
			{
				if (IsLinux)
				{
					var linuxManufacturer = string.Empty;
					try
					{
						// Any read failure, such as a missing file, leaves the result empty; the
						// contents are returned as read, trailing newline included.
						linuxManufacturer = File.ReadAllText("/sys/class/dmi/id/sys_vendor");
					}
					catch (Exception)
					{
					}

					return linuxManufacturer;
				}

				if (IsWindows)
				{
					// Failures in this query are not caught here and reach the caller; the first
					// row's manufacturer and model are joined with " : ".
					dynamic searcher = ManagementObjectSearcher.Create("Select * from Win32_ComputerSystem");
					dynamic managementObject = ((IEnumerable)searcher.Get()).OfType<dynamic>().FirstOrDefault();
					if (managementObject == null)
						return string.Empty;
					return managementObject["Manufacturer"] + " : " + managementObject["Model"];
				}

				return "";
			}
		}

		public static string RealVersionString
		{
			get
			{
				if (IsWindows)
				{
					try
					{
						dynamic searcher = ManagementObjectSearcher.Create("Select * from Win32_OperatingSystem");
						// First throws on an empty result, which the catch below turns into the
						// fallback string.
						dynamic info = ((IEnumerable)searcher.Get()).OfType<dynamic>().First();
						return "Microsoft Windows NT " + info["Version"];
					}
					catch (Exception)
					{
						return "Unkown Real Version For: " + Environment.OSVersion.VersionString;
					}
				}
				return Environment.OSVersion.VersionString;
			}
		}

		/// <summary>
		/// Show if our application is 32-bit or 64-bit
		/// </summary>
		public static int ApplicationArchitecture { get; private set; }

		public static string ApplicationArchitectureString => $"{ApplicationArchitecture}-bit";

		public static int OSArchitecture
		{
			get
			{
				if (IsWindows)
				{
					// A 32-bit process on 64-bit Windows sees x86 in PROCESSOR_ARCHITECTURE but
					// AMD64 in PROCESSOR_ARCHITEW6432, so the latter is checked first; only AMD64
					// counts as 64.
					if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432") == "AMD64")
						return 64;
					if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") == "AMD64")
						return 64;
					return 32;
				}
				// Off Windows the process bitness stands in for the OS, so a 32-bit process on
				// 64-bit Linux reports 32.
				return ApplicationArchitecture;
			}
		}

		public static string OSArchitectureString => $"{OSArchitecture}-bit";

		// memoized until app restart
		private static string _graphicsCard;

		public static string GetSystemGraphicsCard()
		{
			if (!IsWindows)
				return string.Empty;

			if (_graphicsCard != null)
				return _graphicsCard;

			// Set before the query so a failed query is memoized too and is not retried.
			_graphicsCard = string.Empty;

			ErrorUtils.IgnoreErrors("Graphics card information not critical", () =>
			{
				dynamic searcher = ManagementObjectSearcher.Create("SELECT * FROM Win32_DisplayConfiguration");
				dynamic displayConfig = ((IEnumerable)searcher.Get()).OfType<dynamic>().FirstOrDefault();
				if (displayConfig != null)
				{
					dynamic properties = displayConfig.Properties;
					IEnumerable<dynamic> lProperties = ((IEnumerable)properties).Cast<dynamic>();
					// If anything before this assignment fails, the field keeps the empty string
					// set above.
					_graphicsCard = lProperties.First(p => p.Name == "Description").Value.ToString();
				}
			});
			return _graphicsCard;
		}

		public static string GetSystemGraphicsDriver()
		{
			if (!IsWindows)
				return string.Empty;

			string graphicsDriver = string.Empty;
			ErrorUtils.IgnoreErrors("Graphics driver information is not critical", () =>
			{
			dynamic searcher = ManagementObjectSearcher.Create("select * from Win32_VideoController");
			IEnumerable videoControllers = searcher.Get();
			foreach (dynamic gpu in videoControllers)
			{
				// Takes the first controller whose Description equals the memoized card name; with
				// no match the driver stays empty.
				if (gpu["Description"] as string == GetSystemGraphicsCard())
				{
					graphicsDriver = gpu["DriverVersion"] as string;
					break;
				}
			}
			});
			// A non-string DriverVersion gives null from the as cast, which is turned back into an
			// empty string here.
			return graphicsDriver ?? "";
		}
	}
}
