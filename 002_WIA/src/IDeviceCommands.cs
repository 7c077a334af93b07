/*
 * A COM collection interface whose only member is the enumerator. It extends IEnumerable so
 * foreach works on it directly.
 */
namespace WIA
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;

    [Guid("C53AE9D5-6D91-4815-AF93-5F1E1B3B08BD"), TypeLibType((short) 4160), ComImport]
    internal interface IDeviceCommands : IEnumerable
    {
        /// <summary>
        /// The new modifier hides IEnumerable.GetEnumerator, so foreach on this interface binds to
        /// the DispId -4 COM call. The custom marshaler then wraps the returned enumerator.
        /// </summary>
        [TypeLibFunc(TypeLibFuncFlags.FRestricted), DispId(-4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();
    }
}
