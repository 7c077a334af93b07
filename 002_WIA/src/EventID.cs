/*
 * Holds event identifiers as brace-wrapped GUID strings in compile-time constants, for passing
 * wherever an event ID string is expected. The class is abstract and has no instance members, so
 * it is used only through its constants.
 */
namespace WIA
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Because these are const fields, each value is copied into calling code when that code is
    /// compiled. A changed value only takes effect in callers compiled after the change.
    /// </summary>
    [Guid("3A85CB32-A6CA-4F90-A428-DC49B87F6A28")]
    internal abstract class EventID
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaEventDeviceConnected = "{A28BBADE-64B6-11D2-A231-00C04FA31809}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaEventDeviceDisconnected = "{143E4E83-6497-11D2-A231-00C04FA31809}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaEventItemCreated = "{4C8F4EF5-E14F-11D2-B326-00C04F68CE61}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaEventItemDeleted = "{1D22A559-E14F-11D2-B326-00C04F68CE61}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaEventScanFaxImage = "{C00EB793-8C6E-11D2-977A-0000F87A926F}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaEventScanEmailImage = "{C686DCEE-54F2-419E-9A27-2FC7F2E98F9E}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaEventScanFilmImage = "{9B2B662C-6185-438C-B68B-E39EE25E71CB}";
        /// <summary>
        /// The numbered scan-image IDs are four distinct strings, not variants of one value. Code
        /// that picks one must use the exact constant and must not treat them as interchangeable.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaEventScanImage = "{A6C5A715-8C6E-11D2-977A-0000F87A926F}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaEventScanImage2 = "{FC4767C1-C8B3-48A2-9CFA-2E90CB3D3590}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaEventScanImage3 = "{154E27BE-B617-4653-ACC5-0FD7BD4C65CE}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaEventScanOCRImage = "{9D095B89-37D6-4877-AFED-62A297DC6DBE}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaEventScanImage4 = "{A65B704A-7F3C-4447-A75D-8A26DFCA1FDF}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaEventScanPrintImage = "{B441F425-8C6E-11D2-977A-0000F87A926F}";
    }
}
