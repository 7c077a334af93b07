/*
 * An editable COM collection interface. Besides enumeration, it inserts a filter by ID string at
 * an optional index and removes one by index. Its members match those FiltersClass exposes, with
 * the same DispIds.
 */
namespace WIA
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;

    [Guid("C82FFED4-0A8D-4F85-B90A-AC8E720D39C1"), TypeLibType((short) 4160), ComImport]
    internal interface IFilters : IEnumerable
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), TypeLibFunc(TypeLibFuncFlags.FRestricted), DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();
        /// <summary>
        /// Callers that omit Index send 0, and FilterID is passed as a BSTR.
        /// </summary>
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Add([In, MarshalAs(UnmanagedType.BStr)] string FilterID, [In, Optional, DefaultParameterValue(0)] int Index);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        void Remove([In] int Index);
    }
}
