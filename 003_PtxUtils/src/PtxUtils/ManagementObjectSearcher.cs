/*
 * Creates a System.Management ManagementObjectSearcher for the given query by loading that library
 * through reflection, and returns it typed as object.
 */
using System;

namespace PtxUtils
{
    public static class ManagementObjectSearcher
    {
        public static object Create(string searchQuery)
        {
            return ReflectionHelperLite.CreateObjectFromSystemLib("System.Management, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", "System.Management.ManagementObjectSearcher", new object[] { searchQuery });
        }
    }
}
