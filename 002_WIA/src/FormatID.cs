/*
 * Image format identifiers kept as brace-wrapped GUID strings. They suit the FormatID string
 * parameters of ShowAcquireImage and ShowTransfer in ICommonDialog.
 */
namespace WIA
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("9090D2F0-250B-45BF-AC03-5F8225AFA1F0")]
    internal abstract class FormatID
    {
        /// <summary>
        /// Being const, each value is inlined into calling code at compile time.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaFormatBMP = "{B96B3CAB-0728-11D3-9D7B-0000F81EF32E}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaFormatGIF = "{B96B3CB0-0728-11D3-9D7B-0000F81EF32E}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaFormatJPEG = "{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaFormatPNG = "{B96B3CAF-0728-11D3-9D7B-0000F81EF32E}";
        [MarshalAs(UnmanagedType.LPStr)]
        public const string wiaFormatTIFF = "{B96B3CB1-0728-11D3-9D7B-0000F81EF32E}";
    }
}
