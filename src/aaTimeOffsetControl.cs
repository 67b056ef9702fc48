using System;
using System.Globalization;
using System.Windows.Forms;

namespace ElleLix.HistClient.UI
{
    /// <summary>
    /// The duration field of the time range picker: an editable drop-down of the predefined
    /// durations of the date mode, which also takes a typed span as [d.]hh:mm[:ss[.fff]].
    /// </summary>
    public class aaTimeOffsetControl : System.Windows.Forms.ComboBox
    {
        public delegate void ResolutionChangedDelegate(aaTimeRangeEnumeration selectedDuration, bool fireEvent);

        public delegate void EnteredTimeOffsetControlDelegate();

        public delegate void LeftTimeOffsetControlDelegate(bool valueChanged);

        public event ResolutionChangedDelegate ResolutionChanged;
        public event EnteredTimeOffsetControlDelegate EnteredTimeOffsetControl;
        public event LeftTimeOffsetControlDelegate LeftTimeOffsetControl;

        // Spans of OneMinute..ThreeMonths, which LastMinute..Last3Months share. Months are nominal;
        // the picker itself moves the start by calendar months.
        private static readonly System.TimeSpan[] s_spans =
        {
            System.TimeSpan.FromMinutes(1), System.TimeSpan.FromMinutes(5), System.TimeSpan.FromMinutes(10),
            System.TimeSpan.FromMinutes(15), System.TimeSpan.FromMinutes(30), System.TimeSpan.FromHours(1),
            System.TimeSpan.FromHours(2), System.TimeSpan.FromHours(4), System.TimeSpan.FromHours(8),
            System.TimeSpan.FromHours(12), System.TimeSpan.FromDays(1), System.TimeSpan.FromDays(2),
            System.TimeSpan.FromDays(7), System.TimeSpan.FromDays(14), System.TimeSpan.FromDays(30),
            System.TimeSpan.FromDays(90)
        };

        private static readonly string[] s_descriptions =
        {
            "1 minute", "5 minutes", "10 minutes", "15 minutes", "30 minutes", "1 hour", "2 hours", "4 hours",
            "8 hours", "12 hours", "1 day", "2 days", "1 week", "2 weeks", "1 month", "3 months"
        };

        private static readonly string[] s_relativeDescriptions =
        {
            "Last minute", "Last 5 minutes", "Last 10 minutes", "Last 15 minutes", "Last 30 minutes", "Last hour",
            "Last 2 hours", "Last 4 hours", "Last 8 hours", "Last 12 hours", "Last day", "Last 2 days", "Last week",
            "Last 2 weeks", "Last month", "Last 3 months"
        };

        private System.TimeSpan m_resolution;
        private bool m_settingSelection;
        private bool m_raisingResolutionChanged;
        private bool m_valueChanged;

        /// <summary>
        /// An item of the list, shown by its Description.
        /// </summary>
        private class DurationItem
        {
            private readonly aaTimeRangeEnumeration m_duration;

            public DurationItem(aaTimeRangeEnumeration duration)
            {
                m_duration = duration;
            }

            public string Description
            {
                get { return aaTimeOffsetControl.GetDescription(m_duration); }
            }

            public aaTimeRangeEnumeration Duration
            {
                get { return m_duration; }
            }
        }

        public aaTimeOffsetControl(aaDateModeEnumeration dateMode)
        {
            this.DropDownStyle = ComboBoxStyle.DropDown;
            FillItems(dateMode);
        }

        /// <summary>
        /// Gets/Sets the shown span in milliseconds.
        /// </summary>
        public long Resolution
        {
            get { return (long)m_resolution.TotalMilliseconds; }
            set { this.ResolutionInTimeSpan = System.TimeSpan.FromMilliseconds(value); }
        }

        /// <summary>
        /// Gets/Sets the shown span; the item of that span is selected, else the span is shown as
        /// text.
        /// </summary>
        public System.TimeSpan ResolutionInTimeSpan
        {
            get { return m_resolution; }
            set
            {
                m_resolution = value;
                ShowResolution();
            }
        }

        /// <summary>
        /// Gets the span of a duration; zero for those without a fixed span.
        /// </summary>
        public static System.TimeSpan TimeSpan(aaTimeRangeEnumeration duration)
        {
            int value = (int)duration;
            if ((value >= 1) && (value <= 32))
            {
                return s_spans[(value - 1) % 16];
            }
            if (aaTimeRangeEnumeration.Yesterday == duration)
            {
                return System.TimeSpan.FromDays(1);
            }
            if (aaTimeRangeEnumeration.PreviousHour == duration)
            {
                return System.TimeSpan.FromHours(1);
            }
            // Custom, CustomDuration and the ranges from the start of this day or hour vary.
            return System.TimeSpan.Zero;
        }

        /// <summary>
        /// Gets the text of a duration.
        /// </summary>
        public static string GetDescription(aaTimeRangeEnumeration duration)
        {
            int value = (int)duration;
            if ((value >= 1) && (value <= 16))
            {
                return s_descriptions[value - 1];
            }
            if ((value >= 17) && (value <= 32))
            {
                return s_relativeDescriptions[value - 17];
            }
            switch (duration)
            {
                case aaTimeRangeEnumeration.Yesterday:
                    return "Yesterday";
                case aaTimeRangeEnumeration.CurrentDay:
                    return "Current day";
                case aaTimeRangeEnumeration.PreviousHour:
                    return "Previous hour";
                case aaTimeRangeEnumeration.CurrentHour:
                    return "Current hour";
                case aaTimeRangeEnumeration.CustomDuration:
                    return "Custom duration";
                default:
                    return "Custom";
            }
        }

        public System.TimeSpan GetPredefinedTimeSpanForDuration(aaTimeRangeEnumeration duration)
        {
            return TimeSpan(duration);
        }

        /// <summary>
        /// Gets the duration LastMinute..Last3Months whose span this is, else Custom.
        /// </summary>
        public aaTimeRangeEnumeration GetPredefinedDurationForTimeSpan(System.TimeSpan span)
        {
            for (int value = (int)aaTimeRangeEnumeration.LastMinute; value <= (int)aaTimeRangeEnumeration.Last3Months; value++)
            {
                if (TimeSpan((aaTimeRangeEnumeration)value) == span)
                {
                    return (aaTimeRangeEnumeration)value;
                }
            }
            return aaTimeRangeEnumeration.Custom;
        }

        /// <summary>
        /// Gets the days, hours, minutes, seconds and milliseconds of the shown span.
        /// </summary>
        public void GetPartsOfTimeOffsetControl(out string dd, out string hh, out string mi, out string ss, out string ms)
        {
            dd = m_resolution.Days.ToString(CultureInfo.InvariantCulture);
            hh = m_resolution.Hours.ToString("00", CultureInfo.InvariantCulture);
            mi = m_resolution.Minutes.ToString("00", CultureInfo.InvariantCulture);
            ss = m_resolution.Seconds.ToString("00", CultureInfo.InvariantCulture);
            ms = m_resolution.Milliseconds.ToString("000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Lists the durations of the picker's new date mode.
        /// </summary>
        public void DateModeChangedInTimeRangePicker(aaDateModeEnumeration dateMode)
        {
            FillItems(dateMode);
            ShowResolution();
        }

        /// <summary>
        /// Commits typed text as the Enter key does.
        /// </summary>
        public void HelperFunctionToHandleEnterKey()
        {
            CommitText(true);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            DurationItem item = this.SelectedItem as DurationItem;
            if (m_settingSelection || (item == null))
            {
                return;
            }

            // Items without a fixed span get theirs from the picker's handler.
            if (TimeSpan(item.Duration) > System.TimeSpan.Zero)
            {
                m_resolution = TimeSpan(item.Duration);
            }
            RaiseResolutionChanged(item.Duration, true);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter)
            {
                HelperFunctionToHandleEnterKey();
                e.Handled = true;
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            m_valueChanged = false;
            base.OnEnter(e);
            if (EnteredTimeOffsetControl != null)
            {
                EnteredTimeOffsetControl();
            }
        }

        protected override void OnLeave(EventArgs e)
        {
            // Typed text is committed without asking for an event; the picker reports the change
            // when the focus leaves it.
            CommitText(false);
            base.OnLeave(e);
            if (LeftTimeOffsetControl != null)
            {
                LeftTimeOffsetControl(m_valueChanged);
            }
        }

        private void FillItems(aaDateModeEnumeration dateMode)
        {
            m_settingSelection = true;
            this.Items.Clear();
            for (int value = (int)aaTimeRangeEnumeration.LastMinute; value <= (int)aaTimeRangeEnumeration.Last3Months; value++)
            {
                this.Items.Add(new DurationItem((aaTimeRangeEnumeration)value));
            }
            if (aaDateModeEnumeration.Absolute == dateMode)
            {
                for (int value = (int)aaTimeRangeEnumeration.Yesterday; value <= (int)aaTimeRangeEnumeration.CurrentHour; value++)
                {
                    this.Items.Add(new DurationItem((aaTimeRangeEnumeration)value));
                }
            }
            else
            {
                this.Items.Add(new DurationItem(aaTimeRangeEnumeration.CustomDuration));
            }
            m_settingSelection = false;
        }

        private void ShowResolution()
        {
            // While a chosen item is applied, the picker writes back the span it derived from it (a
            // calendar month, the day so far); that item stays shown.
            if (m_raisingResolutionChanged && (this.SelectedItem != null))
            {
                return;
            }

            int index = -1;
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (TimeSpan(((DurationItem)this.Items[i]).Duration) == m_resolution)
                {
                    index = i;
                    break;
                }
            }

            m_settingSelection = true;
            this.SelectedIndex = index;
            this.Text = (index < 0) ? FormatSpan(m_resolution) : GetItemText(this.Items[index]);
            m_settingSelection = false;
        }

        private void CommitText(bool fireEvent)
        {
            string shownText = (this.SelectedIndex < 0) ? FormatSpan(m_resolution) : GetItemText(this.SelectedItem);
            if (this.Text == shownText)
            {
                return;
            }

            System.TimeSpan span;
            if (!System.TimeSpan.TryParse(this.Text, CultureInfo.InvariantCulture, out span) || (span <= System.TimeSpan.Zero))
            {
                // Refused: the last value is shown again and nothing is raised.
                ShowResolution();
                return;
            }

            m_resolution = span;
            ShowResolution();
            RaiseResolutionChanged(GetPredefinedDurationForTimeSpan(span), fireEvent);
        }

        private void RaiseResolutionChanged(aaTimeRangeEnumeration duration, bool fireEvent)
        {
            m_valueChanged = true;
            if (ResolutionChanged != null)
            {
                m_raisingResolutionChanged = true;
                ResolutionChanged(duration, fireEvent);
                m_raisingResolutionChanged = false;
            }
        }

        private static string FormatSpan(System.TimeSpan span)
        {
            return span.ToString(@"d\.hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);
        }
    }
}
