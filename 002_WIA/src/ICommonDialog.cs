/*
 * Declares dialog-based operations on a COM interface: choosing a device or items, acquiring an
 * image, transferring an item, showing property pages and a printing wizard. Each member is extern
 * and dispatched by DispId, so the COM object supplies every behaviour. The C# side only fixes how
 * arguments and results are marshalled. Device and Item values returned by calls such as
 * ShowSelectDevice and ShowSelectItems are the inputs other members take.
 */
namespace WIA
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeLibType((short) 4160), Guid("B4760F13-D9F3-4DF8-94B5-D225F86EE9A1")]
    [ComImport]
    internal interface ICommonDialog
    {
        /// <summary>
        /// The result comes back as a VARIANT mapped to object, so callers must check its runtime
        /// type before using it.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object ShowAcquisitionWizard([In, MarshalAs(UnmanagedType.Interface)] Device Device);
        /// <summary>
        /// Omitted arguments take these defaults. FormatID defaults to the given string, and
        /// AlwaysSelectDevice, UseCommonUI and CancelError default to false.
        /// </summary>
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ImageFile ShowAcquireImage([In] WiaDeviceType DeviceType = WiaDeviceType.UnspecifiedDeviceType, [In] WiaImageIntent Intent = WiaImageIntent.UnspecifiedIntent, [In] WiaImageBias Bias = WiaImageBias.MaximizeQuality, [In, Optional, DefaultParameterValue("{00000000-0000-0000-0000-000000000000}"), MarshalAs(UnmanagedType.BStr)] string FormatID, [In, Optional, DefaultParameterValue(false)] bool AlwaysSelectDevice, [In, Optional, DefaultParameterValue(false)] bool UseCommonUI, [Optional, DefaultParameterValue(false), In] bool CancelError);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Device ShowSelectDevice([In] WiaDeviceType DeviceType = WiaDeviceType.UnspecifiedDeviceType, [In, DefaultParameterValue(false), Optional] bool AlwaysSelectDevice, [In, DefaultParameterValue(false), Optional] bool CancelError);
        /// <summary>
        /// Intent and Bias default as in ShowAcquireImage, and every flag defaults to false when
        /// omitted.
        /// </summary>
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Items ShowSelectItems([In, MarshalAs(UnmanagedType.Interface)] Device Device, [In] WiaImageIntent Intent = WiaImageIntent.UnspecifiedIntent, [In] WiaImageBias Bias = WiaImageBias.MaximizeQuality, [In, DefaultParameterValue(false), Optional] bool SingleSelect, [Optional, DefaultParameterValue(false), In] bool UseCommonUI, [In, Optional, DefaultParameterValue(false)] bool CancelError);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5)]
        void ShowDeviceProperties([In, MarshalAs(UnmanagedType.Interface)] Device Device, [In, DefaultParameterValue(false), Optional] bool CancelError);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)]
        void ShowItemProperties([In, MarshalAs(UnmanagedType.Interface)] Item Item, [In, Optional, DefaultParameterValue(false)] bool CancelError);
        /// <summary>
        /// Like ShowAcquisitionWizard, the transfer result is a VARIANT returned as object.
        /// FormatID and CancelError are optional with the same defaults as in ShowAcquireImage.
        /// </summary>
        [DispId(7), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object ShowTransfer([In, MarshalAs(UnmanagedType.Interface)] Item Item, [In, Optional, DefaultParameterValue("{00000000-0000-0000-0000-000000000000}"), MarshalAs(UnmanagedType.BStr)] string FormatID, [In, Optional, DefaultParameterValue(false)] bool CancelError);
        /// <summary>
        /// Files is a VARIANT passed by reference. The caller must supply an assignable variable
        /// and may find it replaced after the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8)]
        void ShowPhotoPrintingWizard([In, MarshalAs(UnmanagedType.Struct)] ref object Files);
    }
}
