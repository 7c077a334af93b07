/*
 * A COM interface with a single call, Connect, dispatched by DispId 4. It returns the Device
 * interface marshalled from the COM object.
 */
namespace WIA
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("2A99020A-E325-4454-95E0-136726ED4818"), TypeLibType((short) 4160)]
    internal interface IDeviceInfo
    {
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Device Connect();
    }
}
