/*
 * A COM interface with two device operations, each returning an Item. One looks up an item by its
 * ID and the other executes a command by its ID; both IDs are passed as BSTR strings.
 */
namespace WIA
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("3714EAC4-F413-426B-B1E8-DEF2BE99EA55"), TypeLibType((short) 4160), ComImport]
    internal interface IDevice
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Item GetItem([In, MarshalAs(UnmanagedType.BStr)] string ItemID);
        [DispId(9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Item ExecuteCommand([In, MarshalAs(UnmanagedType.BStr)] string CommandID);
    }
}
