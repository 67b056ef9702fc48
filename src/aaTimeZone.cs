using System;

namespace ElleLix.HistClient.Util
{
    /// <summary>
    /// A time zone in which the client controls show their times.
    /// </summary>
    public class aaTimeZone
    {
        private readonly TimeZoneInfo m_timeZoneInfo;

        public aaTimeZone(TimeZoneInfo timeZoneInfo)
        {
            m_timeZoneInfo = timeZoneInfo;
        }

        /// <summary>
        /// Converts a time of this zone to UTC.
        /// </summary>
        public DateTime ToUtc(DateTime time)
        {
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), m_timeZoneInfo);
        }

        /// <summary>
        /// Converts a UTC time to this zone.
        /// </summary>
        public DateTime FromUtc(DateTime timeUtc)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(timeUtc, DateTimeKind.Utc), m_timeZoneInfo);
        }

        public bool IsLocalTimeZone
        {
            get { return m_timeZoneInfo.Id == TimeZoneInfo.Local.Id; }
        }

        public string DisplayName
        {
            get { return m_timeZoneInfo.DisplayName; }
        }
    }
}
