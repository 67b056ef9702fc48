using System;
using System.Globalization;

namespace ElleLix.HistClient.Util
{
    /// <summary>
    /// Writes and reads the offsets from a reference time that the time range picker shows in
    /// relative date mode, as [-][d.]hh:mm:ss[.fffffff].
    /// </summary>
    public static class aaTimeOffsetFormat
    {
        /// <summary>
        /// The offset as text; an offset before the reference time keeps its minus sign.
        /// </summary>
        public static string ToCanonicalForm(System.TimeSpan offset)
        {
            return offset.ToString("c", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a start and an end offset. True when both read and the start is not after the
        /// end; when both read but are in the wrong order, false with reversed set.
        /// </summary>
        public static bool ParseTimeOffsets(string startText, string endText, out System.TimeSpan startOffset, out System.TimeSpan endOffset, out bool reversed)
        {
            reversed = false;
            endOffset = System.TimeSpan.Zero;
            if (!System.TimeSpan.TryParse(startText, CultureInfo.InvariantCulture, out startOffset) ||
                !System.TimeSpan.TryParse(endText, CultureInfo.InvariantCulture, out endOffset))
            {
                return false;
            }

            reversed = startOffset > endOffset;
            return !reversed;
        }
    }
}
