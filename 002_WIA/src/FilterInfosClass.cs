/*
 * A COM-backed collection class. The runtime binds the class GUID to a COM object and routes the
 * extern enumerator call to it, so no C# body exists.
 */
namespace WIA
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;

    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("56FA88D3-F3DA-4DE3-94E8-811040C3CCD4")]
    internal class FilterInfosClass : IFilterInfos, FilterInfos
    {
        /// <summary>
        /// Restricted from scripting clients, but .NET callers still reach it. The marshaler turns
        /// the COM enumerator into an IEnumerator.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(EnumeratorToEnumVariantMarshaler))]
        public virtual extern IEnumerator GetEnumerator();
    }
}
