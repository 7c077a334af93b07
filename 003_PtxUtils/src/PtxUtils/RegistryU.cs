using System;
using Microsoft.Win32;

namespace PtxUtils
{
	/// <summary>
	/// Reads the registry by hive name and key path (Mono keeps a registry of its own on Linux).
	/// </summary>
	public static class RegistryU
	{
		/// <summary>
		/// One "name=value" string for each value under keyPath of the named hive (such as
		/// "hkey_local_machine"). An absent key gives an empty list. No flags are defined: pass 0.
		/// </summary>
		public static StringList List(string hive, string keyPath, int flags)
		{
			var result = new StringList();
			var hiveName = hive.Replace("hkey_", string.Empty).Replace("_", string.Empty);
			var registryHive = (RegistryHive)Enum.Parse(typeof(RegistryHive), hiveName, true);
			using (var baseKey = RegistryKey.OpenBaseKey(registryHive, RegistryView.Default))
			using (var key = baseKey.OpenSubKey(keyPath))
			{
				if (key == null)
					return result;
				foreach (var name in key.GetValueNames())
					result.Add(name + "=" + key.GetValue(name));
			}
			return result;
		}
	}
}
