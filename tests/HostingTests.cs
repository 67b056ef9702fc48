/*
 * Checks the state a freshly hosted picker starts in and how a change of time zone affects it. The
 * picker is expected to open on the last five minutes, ending within a minute of now, in the
 * nominal format. A zone change must keep the UTC range while moving the displayed times. It must
 * also show the zone icon, with the zone's name as its tooltip.
 */
using System;
using System.Windows.Forms;
using ElleLix.HistClient.Util;
using Xunit;

namespace ElleLix.HistClient.UI.Tests
{
    public class HostingTests
    {
        [Fact]
        public void HostedPickerShowsTheFiveMinutesEndingNow()
        {
            using (PickerHost host = new PickerHost())
            {
                DateTime start, end;
                aaTimeRangeEnumeration duration = host.Picker.GetStartAndEndTimes(out start, out end);

                Assert.Equal(aaTimeRangeEnumeration.Last5Minutes, duration);
                Assert.Equal(TimeSpan.FromMinutes(5), end - start);
                // The one-minute window absorbs the gap between the form opening and this read.
                Assert.InRange(DateTime.Now - end, TimeSpan.Zero, TimeSpan.FromMinutes(1));
                Assert.Equal(aaFormatUtilities.NominalDateTimeFormat, host.Picker.Format);
                Assert.Equal("Last 5 minutes", host.Field<aaTimeOffsetControl>("timeOffsetAbsolute").Text);
            }
        }

        [Fact]
        public void AnotherTimeZoneShowsTheSameUtcRangeWithItsIcon()
        {
            using (PickerHost host = new PickerHost())
            {
                DateTime startUtc, endUtc, startUtcAfter, endUtcAfter;
                host.Picker.GetStartAndEndTimesUTC(out startUtc, out endUtc);
                PictureBox icon = host.Field<PictureBox>("pbTimeZone");
                Assert.False(icon.Visible);

                // The custom zone is three hours ahead of UTC, so a 09:00 UTC end is displayed as
                // 12:00.
                TimeZoneInfo plusThree = TimeZoneInfo.CreateCustomTimeZone("Test+03", TimeSpan.FromHours(3), "Test +03:00", "Test +03:00");
                host.Picker.TimeZone = new aaTimeZone(plusThree);

                host.Picker.GetStartAndEndTimesUTC(out startUtcAfter, out endUtcAfter);
                Assert.Equal(startUtc, startUtcAfter);
                Assert.Equal(endUtc, endUtcAfter);
                Assert.Equal(endUtc.AddHours(3), host.Picker.EndDate);
                Assert.True(icon.Visible);
                Assert.Equal("Test +03:00", host.Field<ToolTip>("toolTip").GetToolTip(icon));

                // Going back to the local zone hides the icon again and still leaves the UTC start
                // unchanged.
                host.Picker.TimeZone = new aaTimeZoneList().LocalTimeZone;
                Assert.False(icon.Visible);
                Assert.Equal(startUtc, host.Picker.StartDateUTC);
            }
        }
    }
}
