/*
 * An editable COM-backed list. Enumeration, Add and Remove are all extern and are forwarded to the
 * COM object bound to the class GUID. Any checks on IDs or indices therefore happen on the COM
 * side, not here.
 */
namespace WIA
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;

    [ComImport, Guid("31CDD60C-C04C-424D-95FC-36A52646D71C"), ClassInterface(ClassInterfaceType.None)]
    internal class FiltersClass : IFilters, Filters
    {
        [DispId(-4), TypeLibFunc(TypeLibFuncFlags.FRestricted), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(EnumeratorToEnumVariantMarshaler))]
        public virtual extern IEnumerator GetEnumerator();
        /// <summary>
        /// Index is optional, and a caller that omits it sends 0. FilterID is passed as a BSTR
        /// string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        public virtual extern void Add([In, MarshalAs(UnmanagedType.BStr)] string FilterID, [In, Optional, DefaultParameterValue(0)] int Index);
        /// <summary>
        /// Remove takes a position, not a filter ID, so callers must find the entry's index before
        /// removing it.
        /// </summary>
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Remove([In] int Index);
    }
}
