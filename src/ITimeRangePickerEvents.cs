/*
 * Declares a late-bound COM event interface with one OnChange callback, and a plain interface
 * repeating the same signature.
 */
using System;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.UI
{    
    [Guid("F3759099-2252-4aee-8C89-A7DDF7A79E01")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisibleAttribute(true)]
	public interface ITimeRangePickerEvents
    {
        /// <summary>
        /// COM clients invoke OnChange by dispatch ID 1.
        /// </summary>
        [DispId(1)]
        void OnChange();
    }

	[ComVisibleAttribute(true)]
	public interface ITimeRangePickerEventsCompilerCheck
    {
        void OnChange();
    }
}
