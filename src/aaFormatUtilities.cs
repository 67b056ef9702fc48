using System.Globalization;

namespace ElleLix.HistClient.Util
{
    /// <summary>
    /// Date and time formats shared by the client controls.
    /// </summary>
    public static class aaFormatUtilities
    {
        /// <summary>
        /// The current culture's short date and long time patterns joined by a space.
        /// </summary>
        public static string NominalDateTimeFormat
        {
            get
            {
                DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
                return format.ShortDatePattern + " " + format.LongTimePattern;
            }
        }
    }
}
