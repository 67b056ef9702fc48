using System;
using System.Windows.Forms;
using ElleLix.HistClient.UI;

namespace TimeRangePickerExample
{
    /// <summary>
    /// A host program: a Form with the time range picker, writing each range it reports to
    /// standard output.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form form = new Form();
            form.Text = "Time range picker";
            aaTimeRangePicker picker = new aaTimeRangePicker();
            picker.Location = new System.Drawing.Point(12, 12);
            picker.OnDateRangeChanged += delegate(object source, aaDateRangeChangedArgs args)
            {
                Console.WriteLine("{0:u} - {1:u} ({2}, {3} ms)", args.StartTime, args.EndTime, args.Duration, picker.DurationMS);
            };
            form.Controls.Add(picker);
            form.ClientSize = new System.Drawing.Size(picker.Right + 40, picker.Bottom + 40);
            Application.Run(form);
        }
    }
}
