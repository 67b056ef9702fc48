using System;
using System.Diagnostics;
using System.Globalization;

namespace ElleLix.HistClient.UI.Simulation
{
    /// <summary>
    /// The simulation clock: the simulated start time named by aaSimulationAccess' setting plus
    /// the real time elapsed since the clock was first read.
    /// </summary>
    public static class aaClock
    {
        private static readonly Stopwatch s_elapsed = new Stopwatch();

        /// <summary>
        /// The simulated time in UTC; throws FormatException when the setting is not a date.
        /// </summary>
        public static DateTime UtcNow
        {
            get
            {
                string start = Environment.GetEnvironmentVariable(aaSimulationAccess.SimulationStartVariable);
                DateTime startUtc = DateTime.Parse(start, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                s_elapsed.Start();
                return startUtc + s_elapsed.Elapsed;
            }
        }
    }
}
