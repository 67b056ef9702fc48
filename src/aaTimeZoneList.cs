using System;

namespace ElleLix.HistClient.Util
{
    /// <summary>
    /// The time zones known to the client controls.
    /// </summary>
    public class aaTimeZoneList
    {
        /// <summary>
        /// The zone of this machine.
        /// </summary>
        public aaTimeZone LocalTimeZone
        {
            get { return new aaTimeZone(TimeZoneInfo.Local); }
        }
    }
}
