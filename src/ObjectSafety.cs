using System;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Util
{
    /// <summary>
    /// Holds the COM IObjectSafety interface, through which script hosts ask a control whether it
    /// is safe for untrusted callers and data, and the option flags it answers with.
    /// </summary>
    public class ObjectSafety
    {
        public const int INTERFACE_SAFETY_FOR_UNTRUSTED_CALLER = 0x1;
        public const int INTERFACE_SAFETY_FOR_UNTRUSTED_DATA = 0x2;

        [ComImport]
        [Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IObjectSafety
        {
            [PreserveSig]
            int GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions);

            [PreserveSig]
            int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions);
        }
    }
}
