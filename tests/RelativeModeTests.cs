/*
 * Checks relative date mode, where start and end are shown and typed as signed offsets from a
 * reference time instead of as dates. It also checks the static offset parser behind that mode.
 * The UI test types into the private offset text boxes through a helper and reads errors from the
 * error provider on the container panel. The parser test covers a valid pair, a reversed pair and
 * unreadable input.
 */
using System;
using System.Windows.Forms;
using ElleLix.HistClient.Util;
using Xunit;

namespace ElleLix.HistClient.UI.Tests
{
    /// <summary>
    /// Relative date mode: the range shown and edited as offsets from a reference time.
    /// </summary>
    public class RelativeModeTests
    {
        /// <summary>
        /// A digit key down is raised before the text is set, and an Enter key up after it, so the
        /// box sees a typed edit followed by a commit.
        /// </summary>
        private static void Type(TextBox box, string text)
        {
            box.Focus();
            PickerHost.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.D1));
            box.Text = text;
            PickerHost.Raise(box, "OnKeyUp", new KeyEventArgs(Keys.Enter));
        }

        [Fact]
        public void OffsetsAreShownEditedAndRestored()
        {
            using (PickerHost host = new PickerHost())
            {
                aaTimeRangePicker picker = host.Picker;
                DateTime reference = new DateTime(2026, 5, 1, 12, 0, 0, DateTimeKind.Utc);
                // With an 11:00 to 12:00 UTC range and a 12:00 reference, the offsets shown are
                // -01:00:00 and 00:00:00.
                picker.SetStartAndEndTimesUTC(reference.AddHours(-1), reference, aaTimeRangeEnumeration.Custom);
                picker.SetRelativeDateMode(reference, aaTimeRangeEnumeration.Custom, true);
                TextBox startBox = host.Field<TextBox>("txtStartOffset");
                TextBox endBox = host.Field<TextBox>("txtEndOffset");
                ErrorProvider errors = host.Field<ErrorProvider>("dateRangeErrorProvider");
                Panel container = host.Field<Panel>("pnlContainer");

                Assert.Equal(aaDateModeEnumeration.Relative, picker.DateMode);
                Assert.Equal("-01:00:00", startBox.Text);
                Assert.Equal("00:00:00", endBox.Text);
                Assert.True(startBox.Visible);
                Assert.False(picker.StartDateControl.Visible);
                host.ClearCounts();

                // A start offset of -2 hours moves the UTC start to 10:00 and raises one change.
                Type(startBox, "-02:00:00");
                Assert.Equal(reference.AddHours(-2), picker.StartDateUTC);
                Assert.Equal(1, host.RangeChanged);

                // Unreadable text and an end offset earlier than the start offset each set an
                // error and leave both the range and the change count as they were.
                Type(endBox, "later");
                Assert.Equal("The offset is not valid; enter it as [-][d.]hh:mm[:ss].", errors.GetError(container));
                Type(endBox, "-03:00:00");
                Assert.Equal("The start offset must not be later than the end offset.", errors.GetError(container));
                Assert.Equal(reference.AddHours(-2), picker.StartDateUTC);
                Assert.Equal(1, host.RangeChanged);

                // Custom duration restores the range saved on entering relative mode.
                aaTimeOffsetControl offset = host.Field<aaTimeOffsetControl>("timeOffsetAbsolute");
                offset.Focus();
                // The restored range is 11:00 to 12:00 with -01:00:00 shown again, and it counts
                // as the second change.
                offset.SelectedIndex = offset.FindStringExact("Custom duration");
                Assert.Equal(reference.AddHours(-1), picker.StartDateUTC);
                Assert.Equal(reference, picker.EndDateUTC);
                Assert.Equal("-01:00:00", startBox.Text);
                Assert.Equal(2, host.RangeChanged);

                // Switching back to absolute swaps which controls are visible and removes the
                // Custom duration entry, so FindStringExact returns -1.
                picker.DateMode = aaDateModeEnumeration.Absolute;
                Assert.True(picker.StartDateControl.Visible);
                Assert.False(startBox.Visible);
                Assert.Equal(-1, offset.FindStringExact("Custom duration"));
            }
        }

        [Fact]
        public void ParseTimeOffsetsTellsGoodReversedAndUnreadablePairs()
        {
            TimeSpan start, end;
            bool reversed;

            // The -5 minute offset is written in canonical form first, so this also checks that
            // the parser reads ToCanonicalForm's output.
            Assert.True(aaTimeOffsetFormat.ParseTimeOffsets(aaTimeOffsetFormat.ToCanonicalForm(TimeSpan.FromMinutes(-5)), "00:00:00", out start, out end, out reversed));
            Assert.Equal(TimeSpan.FromMinutes(-5), start);
            Assert.Equal(TimeSpan.Zero, end);
            Assert.False(reversed);

            // A start after the end fails with reversed set to true, which separates an ordering
            // error from a format error.
            Assert.False(aaTimeOffsetFormat.ParseTimeOffsets("00:10:00", "-1.00:00:00", out start, out end, out reversed));
            Assert.True(reversed);

            // Empty or unreadable text also fails, but with reversed set to false.
            Assert.False(aaTimeOffsetFormat.ParseTimeOffsets("", "00:00:00", out start, out end, out reversed));
            Assert.False(reversed);
            Assert.False(aaTimeOffsetFormat.ParseTimeOffsets("-00:05:00", "now", out start, out end, out reversed));
            Assert.False(reversed);
        }
    }
}
