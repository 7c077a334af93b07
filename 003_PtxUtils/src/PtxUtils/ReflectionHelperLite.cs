using System;
using System.Reflection;

namespace PtxUtils
{
	/// <summary>
	/// Creates objects of framework types that this library does not reference at compile time.
	/// </summary>
	public static class ReflectionHelperLite
	{
		/// <summary>
		/// Loads the named framework assembly and creates the named type with the given
		/// constructor arguments.
		/// </summary>
		public static object CreateObjectFromSystemLib(string assemblyName, string typeName, object[] args)
		{
			var type = Assembly.Load(assemblyName).GetType(typeName, true);
			return Activator.CreateInstance(type, args);
		}
	}
}
