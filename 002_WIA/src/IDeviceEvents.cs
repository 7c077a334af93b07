/*
 * A COM collection interface exposing nothing but enumeration. Inheriting IEnumerable lets callers
 * iterate it with foreach.
 */
namespace WIA
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;

    [TypeLibType((short) 4160), Guid("03985C95-581B-44D1-9403-8488B347538B"), ComImport]
    internal interface IDeviceEvents : IEnumerable
    {
        /// <summary>
        /// The new modifier redeclares GetEnumerator so the COM enumerator at DispId -4 is the one
        /// called. The custom marshaler converts its result to an IEnumerator.
        /// </summary>
        [DispId(-4), TypeLibFunc(TypeLibFuncFlags.FRestricted), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();
    }
}
