using System;
using System.Runtime.InteropServices; // For ClassInterface
using ElleLix.HistClient.UI; // For aaTimeRangeEnumeration
using ElleLix.HistClient.Util; // For aaCOMInterop

namespace ElleLix.HistClient.UI
{
    /// <summary>
    /// Dual, so script clients can read the range through IDispatch. Duration is not on this
    /// interface, so COM callers see only StartTime and EndTime.
    /// </summary>
    [Guid("9AD46472-4CB9-4e6b-AC3A-BD685B6515CF")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDateRangeChangedArgsInterface
    {
        DateTime StartTime { get; }
        DateTime EndTime { get; }
    }
     
    /// <summary>
    /// ClassInterfaceType.None exposes only IDateRangeChangedArgsInterface to COM. Registered
    /// clients find the class by this ProgId and GUID.
    /// </summary>
    [ProgId("ElleLix.HistClient.UI.aaDateRangeChangedArgs")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A4E3E455-8FD4-4fdc-B5EE-6782FA007C5B")]
    public class aaDateRangeChangedArgs : EventArgs, IDateRangeChangedArgsInterface
    {
        private DateTime m_startTime;
        private DateTime m_endTime;
        private aaTimeRangeEnumeration m_duration;

        /// <summary>
        /// Gets the start time of the selected date range.
        /// </summary>
        /// <value>The start time.</value>
        public DateTime StartTime
        {
            get
            {
                return this.m_startTime;
            }
        }

        /// <summary>
        /// Gets the end time of the selected date range.
        /// </summary>
        /// <value>The end time.</value>
        public DateTime EndTime
        {
            get
            {
                return this.m_endTime;
            }
        }

        /// <summary>
        /// Gets the duration of the selected date range.
        /// </summary>
        /// <value>The duration.</value>
        public aaTimeRangeEnumeration Duration
        {
            get
            {
                return this.m_duration;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="aaDateRangeChangedArgs"/> class.
        /// </summary>
        /// <param name="start">The start time.</param>
        /// <param name="end">The end time.</param>
        /// <param name="duration">The duration.</param>
        internal aaDateRangeChangedArgs(DateTime start, DateTime end, aaTimeRangeEnumeration duration)
        {
            // The constructor is internal, so only this assembly creates these args. Values are
            // stored as given, with no check that start precedes end or matches duration.
            this.m_startTime = start;
            this.m_endTime = end;
            this.m_duration = duration;
        }
        /// <summary>
        /// Registers the type for COM.
        /// </summary>
        /// <param name="t">The type.</param>
        [System.Runtime.InteropServices.ComRegisterFunction()]
        private static void ComRegister(Type t)
        {
            // Runs when the assembly is registered for COM and pairs with ComUnregister below.
            aaCOMInterop.ComRegister(t, false);
        }

        /// <summary>
        /// Unregisters the type for COM.
        /// </summary>
        /// <param name="t">The type.</param>
        [System.Runtime.InteropServices.ComUnregisterFunction()]
        private static void ComUnregister(Type t)
        {
            aaCOMInterop.ComUnregister(t);
        }
    }
}
