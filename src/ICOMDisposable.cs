using System;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Util
{
    /// <summary>
    /// Lets a COM host release a control's resources explicitly, since COM reference counting
    /// does not call IDisposable.
    /// </summary>
    [ComVisible(true)]
    public interface ICOMDisposable
    {
        void COMDispose();
    }
}
