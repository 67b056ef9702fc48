/*
 * Implements both event interfaces with one empty OnChange, so their signatures must match for
 * this to compile.
 */
namespace ElleLix.HistClient.UI
{ 
    internal class TimeRangePickerEventsCompilerCheck : ITimeRangePickerEvents, ITimeRangePickerEventsCompilerCheck 
    { 

        public void OnChange() { }

    }
}
