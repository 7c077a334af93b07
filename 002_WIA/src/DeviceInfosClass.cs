/*
 * A COM collection class with no managed implementation. The interop layer creates the object
 * named by the class GUID and forwards each extern call to it.
 */
namespace WIA
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;

    [Guid("2DFEE16B-E4AC-4A19-B660-AE71A745D34F"), ComImport, ClassInterface(ClassInterfaceType.None)]
    internal class DeviceInfosClass : IDeviceInfos, DeviceInfos
    {
        /// <summary>
        /// DispId -4 is the standard enumerator slot. The custom marshaler wraps the COM enumerator
        /// as an IEnumerator, so foreach can walk the entries.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(EnumeratorToEnumVariantMarshaler))]
        public virtual extern IEnumerator GetEnumerator();
    }
}
