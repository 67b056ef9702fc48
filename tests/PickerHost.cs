using System;
using System.Reflection;
using System.Windows.Forms;
using ElleLix.HistClient.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElleLix.HistClient.UI.Tests
{
    /// <summary>
    /// A Form hosting a real picker, as a host program does, with the picker's events counted.
    /// </summary>
    internal sealed class PickerHost : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly aaTimeRangePicker Picker = new aaTimeRangePicker();
        /// <summary>A field of the host's own, which has the focus when the form opens.</summary>
        public readonly TextBox Outside = new TextBox();
        public aaDateRangeChangedArgs LastArgs;
        public int RangeChanged, Changed, SetButton, ResetButton;

        public PickerHost()
        {
            Picker.OnDateRangeChanged += (source, args) => { LastArgs = args; RangeChanged++; };
            Picker.OnChange += () => Changed++;
            Picker.SetUpdateToCurrentTimeButtonState += () => SetButton++;
            Picker.ResetUpdateToCurrentTimeButtonState += () => ResetButton++;
            Outside.TabIndex = 0;
            Picker.TabIndex = 1;
            Picker.Top = 30;
            Form.Controls.Add(Outside);
            Form.Controls.Add(Picker);
            Form.Show();
            Application.DoEvents();
        }

        public void ClearCounts()
        {
            LastArgs = null;
            RangeChanged = Changed = SetButton = ResetButton = 0;
        }

        /// <summary>A private field of the picker, such as one of its child controls.</summary>
        public T Field<T>(string name)
        {
            return (T)typeof(aaTimeRangePicker).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Picker);
        }

        /// <summary>Calls a protected key method of a control, as Windows Forms does for a key press.</summary>
        public static void Raise(Control control, string method, KeyEventArgs args)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(KeyEventArgs) }, null)
                .Invoke(control, new object[] { args });
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }
}
