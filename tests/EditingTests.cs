/*
 * Checks hand editing of the absolute-mode range through the picker's child controls: the duration
 * drop-down, the start and end date controls, and the tab order. Key presses are simulated by
 * calling the protected key handlers through PickerHost.Raise. Private children are fetched by
 * field name through PickerHost.Field, so renaming those fields breaks the tests. After
 * ClearCounts, OnDateRangeChanged is counted to show that only accepted edits raise it. The last
 * two tests check calendar-aligned durations against DateTime.Now and the static duration table.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace ElleLix.HistClient.UI.Tests
{
    /// <summary>
    /// The user edits the range by hand in absolute mode.
    /// </summary>
    public class EditingTests
    {
        /// <summary>
        /// A fixed end lets spans derived from it be compared exactly.
        /// </summary>
        private static readonly DateTime End = new DateTime(2026, 3, 31, 12, 0, 0);

        /// <summary>
        /// Fails with the missing text as its message, instead of going on with an index of -1.
        /// </summary>
        private static int IndexOf(ComboBox box, string text)
        {
            int index = box.FindStringExact(text);
            Assert.True(index >= 0, text);
            return index;
        }

        /// <summary>
        /// Raises key down and then key up for Enter, the pair a real key press delivers.
        /// </summary>
        private static void PressEnter(Control control)
        {
            PickerHost.Raise(control, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            PickerHost.Raise(control, "OnKeyUp", new KeyEventArgs(Keys.Enter));
        }

        [Fact]
        public void DurationDropDownMovesTheStartAndRefusesBadText()
        {
            using (PickerHost host = new PickerHost())
            {
                aaTimeRangePicker picker = host.Picker;
                picker.SetStartAndEndTimes(End.AddMinutes(-5), End, aaTimeRangeEnumeration.Custom);
                aaTimeOffsetControl offset = host.Field<aaTimeOffsetControl>("timeOffsetAbsolute");
                host.ClearCounts();

                offset.Focus();
                // The start, which will be derived, is highlighted.
                Assert.Equal(Color.Blue, picker.StartDateControl.Parent.BackColor);

                // Picking Last hour keeps the end at 12:00, derives the start as 11:00 and raises
                // one range change.
                offset.SelectedIndex = IndexOf(offset, "Last hour");
                Assert.Equal(End, picker.EndDate);
                Assert.Equal(End.AddHours(-1), picker.StartDate);
                Assert.Equal(aaTimeRangeEnumeration.LastHour, picker.TimeDuration);
                Assert.Equal(1, host.RangeChanged);

                // The typed text 2:30 is read as hours and minutes: the start becomes 09:30, the
                // duration turns Custom, and Enter commits a second change.
                offset.Text = "2:30";
                PressEnter(offset);
                Assert.Equal(End.AddHours(-2.5), picker.StartDate);
                Assert.Equal(End, picker.EndDate);
                Assert.Equal(aaTimeRangeEnumeration.Custom, picker.TimeDuration);
                Assert.Equal(2, host.RangeChanged);

                // Unreadable and negative text are both refused: the box goes back to the last
                // accepted span in its canonical form, 0.02:30:00.000, and no further range change
                // is raised.
                foreach (string refused in new[] { "soon", "-0:10" })
                {
                    offset.Text = refused;
                    PressEnter(offset);
                    Assert.Equal("0.02:30:00.000", offset.Text);
                    Assert.Equal(End.AddHours(-2.5), picker.StartDate);
                    Assert.Equal(2, host.RangeChanged);
                }
            }
        }

        [Fact]
        public void StartAfterEndShowsItsErrorUntilAValidEdit()
        {
            using (PickerHost host = new PickerHost())
            {
                aaTimeRangePicker picker = host.Picker;
                picker.SetStartAndEndTimes(End.AddHours(-1), End, aaTimeRangeEnumeration.Custom);
                // The error is set on the container panel, so it is read from there.
                ErrorProvider errors = host.Field<ErrorProvider>("dateRangeErrorProvider");
                Panel container = host.Field<Panel>("pnlContainer");
                host.ClearCounts();

                // The end is edited first, so the duration is derived.
                picker.EndDateControl.Focus();
                // Moving the end to 11:30 while the duration is derived keeps the start at 11:00,
                // which gives 30 minutes.
                picker.EndDateControl.Value = End.AddMinutes(-30);
                PressEnter(picker.EndDateControl);
                Assert.Equal(TimeSpan.FromMinutes(30), picker.EndDate - picker.StartDate);

                // Then a start after that end is an error, and the range stays.
                picker.StartDateControl.Focus();
                // A start of 12:00 lies after the 11:30 end, so it is refused with this message
                // and the start stays at 11:00.
                picker.StartDateControl.Value = End;
                PressEnter(picker.StartDateControl);
                Assert.Equal("The start time must not be later than the end time.", errors.GetError(container));
                Assert.Equal(End.AddHours(-1), picker.StartDate);

                // A valid start of 10:00 clears the error to an empty string, leaves the end at
                // 11:30 and is the second accepted change.
                picker.StartDateControl.Value = End.AddHours(-2);
                PressEnter(picker.StartDateControl);
                Assert.Equal("", errors.GetError(container));
                Assert.Equal(End.AddHours(-2), picker.StartDate);
                Assert.Equal(End.AddMinutes(-30), picker.EndDate);
                Assert.Equal(2, host.RangeChanged);
            }
        }

        [Fact]
        public void LeavingThePickerFiresTheChangeOfTheFieldLeft()
        {
            using (PickerHost host = new PickerHost())
            {
                aaTimeRangePicker picker = host.Picker;
                picker.SetStartAndEndTimes(End.AddHours(-1), End, aaTimeRangeEnumeration.Custom);
                host.ClearCounts();

                picker.StartDateControl.Focus();
                // Changing the value while focus is inside the picker raises nothing yet.
                picker.StartDateControl.Value = End.AddHours(-3);
                Assert.Equal(0, host.RangeChanged);

                // Moving focus to the host's text box commits the 09:00 start. The expected 10:00
                // end shows that the one-hour duration is kept and the end is derived from the new
                // start.
                host.Outside.Focus();
                Assert.Equal(1, host.RangeChanged);
                Assert.Equal(End.AddHours(-3), host.LastArgs.StartTime);
                Assert.Equal(End.AddHours(-2), host.LastArgs.EndTime);
            }
        }

        [Fact]
        public void TabCyclesStartDurationAndEnd()
        {
            using (PickerHost host = new PickerHost())
            {
                aaTimeRangePicker picker = host.Picker;
                aaTimeOffsetControl offset = host.Field<aaTimeOffsetControl>("timeOffsetAbsolute");
                picker.StartDateControl.Focus();

                // Expected focus after each forward tab from the start: duration, end, then back
                // to the start, so the cycle stays inside the picker.
                Control[] order = { offset, picker.EndDateControl, picker.StartDateControl };
                foreach (Control next in order)
                {
                    // ProcessTabKey is not public, so it is reached by reflection; true asks for
                    // the forward direction.
                    typeof(aaTimeRangePicker).GetMethod("ProcessTabKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(picker, new object[] { true });
                    Assert.True(next.ContainsFocus, next.Name);
                }
            }
        }

        [Fact]
        public void CalendarRangesByCodeAndFromTheDropDown()
        {
            using (PickerHost host = new PickerHost())
            {
                aaTimeRangePicker picker = host.Picker;
                host.ClearCounts();

                // For Yesterday the times passed in are ignored; the range runs from local
                // midnight yesterday to midnight today.
                picker.SetStartAndEndTimes(End, End, aaTimeRangeEnumeration.Yesterday);
                DateTime today = DateTime.Now.Date;
                Assert.Equal(today.AddDays(-1), picker.StartDate);
                Assert.Equal(today, picker.EndDate);
                Assert.Equal(aaTimeRangeEnumeration.Yesterday, picker.TimeDuration);
                Assert.Equal(1, host.RangeChanged);

                // The int overload returns true here. CurrentHour runs from the top of the local
                // hour to now, so at 14:37 the range is 14:00 to about 14:37.
                Assert.True(picker.SetStartAndEndTimes(End, End, (int)aaTimeRangeEnumeration.CurrentHour));
                DateTime now = DateTime.Now;
                Assert.Equal(now.Date.AddHours(now.Hour), picker.StartDate);
                Assert.InRange(now - picker.EndDate, TimeSpan.Zero, TimeSpan.FromSeconds(30));

                picker.SetStartAndEndTimes(End, End, aaTimeRangeEnumeration.CurrentDay);
                Assert.Equal(DateTime.Now.Date, picker.StartDate);

                aaTimeOffsetControl offset = host.Field<aaTimeOffsetControl>("timeOffsetAbsolute");
                offset.Focus();
                // Previous hour from the drop-down ends at the top of this hour and starts one
                // hour earlier, so at 14:37 it is 13:00 to 14:00, and the box shows the entry's
                // name.
                offset.SelectedIndex = IndexOf(offset, "Previous hour");
                now = DateTime.Now;
                Assert.Equal(now.Date.AddHours(now.Hour), picker.EndDate);
                Assert.Equal(now.Date.AddHours(now.Hour - 1), picker.StartDate);
                Assert.Equal(aaTimeRangeEnumeration.PreviousHour, picker.TimeDuration);
                Assert.Equal("Previous hour", offset.Text);
            }
        }

        [Fact]
        public void DurationTableGivesEachDurationItsSpan()
        {
            using (PickerHost host = new PickerHost())
            {
                aaTimeOffsetControl offset = host.Field<aaTimeOffsetControl>("timeOffsetAbsolute");
                // Durations 1 to 16 are expected to pair with 17 to 32 with equal spans, and the
                // drop-down's reverse lookup of each span gives the second member of its pair.
                for (int n = 1; n <= 16; n++)
                {
                    aaTimeRangeEnumeration fromNow = (aaTimeRangeEnumeration)n, fromEnd = (aaTimeRangeEnumeration)(n + 16);
                    Assert.Equal(aaTimeRangePicker.TimeSpan(fromNow), aaTimeRangePicker.TimeSpan(fromEnd));
                    Assert.Equal(fromEnd, offset.GetPredefinedDurationForTimeSpan(offset.GetPredefinedTimeSpanForDuration(fromNow)));
                }
                Assert.Equal(TimeSpan.FromMinutes(5), aaTimeRangePicker.TimeSpan(aaTimeRangeEnumeration.Last5Minutes));
                Assert.Equal(TimeSpan.FromDays(90), aaTimeRangePicker.TimeSpan(aaTimeRangeEnumeration.ThreeMonths));
                Assert.Equal(TimeSpan.FromDays(1), aaTimeRangePicker.TimeSpan(aaTimeRangeEnumeration.Yesterday));
                // A span with no predefined entry, here 7 minutes, maps to Custom.
                Assert.Equal(aaTimeRangeEnumeration.Custom, offset.GetPredefinedDurationForTimeSpan(TimeSpan.FromMinutes(7)));
                // For LastHour the absolute and the relative description are the same text.
                Assert.Equal("Last hour", aaTimeRangePicker.GetDescription(aaTimeRangeEnumeration.LastHour));
                Assert.Equal("Last hour", aaTimeRangePicker.GetRelativeDescription(aaTimeRangeEnumeration.LastHour));
            }
        }
    }
}
