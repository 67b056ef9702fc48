using System;
using System.Runtime.InteropServices; // IDispatch, DispIdAttribute

namespace ElleLix.HistClient.UI
{
	/// <summary>
	/// Specifies whether updating to the current time is set.
	/// </summary>
	[ComVisible(true)]
	public enum aaUpdateToCurrentTimeState
	{
		/// <summary>
		/// The reset state.
		/// </summary>
		Reset = 0,
		/// <summary>
		/// The set state.
		/// </summary>
		Set = 1
	}

	/// <summary>
	/// Dual: scripts call by DispId and compiled clients by vtable slot, so member order and GUID
	/// must stay fixed.
	/// </summary>
	[Guid("D24F2EA8-AA6C-4c91-9FF2-AE56D0FB0742")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisibleAttribute(true)]
	public interface ITimeRangePickerInterface
	{
		/* Methods */
		aaTimeRangeEnumeration GetStartAndEndTimes(out DateTime startTime, out DateTime endTime);
		aaTimeRangeEnumeration GetStartAndEndTimesUTC(out DateTime startTimeUtc, out DateTime endTimeUtc);

		/// <summary>
		/// duration is typed int, unlike TimeDuration, so callers pass a numeric value.
		/// </summary>
		bool SetStartAndEndTimes(DateTime startTime, DateTime endTime, int duration);
		bool SetStartAndEndTimesUTC(DateTime startTimeUtc, DateTime endTimeUtc, int duration);

		/* Public Properties */
		string Format
		{
			get;
			set;
		}

		void RefreshTimes(bool bFireEvent);
		aaTimeRangeEnumeration TimeDuration
		{
			get;
			set;
		}

		aaUpdateToCurrentTimeState UpdateToCurrentTimeState
		{
			get;
			set;
		}

		DateTime StartDate
		{
			get;
		}

		DateTime StartDateUTC
		{
			get;
		}

		DateTime EndDate
		{
			get;
		}

		DateTime EndDateUTC
		{
			get;
		}

		long DurationMS
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Specifies the controls in the range picker.
	/// </summary>
	public enum aaTimeRangePickerControlsEnumeration
	{
		/// <summary>
		/// none selected
		/// </summary>
		None = 0x00,
		/// <summary>
		/// start time control
		/// </summary>
		StartTimeControl = 0x01,
		/// <summary>
		/// time offset control
		/// </summary>
		TimeOffsetControl = 0x02,
		/// <summary>
		/// end time control
		/// </summary>
		EndTimeControl = 0x03,
		/// <summary>
		/// Values are sequential, not bit flags. EndTimeControl 0x03 equals StartTimeControl |
		/// TimeOffsetControl, so never combine members.
		/// </summary>
		txtStartOffset = 0x04,
		txtEndOffset = 0x05
	};

	/// <summary>
	/// Internal and not ComVisible, so it stays out of the COM type library.
	/// </summary>
	enum aaTrendModeEnumerationInternal
	{
		Normal,
		Live,
		Replay
	};
}
