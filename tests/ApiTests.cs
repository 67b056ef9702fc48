/*
 * Exercises the time range picker's programmatic surface through a PickerHost, which each test
 * disposes at the end of a using block. Each test sets a range by local time, by UTC, by a
 * duration property or by milliseconds, then checks the picker's read-back properties and the
 * host's tallies of raised events. ClearCounts zeroes those tallies first, so changes made during
 * setup are not counted. Start and End are fixed local times shared by the tests. End falls on the
 * last day of a 31-day month, so calendar-month arithmetic gives a different result from a fixed
 * 30-day span.
 */
using System;
using System.Windows.Forms;
using ElleLix.HistClient.Util;
using Xunit;

namespace ElleLix.HistClient.UI.Tests
{
    /// <summary>
    /// What a host program does by code: reading and setting the range.
    /// </summary>
    public class ApiTests
    {
        private static readonly DateTime Start = new DateTime(2026, 3, 10, 9, 0, 0);
        private static readonly DateTime End = new DateTime(2026, 3, 31, 12, 0, 0);

        [Fact]
        public void RangeReadsAgreeInThePickersZone()
        {
            using (PickerHost host = new PickerHost())
            {
                aaTimeRangePicker picker = host.Picker;
                // A fixed zone five hours behind UTC with no daylight rule keeps the conversion
                // the same all year: 09:00 in the zone is 14:00 UTC, which is why startUtc is
                // expected to be Start plus five hours.
                picker.TimeZone = new aaTimeZone(TimeZoneInfo.CreateCustomTimeZone("Test-05", TimeSpan.FromHours(-5), "Test -05:00", "Test -05:00"));
                picker.SetStartAndEndTimes(Start, Start.AddHours(1), aaTimeRangeEnumeration.Custom);

                DateTime start, end, startUtc, endUtc;
                Assert.Equal(aaTimeRangeEnumeration.Custom, picker.GetStartAndEndTimes(out start, out end));
                Assert.Equal(aaTimeRangeEnumeration.Custom, picker.GetStartAndEndTimesUTC(out startUtc, out endUtc));
                Assert.Equal(Start, start);
                Assert.Equal(Start.AddHours(1), end);
                Assert.Equal(Start.AddHours(5), startUtc);
                Assert.Equal(Start.AddHours(6), endUtc);
                Assert.Equal(start, picker.StartDate);
                Assert.Equal(end, picker.EndDate);
                Assert.Equal(startUtc, picker.StartDateUTC);
                Assert.Equal(endUtc, picker.EndDateUTC);
                // One hour is 60 × 60 × 1000 = 3,600,000 milliseconds.
                Assert.Equal(3600000, picker.DurationMS);
                Assert.Equal(aaTimeRangeEnumeration.Custom, picker.TimeDuration);
                Assert.Equal(aaTimeRangeEnumeration.Custom, picker.RelativeDuration);
            }
        }

        [Fact]
        public void CustomRangeIsSetOnceAndBadRangesAreIgnored()
        {
            using (PickerHost host = new PickerHost())
            {
                aaTimeRangePicker picker = host.Picker;
                // Zeroed after construction, so only the range changes made below are counted.
                host.ClearCounts();

                Assert.True(picker.SetStartAndEndTimes(Start, End, aaTimeRangeEnumeration.Custom));
                // Setting a new custom range is expected to raise exactly one range-changed event
                // and one changed event.
                Assert.Equal(1, host.RangeChanged);
                Assert.Equal(1, host.Changed);
                Assert.Equal(Start, host.LastArgs.StartTime);
                Assert.Equal(End, host.LastArgs.EndTime);
                Assert.Equal(aaTimeRangeEnumeration.Custom, host.LastArgs.Duration);

                // The same range again, by the int overload, is no change.
                Assert.True(picker.SetStartAndEndTimes(Start, End, 0));
                Assert.Equal(1, host.RangeChanged);
                Assert.Equal(1, host.Changed);

                // An inverted range is ignored; an int that is no duration is refused.
                picker.SetStartAndEndTimes(End, Start, aaTimeRangeEnumeration.Custom);
                // 99 lies outside the duration values 0 to 37, so the int overload returns false.
                // The range set above must stay unchanged.
                Assert.False(picker.SetStartAndEndTimes(Start, Start.AddHours(1), 99));
                Assert.Equal(Start, picker.StartDate);
                Assert.Equal(End, picker.EndDate);
                Assert.Equal(1, host.RangeChanged);

                DateTime startUtc = new DateTime(2026, 4, 1, 8, 0, 0, DateTimeKind.Utc);
                Assert.True(picker.SetStartAndEndTimesUTC(startUtc, startUtc.AddMinutes(7), (int)aaTimeRangeEnumeration.Custom));
                Assert.Equal(startUtc, picker.StartDateUTC);
                Assert.Equal(startUtc.AddMinutes(7), picker.EndDateUTC);
                // The UTC setter with a new range counts as a second change on both tallies.
                Assert.Equal(2, host.RangeChanged);
                Assert.Equal(2, host.Changed);
            }
        }

        [Fact]
        public void PredefinedDurationsEndNowOrKeepTheGivenEnd()
        {
            using (PickerHost host = new PickerHost())
            {
                aaTimeRangePicker picker = host.Picker;
                host.ClearCounts();

                picker.TimeDuration = aaTimeRangeEnumeration.FiveMinutes;
                // The end is taken to be the current time, so the test allows up to 30 seconds
                // between the picker reading the clock and this assert.
                Assert.InRange(DateTime.Now - picker.EndDate, TimeSpan.Zero, TimeSpan.FromSeconds(30));
                Assert.Equal(TimeSpan.FromMinutes(5), picker.EndDate - picker.StartDate);
                Assert.Equal(aaTimeRangeEnumeration.FiveMinutes, picker.TimeDuration);
                Assert.Equal(1, host.SetButton);

                // A Last duration keeps the given end and counts back from it, so the start
                // argument passed here has no effect on the result.
                picker.SetStartAndEndTimes(Start, End, aaTimeRangeEnumeration.LastHour);
                Assert.Equal(End, picker.EndDate);
                Assert.Equal(End.AddHours(-1), picker.StartDate);
                Assert.Equal(aaTimeRangeEnumeration.LastHour, host.LastArgs.Duration);

                // A month is a calendar month: the 31st of March goes back to the 28th of February.
                picker.SetStartAndEndTimes(Start, End, aaTimeRangeEnumeration.LastMonth);
                Assert.Equal(new DateTime(2026, 2, 28, 12, 0, 0), picker.StartDate);
                Assert.Equal(End, picker.EndDate);

                // 600,000 ms is ten minutes, which matches the span of Last10Minutes. TimeDuration
                // is therefore expected to report that predefined value instead of Custom.
                picker.DurationMS = 600000;
                Assert.Equal(End, picker.EndDate);
                Assert.Equal(End.AddMinutes(-10), picker.StartDate);
                Assert.Equal(aaTimeRangeEnumeration.Last10Minutes, picker.TimeDuration);
                Assert.Equal(600000, picker.DurationMS);
            }
        }

        [Fact]
        public void SilentSetFiresNothingAndEqualTimesTakeTheLastDuration()
        {
            using (PickerHost host = new PickerHost())
            {
                aaTimeRangePicker picker = host.Picker;
                DateTime startUtc = new DateTime(2026, 4, 1, 8, 0, 0, DateTimeKind.Utc);
                host.ClearCounts();

                Assert.True(picker.SetStartAndEndTimesUTCWithoutFiringEvents(startUtc, startUtc.AddMinutes(20), aaTimeRangeEnumeration.Custom));
                Assert.Equal(startUtc, picker.StartDateUTC);
                Assert.Equal(startUtc.AddMinutes(20), picker.EndDateUTC);

                DateTime endUtc = startUtc.AddHours(3);
                // Equal start and end times are expected to keep the end and reuse the previous
                // 20-minute span, putting the start 20 minutes earlier.
                Assert.True(picker.SetStartAndEndTimesUTCWithoutFiringEvents(endUtc, endUtc, aaTimeRangeEnumeration.Custom));
                Assert.Equal(endUtc, picker.EndDateUTC);
                Assert.Equal(endUtc.AddMinutes(-20), picker.StartDateUTC);

                // Summing the four tallies makes any single event raised by either silent set fail
                // the test.
                Assert.Equal(0, host.RangeChanged + host.Changed + host.SetButton + host.ResetButton);
            }
        }

        [Fact]
        public void WebPartHelpersReadCommitAndLayOutThePicker()
        {
            using (PickerHost host = new PickerHost())
            {
                aaTimeRangePicker picker = host.Picker;
                int entered = 0, left = 0;
                picker.EnteredTimeRangePicker += () => entered++;
                picker.LeftTimeRangePicker += () => left++;
                picker.SetStartAndEndTimes(Start, End, aaTimeRangeEnumeration.Custom);

                // A span typed in the duration field and not yet committed is taken in.
                aaTimeOffsetControl offset = host.Field<aaTimeOffsetControl>("timeOffsetAbsolute");
                // The focus is moved into the field first so that typing counts as an edit in
                // progress and leaving later raises the leave events.
                offset.Focus();
                // The text "1.02:03:04.005" reads as one day, 2 hours, 3 minutes, 4 seconds and 5
                // milliseconds. It stays uncommitted because no Enter key is sent and the focus
                // stays in the field.
                offset.Text = "1.02:03:04.005";
                DateTime start, end;
                TimeSpan span;
                picker.GetTimeRangePickerControlValues(out start, out span, out end);
                Assert.Equal(new TimeSpan(1, 2, 3, 4, 5), span);
                Assert.Equal(End, end);
                Assert.Equal(End - span, start);
                string dd, hh, mi, ss, ms;
                picker.GetPartsOfTimeOffsetControl(out dd, out hh, out mi, out ss, out ms);
                // The parts come back zero-padded: the hours, minutes and seconds to two digits
                // and the milliseconds to three. The days are not padded.
                Assert.Equal(new[] { "1", "02", "03", "04", "005" }, new[] { dd, hh, mi, ss, ms });

                // Moving the focus to a control outside the picker triggers the field's leave
                // handling. That commits the typed text and raises the leave event once.
                host.Outside.Focus();
                Assert.Equal(1, entered);
                Assert.Equal(1, left);

                // With events on, a web part writing the start picker gets the new range.
                host.ClearCounts();
                picker.FireDateChangeEvent = true;
                // Writing the start control directly is expected to fire a range change only
                // because FireDateChangeEvent was turned on just before.
                picker.StartDateControl.Value = Start;
                Assert.Equal(1, host.RangeChanged);
                Assert.Equal(Start, picker.StartDate);

                Assert.False(picker.WebPanelOrientation);
                picker.WebPanelOrientation = true;
                Assert.True(picker.WebPanelOrientation);
                // In the web panel layout the end control's container is expected to sit fully
                // below the start control's container.
                Assert.True(picker.EndDateControl.Parent.Top > picker.StartDateControl.Parent.Bottom);

                picker.EnableOrDisableStartAndEndTimeControls = false;
                Assert.False(picker.StartDateControl.Enabled);
                Assert.False(picker.EndDateControl.Enabled);
            }
        }
    }
}
