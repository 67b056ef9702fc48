using System.Runtime.InteropServices;

namespace ElleLix.HistClient.UI
{
    /// <summary>
    /// Specifies whether the time range picker shows absolute dates or offsets from a reference
    /// time.
    /// </summary>
    [ComVisible(true)]
    public enum aaDateModeEnumeration
    {
        Absolute = 0,
        Relative = 1
    }
}
