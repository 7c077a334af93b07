/*
 * A COM collection interface exposing only an enumerator. Inheriting IEnumerable lets foreach walk
 * its entries.
 */
namespace WIA
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;

    [ComImport, Guid("882A274F-DF2F-4F6D-9F5A-AF4FD484530D"), TypeLibType((short) 4160)]
    internal interface IFormats : IEnumerable
    {
        /// <summary>
        /// Redeclared with new so iteration goes through the COM enumerator at DispId -4. The
        /// custom marshaler wraps that enumerator for .NET.
        /// </summary>
        [TypeLibFunc(TypeLibFuncFlags.FRestricted), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();
    }
}
