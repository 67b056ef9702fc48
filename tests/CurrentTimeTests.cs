/*
 * Checks how the picker moves its range so that it ends at the current time, and where it takes
 * that time from. The first test drives RefreshTimes, the set update-to-current-time state, a
 * custom-duration set and a live trend's duration pick, and counts the events through PickerHost.
 * The second test sets TimeOffset and the simulation-start environment variable. It captures Trace
 * output to see the fallback when that variable cannot be read. Ends are compared within 30
 * seconds of the expected clock.
 */
using System;
using System.Diagnostics;
using System.Text;
using Xunit;

namespace ElleLix.HistClient.UI.Tests
{
    /// <summary>
    /// Updating the range to the current time: the real clock shifted by TimeOffset, or the
    /// simulation clock.
    /// </summary>
    public class CurrentTimeTests
    {
        /// <summary>
        /// The environment variable is process-wide, so the finally block below clears it before
        /// later tests run.
        /// </summary>
        private const string SimulationStart = "HISTCLIENT_SIM_START_UTC";
        private static readonly DateTime Start = new DateTime(2026, 3, 10, 9, 0, 0);

        /// <summary>
        /// Allows 30 seconds either side, so an expected 12:00:00 accepts anything from 11:59:30 to
        /// 12:00:30, because the test and the picker read the clock at slightly different moments.
        /// </summary>
        private static void AssertNear(DateTime expected, DateTime actual)
        {
            Assert.InRange(actual, expected.AddSeconds(-30), expected.AddSeconds(30));
        }

        [Fact]
        public void RefreshAndUpdateToCurrentTimeEndTheRangeNow()
        {
            using (PickerHost host = new PickerHost())
            {
                aaTimeRangePicker picker = host.Picker;
                picker.SetStartAndEndTimes(Start, Start.AddMinutes(20), aaTimeRangeEnumeration.Custom);
                // Counts are cleared after setup so that only the refresh's events are counted
                // below.
                host.ClearCounts();

                // A refresh keeps the 20-minute span but shifts it to end now, raising one range
                // change and one request to set the update button.
                picker.RefreshTimes(true);
                AssertNear(DateTime.UtcNow, picker.EndDateUTC);
                Assert.Equal(TimeSpan.FromMinutes(20), picker.EndDate - picker.StartDate);
                Assert.Equal(1, host.RangeChanged);
                Assert.Equal(1, host.SetButton);

                picker.UpdateToCurrentTimeState = aaUpdateToCurrentTimeState.Set;
                // With the state set, the range passed in is replaced: the Last2Hours duration
                // wins over the one-day span, and the range ends now.
                picker.SetStartAndEndTimes(Start, Start.AddDays(1), aaTimeRangeEnumeration.Last2Hours);
                AssertNear(DateTime.UtcNow, picker.EndDateUTC);
                Assert.Equal(TimeSpan.FromHours(2), picker.EndDate - picker.StartDate);

                // A custom span moved to end now.
                picker.SetStartAndEndTimeUTCForCustomDuration(Start, Start.AddMinutes(7), aaTimeRangeEnumeration.Custom);
                AssertNear(DateTime.UtcNow, picker.EndDateUTC);
                Assert.Equal(TimeSpan.FromMinutes(7), picker.EndDate - picker.StartDate);

                // A live trend re-anchors a picked duration at now.
                picker.SetStartAndEndTimes(Start, Start.AddMinutes(20), aaTimeRangeEnumeration.Custom);
                picker.TrendMode = 1;
                aaTimeOffsetControl offset = host.Field<aaTimeOffsetControl>("timeOffsetAbsolute");
                offset.Focus();
                // The expected result is four hours ending now, not four hours ending at the
                // earlier 09:20 end.
                offset.SelectedIndex = offset.FindStringExact("Last 4 hours");
                AssertNear(DateTime.UtcNow, picker.EndDateUTC);
                Assert.Equal(TimeSpan.FromHours(4), picker.EndDate - picker.StartDate);
            }
        }

        [Fact]
        public void NowComesFromSimulationTimeOrTheShiftedRealClock()
        {
            StringBuilder log = new StringBuilder();
            // Trace output is written into a string so that the fallback's error message can be
            // checked.
            TraceListener listener = new TextWriterTraceListener(new System.IO.StringWriter(log));
            Trace.Listeners.Add(listener);
            try
            {
                using (PickerHost host = new PickerHost())
                {
                    aaTimeRangePicker picker = host.Picker;

                    // A negative one-day offset shifts the real clock, so now reads as this time
                    // yesterday.
                    picker.TimeOffset = TimeSpan.FromDays(-1);
                    picker.RefreshTimes(true);
                    AssertNear(DateTime.UtcNow.AddDays(-1), picker.EndDateUTC);

                    // A readable simulation start replaces the shifted clock: a refresh and a
                    // custom-duration set both end at that instant, not a day ago.
                    Environment.SetEnvironmentVariable(SimulationStart, "2001-09-01T12:00:00Z");
                    picker.RefreshTimes(true);
                    AssertNear(new DateTime(2001, 9, 1, 12, 0, 0), picker.EndDateUTC);
                    picker.SetStartAndEndTimeUTCForCustomDuration(Start, Start.AddMinutes(7), aaTimeRangeEnumeration.Custom);
                    AssertNear(new DateTime(2001, 9, 1, 12, 0, 0), picker.EndDateUTC);

                    // An unreadable value falls back to the shifted real clock and logs an error;
                    // Flush is called before the log is read.
                    Environment.SetEnvironmentVariable(SimulationStart, "not a date");
                    picker.RefreshTimes(true);
                    AssertNear(DateTime.UtcNow.AddDays(-1), picker.EndDateUTC);
                    listener.Flush();
                    Assert.Contains("Error fetching simulation time", log.ToString());
                }
            }
            finally
            {
                // This runs even when an assert fails, so no later test inherits simulated time or
                // the extra listener.
                Environment.SetEnvironmentVariable(SimulationStart, null);
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
