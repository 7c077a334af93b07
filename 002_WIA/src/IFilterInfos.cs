/*
 * A read-only COM collection interface: it declares no Add or Remove, only an enumerator, so its
 * entries can be read but not edited here.
 */
namespace WIA
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.CustomMarshalers;

    [TypeLibType((short) 4160), Guid("AF49723A-499C-411C-B19A-1B8244D67E44"), ComImport]
    internal interface IFilterInfos : IEnumerable
    {
        /// <summary>
        /// The new modifier makes this COM-backed GetEnumerator the one foreach uses. Its COM
        /// enumerator is marshalled into an IEnumerator.
        /// </summary>
        [TypeLibFunc(TypeLibFuncFlags.FRestricted), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();
    }
}
