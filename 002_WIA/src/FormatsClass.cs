/*
 * A COM collection class whose single enumerator call is forwarded by the runtime to the COM
 * object bound to its GUID. It has no managed implementation.
 */
namespace WIA
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;

    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("6F62E261-0FE6-476B-A244-50CF7440DDEB")]
    internal class FormatsClass : IFormats, Formats
    {
        /// <summary>
        /// Enumeration yields whatever values the COM collection holds, wrapped for foreach by the
        /// custom marshaler.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(EnumeratorToEnumVariantMarshaler))]
        public virtual extern IEnumerator GetEnumerator();
    }
}
