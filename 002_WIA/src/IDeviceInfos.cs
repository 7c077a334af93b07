/*
 * A COM collection interface whose only operation is enumeration. The IEnumerable base lets it be
 * used in foreach.
 */
namespace WIA
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;

    [ComImport, Guid("FE076B64-8406-4E92-9CAC-9093F378E05F"), TypeLibType((short) 4160)]
    internal interface IDeviceInfos : IEnumerable
    {
        /// <summary>
        /// Hiding the inherited method routes foreach through the COM enumerator at DispId -4. The
        /// custom marshaler converts that enumerator to an IEnumerator.
        /// </summary>
        [TypeLibFunc(TypeLibFuncFlags.FRestricted), DispId(-4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();
    }
}
