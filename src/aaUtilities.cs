using System;
using System.Windows.Forms;

namespace ElleLix.HistClient.Util
{
    /// <summary>
    /// Helpers shared by the client controls.
    /// </summary>
    public static class aaUtilities
    {
        /// <summary>
        /// Suspends or resumes the layout, and so the redrawing, of the control behind the
        /// handle; calls must be paired.
        /// </summary>
        public static void EnableRedraw(IntPtr handle, bool enable)
        {
            Control control = Control.FromHandle(handle);
            if (control == null)
            {
                return;
            }

            if (enable)
            {
                control.ResumeLayout(true);
            }
            else
            {
                control.SuspendLayout();
            }
        }
    }
}
