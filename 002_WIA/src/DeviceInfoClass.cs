/*
 * A COM class with no C# bodies. The runtime binds the class GUID to a COM object and forwards
 * Connect to it, which returns that object's Device interface.
 */
namespace WIA
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("F09CFB7A-E561-4625-9BB5-208BCA0DE09F"), ClassInterface(ClassInterfaceType.None)]
    internal class DeviceInfoClass : IDeviceInfo, DeviceInfo
    {
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Device Connect();
    }
}
