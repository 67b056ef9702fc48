using System;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ElleLix.HistClient.Util;
using System.ComponentModel;
using ElleLix.HistClient.UI.Simulation;
using ElleLix.Diagnostics;
using System.Drawing;
using System.Threading;

namespace ElleLix.HistClient.UI
{
    /// <summary>
    ///  aaTimeRangePicker.aaTimeRangePicker
    /// </summary>
    /// 
    [
    ProgId("ElleLix.HistClient.UI.aaTimeRangePicker"),       
    ClassInterface(ClassInterfaceType.None),
    ToolboxBitmap(typeof(ElleLix.HistClient.UI.aaTimeRangePicker), "Images.aaHistClientTimeRangePicker.bmp"),
    GuidAttribute("BF39993C-38C0-4b1e-870B-691D80AC1100"),
    ComSourceInterfaces(typeof(ITimeRangePickerEvents)),
    ComVisible(true),
    PermissionSet(SecurityAction.Demand, Name = "Execution")
    ]
    public class aaTimeRangePicker : System.Windows.Forms.UserControl, ITimeRangePickerInterface, ICOMDisposable, ObjectSafety.IObjectSafety
    {
        #region Declarations
       
        private System.Windows.Forms.DateTimePicker dateTimeEnd;
        private System.Windows.Forms.DateTimePicker dateTimeStart;
        private System.Windows.Forms.ErrorProvider dateRangeErrorProvider;
        ///<summary>
        ///Required designer variable.
        ///</summary>

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Panel pnlContainer;
        private System.Windows.Forms.PictureBox pbTimeZone;
        private System.Windows.Forms.Panel panelCustom;
        private System.Windows.Forms.TextBox txtStartOffset;
        private System.Windows.Forms.TextBox txtEndOffset;
        private aaTimeOffsetControl timeOffsetAbsolute;
        private System.Windows.Forms.Panel panelDateTimeStart;
        private System.Windows.Forms.Panel panelTimeOffsetAbsolute;
        private System.Windows.Forms.Panel panelDateTimeEnd;

        private bool m_fireEvent;
        private ElleLix.HistClient.Util.aaTimeZone m_timeZone;
        private TimeSpan m_timeOffset = System.TimeSpan.Zero;
        private System.DateTime m_referenceTimeUTC;

        // member variables used when timerangepicker is in absolute date mode
        private aaDateModeEnumeration m_dateMode;     
        private bool m_CalculatedValueForTheFirstTime;
        private bool m_UserEnteredValueForTheFirstTime;
        private aaTimeRangePickerControlsEnumeration m_LastModifiedControl;
        private aaTimeRangePickerControlsEnumeration m_LastCalculatedControl;
      
        private long m_DurationMS;

        private long dstAppliedCounter = 0;
        private bool dstApplied = true;

        private aaTrendModeEnumerationInternal m_TrendMode;
        
        private bool m_bEndTimeControlError;
        private bool m_bStartTimeControlError;
        private bool m_bEndOffsetControlError;
        private bool m_bStartOffsetControlError;

        aaTimeRangePickerControlsEnumeration m_CurrentlyModifiedControl = aaTimeRangePickerControlsEnumeration.EndTimeControl;

        // member variables used when timerangepicker is in relative date mode
        private TimeSpan m_OriginalTimeOffsetInRelativeMode = System.TimeSpan.Zero;
        private System.DateTime m_OriginalStartTimeInRelativeMode;
        private System.DateTime m_OriginalEndTimeInRelativeMode;
      
        private aaUpdateToCurrentTimeState m_UpdateToCurrentTimeState;

        private bool m_bFocusInStartTime;
        private bool m_bFocusInEndTime;
        private bool m_bFocusInTimeOffsetControl;
        private System.Drawing.Color m_panelDefaultBackColor;

        System.TimeSpan m_validTimeOffset = System.TimeSpan.Zero;

        private DateTime m_validStartTime;
        private DateTime m_validEndTime;

        private DateTime m_StartTimeOnEnter;
        private DateTime m_EndTimeOnEnter;
        private DateTime m_StartTimeOnFireEvent;
        private DateTime m_EndTimeOnFireEvent;
        private static ElleLix.HistClient.Util.aaLocalizer s_localizer;

        private string m_StartOffsetText;
        private string m_EndOffsetText;

        private aaTimeRangeEnumeration m_enumDuration = aaTimeRangeEnumeration.Last5Minutes;

        bool m_bSelectedOneMonthInTimeOffset;
        bool m_bSelectedThreeMonthsInTimeOffset;
        bool m_bSettingCustomDurationUTC = false;

        // Holds a reference to the control that was highlighted, when enter is pressed in a control.
        aaTimeRangePickerControlsEnumeration m_HighlightedControl;

        #endregion Declarations

        #region C'tor

        /// <summary>
        ///  Constructor
        /// </summary>
        [System.Security.Permissions.SecurityPermission(
           System.Security.Permissions.SecurityAction.Assert, ControlThread = true)]
        public aaTimeRangePicker()
        {
            // Aligns the UI culture with the formatting culture so localized strings and the date
            // pickers' formatting follow the same culture.
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            InitializeComponent();
            
                // The below code is to call the settor function after the control is created
                // The code below must be here because the settor for Value is evoked before the control is created.
            dateTimeEnd.Value = dateTimeEnd.Value;
            // Handlers are detached while the designer defaults are seeded, so writing the pickers
            // below does not run the recalculation and event logic on a half-built control.
            dateTimeEnd.ValueChanged -= new System.EventHandler(dateTimeEnd_ValueChanged);
            dateTimeStart.ValueChanged -= new System.EventHandler(dateTimeStart_ValueChanged);
            timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(timeOffsetAbsolute_ResolutionChanged);
            m_validEndTime = dateTimeEnd.Value;
            // The offset control's designer default is 300000 ms, so the first range shown is the
            // five minutes ending at the picker's initial value.
            m_validTimeOffset = timeOffsetAbsolute.ResolutionInTimeSpan;
            m_validStartTime = m_validEndTime - m_validTimeOffset;
            // End is written before start so the pair is never briefly inverted against the cached
            // valid values.
            dateTimeEnd.Value = m_validEndTime;
            dateTimeStart.Value = m_validStartTime;
            // Handlers are reattached only after all three cached values agree with what the
            // controls display.
            dateTimeEnd.ValueChanged += new System.EventHandler(dateTimeEnd_ValueChanged);
            dateTimeStart.ValueChanged += new System.EventHandler(dateTimeStart_ValueChanged);
            timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(timeOffsetAbsolute_ResolutionChanged);

            // This enables the transparent behavior of the control
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = System.Drawing.Color.Transparent;

            m_timeZone = new ElleLix.HistClient.Util.aaTimeZoneList().LocalTimeZone;
            m_referenceTimeUTC = DateTime.UtcNow;

            // Call the setter function of the Duration property because this is the default range when the 
            // control is first loaded.
            this.Duration = aaTimeRangeEnumeration.Last5Minutes;
            // 300000 ms is 5 minutes, matching the Last5Minutes default above and the designer
            // Resolution of the offset control.
            m_DurationMS = 300000;
            this.Format = aaFormatUtilities.NominalDateTimeFormat;

            // Make transparent background for the image
            Bitmap imgTimezone = pbTimeZone.Image as Bitmap;
            if(imgTimezone != null)
            {
                imgTimezone.MakeTransparent();
            }
            
            // The offset text boxes share the pickers' bounds because the two date modes show one
            // or the other in the same place.
            txtStartOffset.Bounds = dateTimeStart.Bounds;
            txtEndOffset.Bounds = dateTimeEnd.Bounds;

            // stop firing events.
            m_fireEvent = false;

            // Default back color of panels the panel.
            m_panelDefaultBackColor = panelDateTimeStart.BackColor;
        }

        #endregion C'tor

        #region LocalizationHandlder
        static aaTimeRangePicker()
        {
           // Resolved once per type; every instance reads its messages from this shared localizer.
           s_localizer = ElleLix.HistClient.Util.aaLocalizer.GetLocalizer("ElleLix.HistClient.UI.TimeRangePickerLocalization");
        }
        #endregion LocalizationHandlder
        #region ICOMDisposable Members

        void ICOMDisposable.COMDispose()
        {
            this.Dispose(true);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
           if (disposing)
           {
              try
              {
                 // Subscribers are cleared first so no event reaches a host while the child
                 // controls are being torn down.
                 OnDateRangeChanged = null;
                 OnChange = null;
                 EnteredTimeRangePicker = null;
                 LeftTimeRangePicker = null;
                 ResetUpdateToCurrentTimeButtonState = null;
                 SetUpdateToCurrentTimeButtonState = null;

                 dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
                 dateTimeEnd.Leave -= new System.EventHandler(this.dateTimeEnd_Leave);
                 dateTimeEnd.DropDown -= new System.EventHandler(this.dateTimeEnd_DropDownShown);
                 dateTimeEnd.KeyUp -= new System.Windows.Forms.KeyEventHandler(this.dateTimeEnd_KeyUp);
                 dateTimeEnd.KeyPress -= new System.Windows.Forms.KeyPressEventHandler(this.dateTimeEnd_KeyPress);
                 dateTimeEnd.Enter -= new System.EventHandler(this.dateTimeEnd_Enter);
                 dateTimeEnd.KeyDown -= new System.Windows.Forms.KeyEventHandler(this.dateTimeEnd_KeyDown);
                 dateTimeEnd.Dispose();

                 dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
                 dateTimeStart.Leave -= new System.EventHandler(this.dateTimeStart_Leave);
                 dateTimeStart.DropDown -= new System.EventHandler(this.dateTimeStart_DropDownShown);
                 dateTimeStart.KeyUp -= new System.Windows.Forms.KeyEventHandler(this.dateTimeStart_KeyUp);
                 dateTimeStart.KeyPress -= new System.Windows.Forms.KeyPressEventHandler(this.dateTimeStart_KeyPress);
                 dateTimeStart.Enter -= new System.EventHandler(this.dateTimeStart_Enter);
                 dateTimeStart.KeyDown -= new System.Windows.Forms.KeyEventHandler(this.dateTimeStart_KeyDown);
                 dateTimeStart.Dispose();

                 txtEndOffset.KeyDown -= new System.Windows.Forms.KeyEventHandler(this.txtEndOffset_KeyDown);
                 txtEndOffset.Leave -= new System.EventHandler(this.txtEndOffset_Leave);
                 txtEndOffset.KeyUp -= new System.Windows.Forms.KeyEventHandler(this.txtEndOffset_KeyUp);
                 txtEndOffset.Enter -= new System.EventHandler(this.txtEndOffset_Enter);
                 txtEndOffset.Dispose();


                 timeOffsetAbsolute.EnteredTimeOffsetControl -= new aaTimeOffsetControl.EnteredTimeOffsetControlDelegate(this.timeOffsetAbsolute_EnteredTimeOffsetControl);
                 timeOffsetAbsolute.LeftTimeOffsetControl -= new aaTimeOffsetControl.LeftTimeOffsetControlDelegate(this.timeOffsetAbsolute_LeftTimeOffsetControl);
                 timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
                 timeOffsetAbsolute.EnteredTimeOffsetControl -= new aaTimeOffsetControl.EnteredTimeOffsetControlDelegate(this.timeOffsetAbsolute_EnteredTimeOffsetControl);
                 timeOffsetAbsolute.Dispose();


                 txtStartOffset.KeyDown -= new System.Windows.Forms.KeyEventHandler(this.txtStartOffset_KeyDown);
                 txtStartOffset.Leave -= new System.EventHandler(this.txtStartOffset_Leave);
                 txtStartOffset.KeyUp -= new System.Windows.Forms.KeyEventHandler(this.txtStartOffset_KeyUp);
                 txtStartOffset.Enter -= new System.EventHandler(this.txtStartOffset_Enter);
                 txtStartOffset.Dispose();
              }
              catch (Exception ex)
              {
                 // Failures while unhooking are only logged, so the components container and base
                 // disposal still run.
                 Logger.LogWarning("Error in Disposing = " + ex.ToString());
              }

              if (components != null)
              {
                 components.Dispose();
              }
           }
           
           base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
           this.components = new System.ComponentModel.Container();
           System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(aaTimeRangePicker));
           this.dateTimeEnd = new System.Windows.Forms.DateTimePicker();
           this.dateTimeStart = new System.Windows.Forms.DateTimePicker();
           this.dateRangeErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
           this.pnlContainer = new System.Windows.Forms.Panel();
           this.pbTimeZone = new System.Windows.Forms.PictureBox();
           this.panelCustom = new System.Windows.Forms.Panel();
           this.panelDateTimeEnd = new System.Windows.Forms.Panel();
           this.txtEndOffset = new System.Windows.Forms.TextBox();
           this.panelTimeOffsetAbsolute = new System.Windows.Forms.Panel();
           this.timeOffsetAbsolute = new aaTimeOffsetControl(this.m_dateMode);
           this.panelDateTimeStart = new System.Windows.Forms.Panel();
           this.txtStartOffset = new System.Windows.Forms.TextBox();
           this.toolTip = new System.Windows.Forms.ToolTip(this.components);
           ((System.ComponentModel.ISupportInitialize)(this.dateRangeErrorProvider)).BeginInit();
           this.pnlContainer.SuspendLayout();
           ((System.ComponentModel.ISupportInitialize)(this.pbTimeZone)).BeginInit();
           this.panelCustom.SuspendLayout();
           this.panelDateTimeEnd.SuspendLayout();
           this.panelTimeOffsetAbsolute.SuspendLayout();
           this.panelDateTimeStart.SuspendLayout();
           this.SuspendLayout();
           // 
           // dateTimeEnd
           // 
           resources.ApplyResources(this.dateTimeEnd, "dateTimeEnd");
           this.dateTimeEnd.Name = "dateTimeEnd";
           this.dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
           this.dateTimeEnd.Leave += new System.EventHandler(this.dateTimeEnd_Leave);
           this.dateTimeEnd.DropDown += new System.EventHandler(this.dateTimeEnd_DropDownShown);
           this.dateTimeEnd.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dateTimeEnd_KeyUp);
           this.dateTimeEnd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.dateTimeEnd_KeyPress);
           this.dateTimeEnd.Enter += new System.EventHandler(this.dateTimeEnd_Enter);
           this.dateTimeEnd.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dateTimeEnd_KeyDown);
           // 
           // dateTimeStart
           // 
           resources.ApplyResources(this.dateTimeStart, "dateTimeStart");
           this.dateTimeStart.Name = "dateTimeStart";
           this.dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
           this.dateTimeStart.Leave += new System.EventHandler(this.dateTimeStart_Leave);
           this.dateTimeStart.DropDown += new System.EventHandler(this.dateTimeStart_DropDownShown);
           this.dateTimeStart.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dateTimeStart_KeyUp);
           this.dateTimeStart.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.dateTimeStart_KeyPress);
           this.dateTimeStart.Enter += new System.EventHandler(this.dateTimeStart_Enter);
           this.dateTimeStart.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dateTimeStart_KeyDown);
           // 
           // dateRangeErrorProvider
           // 
           this.dateRangeErrorProvider.ContainerControl = this;
           resources.ApplyResources(this.dateRangeErrorProvider, "dateRangeErrorProvider");
           // 
           // pnlContainer
           // 
           this.pnlContainer.BackColor = System.Drawing.Color.Transparent;
           this.pnlContainer.Controls.Add(this.pbTimeZone);
           this.dateRangeErrorProvider.SetIconAlignment(this.pnlContainer, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("pnlContainer.IconAlignment"))));
           resources.ApplyResources(this.pnlContainer, "pnlContainer");
           this.pnlContainer.Name = "pnlContainer";
           // 
           // pbTimeZone
           // 
           this.pbTimeZone.BackColor = System.Drawing.Color.Transparent;
           resources.ApplyResources(this.pbTimeZone, "pbTimeZone");
           this.pbTimeZone.Name = "pbTimeZone";
           this.pbTimeZone.TabStop = false;
           // 
           // panelCustom
           // 
           this.panelCustom.BackColor = System.Drawing.Color.Transparent;
           this.panelCustom.Controls.Add(this.panelDateTimeEnd);
           this.panelCustom.Controls.Add(this.panelTimeOffsetAbsolute);
           this.panelCustom.Controls.Add(this.panelDateTimeStart);
           this.panelCustom.Controls.Add(this.pnlContainer);
           resources.ApplyResources(this.panelCustom, "panelCustom");
           this.panelCustom.Name = "panelCustom";
           // 
           // panelDateTimeEnd
           // 
           this.panelDateTimeEnd.Controls.Add(this.txtEndOffset);
           this.panelDateTimeEnd.Controls.Add(this.dateTimeEnd);
           resources.ApplyResources(this.panelDateTimeEnd, "panelDateTimeEnd");
           this.panelDateTimeEnd.Name = "panelDateTimeEnd";
           // 
           // txtEndOffset
           // 
           resources.ApplyResources(this.txtEndOffset, "txtEndOffset");
           this.txtEndOffset.Name = "txtEndOffset";
           this.txtEndOffset.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtEndOffset_KeyDown);
           this.txtEndOffset.Leave += new System.EventHandler(this.txtEndOffset_Leave);
           this.txtEndOffset.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtEndOffset_KeyUp);
           this.txtEndOffset.Enter += new System.EventHandler(this.txtEndOffset_Enter);
           // 
           // panelTimeOffsetAbsolute
           // 
           this.panelTimeOffsetAbsolute.Controls.Add(this.timeOffsetAbsolute);
           resources.ApplyResources(this.panelTimeOffsetAbsolute, "panelTimeOffsetAbsolute");
           this.panelTimeOffsetAbsolute.Name = "panelTimeOffsetAbsolute";
           // 
           // timeOffsetAbsolute
           // 
           this.timeOffsetAbsolute.DisplayMember = "Description";
           resources.ApplyResources(this.timeOffsetAbsolute, "timeOffsetAbsolute");
           this.timeOffsetAbsolute.Name = "timeOffsetAbsolute";
           this.timeOffsetAbsolute.Resolution = 300000;
           this.timeOffsetAbsolute.ResolutionInTimeSpan = System.TimeSpan.Parse("00:05:00");
           this.timeOffsetAbsolute.ValueMember = "Duration";
           this.timeOffsetAbsolute.EnteredTimeOffsetControl += new aaTimeOffsetControl.EnteredTimeOffsetControlDelegate(this.timeOffsetAbsolute_EnteredTimeOffsetControl);
           this.timeOffsetAbsolute.LeftTimeOffsetControl += new aaTimeOffsetControl.LeftTimeOffsetControlDelegate(this.timeOffsetAbsolute_LeftTimeOffsetControl);
           // 
           // panelDateTimeStart
           // 
           this.panelDateTimeStart.Controls.Add(this.txtStartOffset);
           this.panelDateTimeStart.Controls.Add(this.dateTimeStart);
           resources.ApplyResources(this.panelDateTimeStart, "panelDateTimeStart");
           this.panelDateTimeStart.Name = "panelDateTimeStart";
           // 
           // txtStartOffset
           // 
           resources.ApplyResources(this.txtStartOffset, "txtStartOffset");
           this.txtStartOffset.Name = "txtStartOffset";
           this.txtStartOffset.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtStartOffset_KeyDown);
           this.txtStartOffset.Leave += new System.EventHandler(this.txtStartOffset_Leave);
           this.txtStartOffset.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtStartOffset_KeyUp);
           this.txtStartOffset.Enter += new System.EventHandler(this.txtStartOffset_Enter);
           // 
           // aaTimeRangePicker
           // 
           this.BackColor = System.Drawing.SystemColors.Control;
           this.Controls.Add(this.panelCustom);
           resources.ApplyResources(this, "$this");
           this.Name = "aaTimeRangePicker";
           ((System.ComponentModel.ISupportInitialize)(this.dateRangeErrorProvider)).EndInit();
           this.pnlContainer.ResumeLayout(false);
           ((System.ComponentModel.ISupportInitialize)(this.pbTimeZone)).EndInit();
           this.panelCustom.ResumeLayout(false);
           this.panelDateTimeEnd.ResumeLayout(false);
           this.panelDateTimeEnd.PerformLayout();
           this.panelTimeOffsetAbsolute.ResumeLayout(false);
           this.panelDateTimeStart.ResumeLayout(false);
           this.panelDateTimeStart.PerformLayout();
           this.ResumeLayout(false);

        }
        #endregion


        #region TimeRangePicker Control Properties

        /// <summary>
        /// Gets the date format used in the control.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Format
        {
            get { return dateTimeStart.CustomFormat; }
            set 
            {
                // Format must be Custom or the CustomFormat string set on the next line is ignored
                // by DateTimePicker.
                dateTimeEnd.Format = dateTimeStart.Format = DateTimePickerFormat.Custom;
                dateTimeStart.CustomFormat = dateTimeEnd.CustomFormat = value; 
            }
        }

        /// <summary>
        /// Gets/Sets the duration Property of the TimeRangePicker control.
        /// Value will be stored in ock files only when the datemode is relative
        /// </summary>
        /// <value> 
        /// Duration is one of the values specified through the aaTimeRangeEnumeration 
        /// enumeration, which includes (are not limited to) Custom, Today, Yesterday,
        /// LastHour, LastDay etc.
        /// </value>
        private aaTimeRangeEnumeration Duration
        {
            get { return m_enumDuration; }
            set { m_enumDuration = value; }
        }

        /// <summary>
        /// This queries the Absolute Date Mode Property
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public aaDateModeEnumeration DateMode
        {
            get
            {
                return m_dateMode;
            }
            set
            {
                // only if this is a change
                if (value != this.DateMode)
                {
                    if (value == aaDateModeEnumeration.Absolute)
                    {
                        // Set absolute date mode
                        SetAbsoluteDateMode();
                    }
                    else if (aaDateModeEnumeration.Relative == value)
                    {
                        // get the new duration of the start and end times
                        aaTimeRangeEnumeration duration = GetPredefinedDurationForTimeSpan(this.timeOffsetAbsolute.ResolutionInTimeSpan);

                        // set the relative date mode.
                        SetRelativeDateMode(this.TimeZone.ToUtc(this.StartDate), duration, true);
                    }
                }

            }
        }

        /// <summary>
        /// This can be queried anytime; if the mode is absolute, it will always return absolute
        /// </summary>
        public aaTimeRangeEnumeration RelativeDuration
        {
            get
            {
                return this.Duration;
            }
        }

        /// <summary>
        /// This property can be queried anytime; the time picker can be in absolute mode now, but when it 
        /// is saved; it will return relative mode and the control will be in relative mode the next time 
        /// the clients are loaded.
        /// This is because starting v4.0, time ranges with relative mode are stored rather than 
        /// time ranges with absolute mode.
        /// </summary>
        internal bool IsAbsoluteDateMode
        {
            get
            {
                return (m_dateMode == aaDateModeEnumeration.Absolute);
            }
        }


        /// <summary>
        /// Get the is the relative date Mode. 
        /// </summary>
        internal bool IsRelativeDateMode
        {
            get
            {
                return (aaDateModeEnumeration.Relative == m_dateMode);
            }
        }


        /// <summary>
        /// Get the Reference Time UTC.
        /// </summary>
        public System.DateTime ReferenceTimeUTC
        {
            get { return m_referenceTimeUTC; }
        }

        /// <summary>
        /// Gets/Sets the TimeZone property of the TimeRangePicker control.
        /// Value will be displayed in the Startdate,Enddate & TimerangePicker control.
        /// </summary>
        /// <value> 
        /// TimeZone using object aaTimeZone.
        /// </value>
        public ElleLix.HistClient.Util.aaTimeZone TimeZone
        {
            get { return m_timeZone; }
            set
            {
                System.DateTime temp_startTimeUtc;
                System.DateTime temp_endTimeUtc;

                // Range and duration are read in the old zone before m_timeZone changes, so they
                // can be reapplied as the same UTC instants.
                aaTimeRangeEnumeration temp_Duration = this.Duration;
                this.GetStartAndEndTimesUTC(out temp_startTimeUtc, out temp_endTimeUtc);

                // check to make sure we have valid times. If we don't have valid times set to 
                // the time picker to its default value. This can happen when our time picker has
                // 04/02/2006 01:59 and 04/02/2006 02:55 and changing to a timezone than then causes
                // these to be invalid.
                if (!IsRangeValid(temp_startTimeUtc, temp_endTimeUtc))
                {
                    // set the time picker to its default value
                    this.RefreshTimes(false);

                    // get the new values from the time picker
                    temp_startTimeUtc = this.TimeZone.ToUtc(m_validStartTime);
                    temp_endTimeUtc = this.TimeZone.ToUtc(m_validEndTime);
                }

                // The zone is swapped only after both UTC instants have been captured; converting
                // back uses the new zone.
                m_timeZone = value;

                // Redraw is suspended so the pickers do not repaint in between the start and end
                // updates.
                aaUtilities.EnableRedraw(this.Handle, false);
                
                
                // We are explicitly setting the UpdateToCurrentState to Reset so that we dont disable the update 
                // to current button on setting starttime and endtime
                // If the control is in Absolute mode or Relative mode, but the method used to set the start and end
                // times is through the public property this.RefreshTimes (), then the update to current button will be
                // enabled (from the spec; this is done because we know for sure that these times are going to be updated
                // with current real time)
                // when timezone is changed, we only want to change the settings (to correct values) and not
                // cause any changes to the mode of update to current
                aaUpdateToCurrentTimeState originalMode = this.UpdateToCurrentTimeState;
                // Reset is forced only for this call so a zone change alone does not look like a
                // move away from current time; the caller's state is restored afterwards.
                this.UpdateToCurrentTimeState = aaUpdateToCurrentTimeState.Reset;
                this.SetStartAndEndTimesUTC(temp_startTimeUtc, temp_endTimeUtc, temp_Duration);
                // reset back to the original mode
                this.UpdateToCurrentTimeState = originalMode;

                aaUtilities.EnableRedraw(this.Handle, true);
                this.Invalidate(true);


                // The time-zone icon appears only when the chosen zone is not the local one.
                pbTimeZone.Enabled = pbTimeZone.Visible = !m_timeZone.IsLocalTimeZone;
                toolTip.SetToolTip(pbTimeZone, m_timeZone.DisplayName);
                // The panel tooltip shows the zone name only while the icon is shown; otherwise it
                // is cleared.
                toolTip.SetToolTip(panelCustom, (pbTimeZone.Enabled) ? m_timeZone.DisplayName : String.Empty);
            }
        }


        /// <summary>
        /// Gets or Sets the TimeOffset value of the TimeRangePicker. 
        /// This will be used internally to calculate the current time.
        /// Can be used to simulate lastdate in History, by providing a value of
        /// real lastdate - historytime.
        /// </summary>
        /// <value> 
        /// TimeOffset of type Timespan struct defined in the .Net framework 
        /// </value>
        /// <remarks>
        /// The TimeOffset can be negative, in which case the current time is 
        /// earlier than the time on the system.
        /// </remarks>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.TimeSpan TimeOffset
        {
            get { return m_timeOffset; }
            set
            {
                // Storing the offset does not move the displayed range; it takes effect at the
                // next calculation of the current time.
                if (m_timeOffset != value)
                {
                    // store the offset
                    m_timeOffset = value;
                }
            }
        }


        /// <summary>
        /// Gets or Sets the Panel Orientation.
        /// This will be used in Webpart to set the Top-Bottom or Left-Right arrangement of panels.
        /// </summary>
        /// <value> 
        /// true to position panels vertically (Top - Bottom)
        /// false to position panels horizontally (Left - Right)
        /// </value>
        /// <remarks>
        /// Initially, this orientation will be Top - Bottom, hence Height will be > Width
        /// </remarks>
        public bool WebPanelOrientation
        {
            get
            {
                // Vertical: panels are arranged one below the other
                return ((this.panelDateTimeStart.Height * 2) < this.panelCustom.Height);
            }
            set
            {
                // Only the vertical layout is applied; setting false leaves the layout as it is.
                if (value)     // Orient Vertically
                {
                    // Height accounted for : Height of date control + Height of time offset control + Height of date control + padding between controls
                    this.panelCustom.Height = panelDateTimeStart.Height + panelTimeOffsetAbsolute.Height + panelDateTimeEnd.Height + 10;

                    // Top-Left position: Left and Top properties are relative to Parent's top-left corner coordinates
                    panelDateTimeEnd.Left = panelTimeOffsetAbsolute.Left = panelDateTimeStart.Left = this.panelDateTimeStart.Left;
                    panelTimeOffsetAbsolute.Top = this.panelDateTimeStart.Bottom;
                    panelDateTimeEnd.Top = pnlContainer.Top = this.panelTimeOffsetAbsolute.Bottom;
                    // The time-zone icon sits 15 pixels to the right of the end panel; the control
                    // width below adds the same 15.
                    pnlContainer.Left = this.panelDateTimeEnd.Right + 15;

                    // reset position of this control to accommodate any height/width changes
                    this.panelCustom.Location = new System.Drawing.Point(this.panelDateTimeStart.Left, this.panelDateTimeStart.Top);

                    // change the Height of the Custom control and Width depending on the orientation
                    this.Height = this.panelCustom.Height;
                    this.Width = this.panelDateTimeEnd.Width + pnlContainer.Width + 15;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the duration. This property is kept for backward compatibility to support 331 secure module
        /// Use the Duration  property which actually contains the value of the duration.
        /// </summary>
        /// <value> 
        /// Duration is one of the values specified through the aaTimeRangeEnumeration 
        /// enumeration, which includes (are not limited to) Custom, Today, Yesterday,
        /// LastHour, LastDay etc.
        /// </value>
        public aaTimeRangeEnumeration TimeDuration
        {
            get { return this.Duration; }
            set
            {
                // Undefined values and Custom are ignored silently; there is no error and no
                // event.
                if( 
                    Enum.IsDefined(typeof(aaTimeRangeEnumeration),value)
                    && !(aaTimeRangeEnumeration.Custom == value)
                    )        
                {
                    int duration = (int) value;
                    // The current picker values are passed only as a base; for predefined
                    // durations the range is recomputed from them or from now.
                    SetStartAndEndTimes(dateTimeStart.Value, dateTimeEnd.Value, duration);
                }
            }
        }

        public long DurationMS
        {
            get 
            { 
                // Always derived from the offset control, so the value cached in m_DurationMS is
                // refreshed on every read.
                TimeSpan span = timeOffsetAbsolute.ResolutionInTimeSpan;
                m_DurationMS = (long)span.TotalMilliseconds;
                return m_DurationMS; 
            }
            set
            {
                m_DurationMS = value;
                TimeSpan duration = new TimeSpan(m_DurationMS * System.TimeSpan.TicksPerMillisecond);

                System.DateTime TempEndTime = this.dateTimeEnd.Value;
                // The end time is kept and the start is moved back by the new span.
                System.DateTime TempStartTime = TempEndTime.Subtract(duration);

                // The span is mapped to a predefined duration first, so SetStartAndEndTimes takes
                // the predefined branch when one matches.
                this.Duration = GetPredefinedDurationForTimeSpan(duration);

                SetStartAndEndTimes(TempStartTime, TempEndTime, this.Duration);   
            }
        }

        /// <summary>
        /// Gets the StartDate of displayed time range.
        /// </summary>
        public System.DateTime StartDate
        {
            get
            {
                System.DateTime startTime, endTime;
                GetStartAndEndTimes(out startTime, out endTime);
                return startTime;
            }
        }

        /// <summary>
        /// Gets the StartDate of displayed time range this property returns the time in UTC format.
        /// </summary>
        public System.DateTime StartDateUTC
        {
            get
            {
                System.DateTime startTimeUtc, endTimeUtc;
                GetStartAndEndTimesUTC(out startTimeUtc, out endTimeUtc);
                return startTimeUtc;
            }
        }

        /// <summary>
        /// Gets the EndDate of displayed time range.
        /// </summary>
        public System.DateTime EndDate
        {
            get
            {
                System.DateTime startTime, endTime;
                GetStartAndEndTimes(out startTime, out endTime);
                return endTime;
            }
        }

        /// <summary>
        /// Gets the EndDate of displayed time range this property returns the time in UTC format.
        /// </summary>
        public System.DateTime EndDateUTC
        {
            get
            {
                System.DateTime startTimeUtc, endTimeUtc;
                GetStartAndEndTimesUTC(out startTimeUtc, out endTimeUtc);
                return endTimeUtc;
            }
        }

        /// <summary>
        /// Gets/Sets the trendmode of the time range picker control.
        /// </summary>
        /// <value> 
        /// TrendMode follows the enumeration specified in aaHistorianTrendMode
        /// Currently supported trend modes are 
        /// * aaHistorianTrendMode.Forward
        /// * aaHistorianTrendMode.Backward
        /// * aaHistorianTrendMode.Compression
        /// * aaHistorianTrendMode.Extremes
        /// </value>
        /// <remarks> 
        /// This property is only used if the values of the dates are to be displayed in UTC
        /// format; since there is this issue about the trend mode; where with compression and extremes,
        /// the displayed start and end date may be different from the UTC start and end date; which seems as if there 
        /// there is some kind of corruption in the UTC time calculation. 
        /// It is the opposite though; with compression and extremes; the start date used to be rounded on to the 
        /// index before (or after; depending on the trend mode) with forward and back calcs; hence to show exact UTC
        /// date time; we will always pass aaHistorianTrendMode.Forward as the trend mode to this control.
        /// </remarks>
        public int TrendMode
        {
            get { return (int)m_TrendMode; }
            set { m_TrendMode = (aaTrendModeEnumerationInternal)value; }
        }

        /// <summary>
        /// Control date change events using this Flag.
        /// </summary>
        public bool FireDateChangeEvent
        {
            set { m_fireEvent = value; }
        }

        /// <summary>
        /// To enable/disable the start and end time controls.
        /// </summary>
        public bool EnableOrDisableStartAndEndTimeControls
        {
            set
            {
                dateTimeStart.Enabled = value;
                dateTimeEnd.Enabled = value;
            }
        }

        /// <summary>
        /// Set the UpdateToCurrentTime state.
        /// </summary>
        public aaUpdateToCurrentTimeState UpdateToCurrentTimeState
        {
           get { return m_UpdateToCurrentTimeState; }
           set { m_UpdateToCurrentTimeState = value; }
        }

        /// <summary>
        /// Get the StartDateControl
        /// </summary>
        public System.Windows.Forms.DateTimePicker StartDateControl
        {
           get { return dateTimeStart; }
        }

        /// <summary>
        /// Get the EndDateControl
        /// </summary>
        public System.Windows.Forms.DateTimePicker EndDateControl
        {
           get { return dateTimeEnd; }
        }

        #endregion

        #region TimeRangePickerControlInterfaceMethods

        /// <summary>
        /// Get start and end times of theTimeRangePicker Control
        /// </summary>
        public aaTimeRangeEnumeration GetStartAndEndTimes(out System.DateTime startTime, out System.DateTime endTime)
        {
            // Returns the cached valid range, not the raw picker values, so an invalid entry still
            // being edited is never reported.
            startTime = m_validStartTime;
            endTime = m_validEndTime;

            return Duration;
        }

        /// <summary>
        /// Set start and end times of theTimeRangePicker Control
        /// </summary>
        public bool SetStartAndEndTimes(System.DateTime startTime, System.DateTime endTime, aaTimeRangeEnumeration duration)
        {
            // Values outside the enumeration are rejected with no change and false returned; valid
            // values return true even when a branch changes nothing.
            bool bValidEnumeration = System.Enum.IsDefined(typeof(aaTimeRangeEnumeration), duration);
            if (true == bValidEnumeration)
            {
                if (aaTimeRangeEnumeration.Custom == duration)
                {
                   // An inverted custom range is ignored without an error message; equal start and
                   // end are accepted.
                   if (IsRangeValid(startTime, endTime))
                   {
                      // All three handlers are detached so writing the controls below does not
                      // re-enter the recalculation logic.
                      dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
                      dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
                      timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
                      m_validEndTime = endTime;
                      m_validStartTime = startTime;
                      m_validTimeOffset = m_validEndTime - m_validStartTime;

                      // m_bSettingCustomDurationUTC is true only inside
                      // SetStartAndEndTimeUTCForCustomDuration; there the span is kept and the
                      // range is moved to end at the current time.
                      if (m_bSettingCustomDurationUTC == true)
                      {
                          m_validEndTime = this.TimeZone.FromUtc(CalcTimeUtcNow());
                          this.m_validStartTime = this.m_validEndTime - this.m_validTimeOffset;               
                      }
                      
                      if (!m_fireEvent)
                      {
                          // An event is forced only when the new range differs from what the
                          // pickers show; a caller that already enabled events keeps them enabled.
                          if ((dateTimeEnd.Value != m_validEndTime) || (dateTimeStart.Value != m_validStartTime))
                          {
                              m_fireEvent = true;
                          }
                      }
                      
                      // The offset control is written before the pickers so its span already
                      // matches when the handlers are reattached.
                      timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
                      dateTimeEnd.Value = m_validEndTime;
                      dateTimeStart.Value = m_validStartTime;
                      this.Duration = duration;
                      m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;

                      if (IsRelativeDateMode)
                      {
                          // TextChanged is detached so rewriting the offset boxes does not parse
                          // them back as user input.
                          txtStartOffset.TextChanged -= new System.EventHandler(this.StartOffset_TextChanged);
                          txtEndOffset.TextChanged -= new System.EventHandler(this.EndOffset_TextChanged);
                          SetTimeOffsets();
                          txtStartOffset.TextChanged += new System.EventHandler(this.StartOffset_TextChanged);
                          txtEndOffset.TextChanged += new System.EventHandler(this.EndOffset_TextChanged);
                      }

                      dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
                      dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
                      timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);

                      // Reset the UpdateToCurrentTime button only when Datemode is Absolute 
                      // in webparts UI we don't need to reset UpdateToCurrentTime button
                      // when update to current time is set
                      if (m_bSettingCustomDurationUTC == false)
                      {
                          this.FireResetUpdateToCurrentTimeButtonState();
                      } 

                      if (m_fireEvent)
                      {
                          FireDateRangeChangeEvent();
                      }
                   }
                }
                else

                if ((duration >= aaTimeRangeEnumeration.LastMinute) && (duration <= aaTimeRangeEnumeration.Last3Months))     // This is a predefined relative duration value
                {
                    dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
                    dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
                    timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);

                    // Check if this range needs to be overwritten with current real time
                    if (aaUpdateToCurrentTimeState.Set == UpdateToCurrentTimeState)
                    {
                        m_validEndTime = this.TimeZone.FromUtc(CalcTimeUtcNow());

                        // this is done because 'AddMonths' is not connected to a timespan that amounts to one month
                        // in ticks which makes date calculations weird
                        if (aaTimeRangeEnumeration.LastMonth == duration)
                        {
                            m_validStartTime = m_validEndTime.AddMonths(-1);
                            m_validTimeOffset = m_validEndTime.Subtract(m_validStartTime);
                        }
                        else if (aaTimeRangeEnumeration.Last3Months == duration)
                        {
                            m_validStartTime = m_validEndTime.AddMonths(-3);
                            m_validTimeOffset = m_validEndTime.Subtract(m_validStartTime);
                        }
                        else
                        {
                            // The other durations have a fixed span, for example 5 minutes for
                            // Last5Minutes.
                            m_validTimeOffset = GetPredefinedTimeSpanForDuration(duration);
                            m_validStartTime = m_validEndTime - m_validTimeOffset;
                        }

                        if (!m_fireEvent)
                        {
                            if ((dateTimeEnd.Value != m_validEndTime) || (dateTimeStart.Value != m_validStartTime))
                            {
                                m_fireEvent = true;
                            }
                        }

                        timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
                        dateTimeEnd.Value = m_validEndTime;
                        dateTimeStart.Value = m_validStartTime;                      
                    }
                    else
                    {
                        // Without update-to-current the caller's end is kept and the start is
                        // derived from the duration.
                        m_validEndTime = endTime;

                        // this is done because 'AddMonths' is not connected to a timespan that amounts to one month
                        // in ticks which makes date calculations weird
                        if (aaTimeRangeEnumeration.LastMonth == duration)
                        {
                            m_validStartTime = m_validEndTime.AddMonths(-1);
                            m_validTimeOffset = m_validEndTime.Subtract(m_validStartTime);
                        }
                        else if (aaTimeRangeEnumeration.Last3Months == duration)
                        {
                            m_validStartTime = m_validEndTime.AddMonths(-3);
                            m_validTimeOffset = m_validEndTime.Subtract(m_validStartTime);
                        }
                        else
                        {
                            m_validTimeOffset = GetPredefinedTimeSpanForDuration(duration);
                            m_validStartTime = m_validEndTime - m_validTimeOffset;
                        }
                        
                        if (!m_fireEvent)
                        {
                            if ((dateTimeEnd.Value != m_validEndTime) || (dateTimeStart.Value != m_validStartTime))
                            {
                                m_fireEvent = true;
                            }
                        }

                        timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
                        dateTimeEnd.Value = m_validEndTime;
                        dateTimeStart.Value = m_validStartTime;
                    }
                    
                    this.Duration = duration; 
                    this.m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;

                    if (IsRelativeDateMode)
                    {
                       txtStartOffset.TextChanged -= new System.EventHandler(this.StartOffset_TextChanged);
                       txtEndOffset.TextChanged -= new System.EventHandler(this.EndOffset_TextChanged);
                       SetTimeOffsets();
                       txtStartOffset.TextChanged += new System.EventHandler(this.StartOffset_TextChanged);
                       txtEndOffset.TextChanged += new System.EventHandler(this.EndOffset_TextChanged);
                    }
                    
                    dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
                    dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
                    timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
                    if (m_fireEvent)
                    {
                        FireDateRangeChangeEvent();
                    }
                }
                else

                if ((duration >= aaTimeRangeEnumeration.OneMinute) && (duration <= aaTimeRangeEnumeration.ThreeMonths))     // This is a predefined duration counted back from the current time
                {
                    dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
                    dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
                    timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);

                    m_validEndTime = this.TimeZone.FromUtc(CalcTimeUtcNow());

                    // this is done because 'AddMonths' is not connected to a timespan that amounts to one month
                    // in ticks which makes date calculations weird
                    if (aaTimeRangeEnumeration.OneMonth == duration)
                    {
                        m_validStartTime = m_validEndTime.AddMonths(-1);
                        m_validTimeOffset = m_validEndTime.Subtract(m_validStartTime);
                    }
                    else if (aaTimeRangeEnumeration.ThreeMonths == duration)
                    {
                        m_validStartTime = m_validEndTime.AddMonths(-3);
                        m_validTimeOffset = m_validEndTime.Subtract(m_validStartTime);
                    }
                    else
                    {
                        m_validTimeOffset = GetPredefinedTimeSpanForDuration(duration);
                        m_validStartTime = m_validEndTime - m_validTimeOffset;
                    }

                    if (!m_fireEvent)
                    {
                        if ((dateTimeEnd.Value != m_validEndTime) || (dateTimeStart.Value != m_validStartTime))
                        {
                            m_fireEvent = true;
                        }
                    }

                    timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
                    dateTimeEnd.Value = m_validEndTime;
                    dateTimeStart.Value = m_validStartTime;

                    this.Duration = duration;
                    this.m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;

                    if (IsRelativeDateMode)
                    {
                       txtStartOffset.TextChanged -= new System.EventHandler(this.StartOffset_TextChanged);
                       txtEndOffset.TextChanged -= new System.EventHandler(this.EndOffset_TextChanged);
                       SetTimeOffsets();
                       txtStartOffset.TextChanged += new System.EventHandler(this.StartOffset_TextChanged);
                       txtEndOffset.TextChanged += new System.EventHandler(this.EndOffset_TextChanged);
                    }

                    dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
                    dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
                    timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);

                    // These ranges end at now, so hosts are told to set the update-to-current
                    // button.
                    FireSetUpdateToCurrentTimeButtonState();

                    if (m_fireEvent)
                    {
                        FireDateRangeChangeEvent();
                    }
                }
                else

                if ((aaTimeRangeEnumeration.Yesterday <= duration) && (aaTimeRangeEnumeration.CurrentHour >= duration)) // This is one of the newly added predefined ranges
                {
                    if (IsRelativeDateMode == false)
                    {
                        System.DateTime temp_start = m_validStartTime;
                        System.DateTime temp_end = m_validEndTime;
                        
                        this.HandleAdditionalRangesInOffsetControl(duration);
                        
                        // The range event fires only when the calendar alignment actually moved
                        // the start or the end.
                        if ((m_validStartTime != temp_start) || (m_validEndTime != temp_end))
                        {
                            FireDateRangeChangeEvent();
                        }
                    }
                }

                else 

                // This is the change to the offset when the control is in relative date mode;
                // In this case, we have some constant time offsets stored; and need to set the
                // start and end time to that as well as the offset control and keep the duration hardcoded 
                // to CustomDuration.
                if (aaTimeRangeEnumeration.CustomDuration == duration)
                                 {
                                    // CustomDuration restores the range saved when relative mode
                                    // was entered; in absolute mode it does nothing.
                                    if (IsAbsoluteDateMode == false)
                                    {
                                       txtStartOffset.TextChanged -= new System.EventHandler(this.StartOffset_TextChanged);
                                       txtEndOffset.TextChanged -= new System.EventHandler(this.EndOffset_TextChanged);
                                       timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);

                                       // The flag is raised before the restore because the
                                       // comparison needs the values that are about to be
                                       // overwritten.
                                       if ((m_validStartTime != m_OriginalStartTimeInRelativeMode) || (m_validEndTime != m_OriginalEndTimeInRelativeMode))
                                       {
                                          m_fireEvent = true;
                                       }

                                       m_validStartTime = m_OriginalStartTimeInRelativeMode;
                                       m_validEndTime = m_OriginalEndTimeInRelativeMode;
                                       m_validTimeOffset = timeOffsetAbsolute.ResolutionInTimeSpan = m_OriginalTimeOffsetInRelativeMode;

                                       SetTimeOffsets();
                                       this.Duration = duration;

                                       if (m_fireEvent)
                                           FireDateRangeChangeEvent();

                                       txtStartOffset.TextChanged += new System.EventHandler(this.StartOffset_TextChanged);
                                       txtEndOffset.TextChanged += new System.EventHandler(this.EndOffset_TextChanged);
                                       timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
                                    }
                                 }
            }
            // Returns whether the duration value was defined, not whether the range changed.
            return bValidEnumeration;
        }

        /// <summary>
        /// Set the start and end times of the TimeRangePicker control to the value stored.
        /// Use this function as this function does not overload with the same name; but with a
        /// different type of parameter; hence making it possible to call SetStartAndEndTimes with
        /// start time; end time and value
        /// </summary>
        public bool SetStartAndEndTimes(System.DateTime startTime, System.DateTime endTime, int duration)    
        {
            try
            {
                // An integer duration outside the enumeration still casts; the typed overload then
                // rejects it and returns false.
                return (this.SetStartAndEndTimes(startTime, endTime, (aaTimeRangeEnumeration)duration));
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into false, so COM callers get a result
                // instead of an exception.
                Logger.LogError("Error setting start and end Times: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Set the start and end times of the TimeRangePicker control to the value stored.
        /// Use this function as this function does not overload with the same name; but with a
        /// different type of parameter; hence making it possible to call SetStartAndEndTimes with
        /// start time; end time and value
        /// </summary>
        public void RefreshTimes(bool bFireEvent)
        {
            dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
            dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
            timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);

            // Set Start and End times
            m_validEndTime = this.TimeZone.FromUtc(CalcTimeUtcNow());
            m_validTimeOffset = timeOffsetAbsolute.ResolutionInTimeSpan;
            m_validStartTime = m_validEndTime - m_validTimeOffset;

            // Store the values in these variables
            dateTimeEnd.Value = m_validEndTime;
            dateTimeStart.Value = m_validStartTime;
            // The duration is derived from the span again, so a predefined label survives a
            // refresh only when its span still matches.
            Duration = this.GetPredefinedDurationForTimeSpan(timeOffsetAbsolute.ResolutionInTimeSpan);
            m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;

            if (IsRelativeDateMode)
            {
               txtStartOffset.TextChanged -= new System.EventHandler(this.StartOffset_TextChanged);
               txtEndOffset.TextChanged -= new System.EventHandler(this.EndOffset_TextChanged);
               SetTimeOffsets();
               txtStartOffset.TextChanged += new System.EventHandler(this.StartOffset_TextChanged);
               txtEndOffset.TextChanged += new System.EventHandler(this.EndOffset_TextChanged);
            }

            dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
            dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
            timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);


            if (bFireEvent)
            {
                // The error icon is cleared only when an event is fired; a silent refresh leaves
                // any message in place.
                dateRangeErrorProvider.SetError(pnlContainer, "");
                FireDateRangeChangeEvent();
            }

            // Refresh the update to current button so that some state for the button is set
            // this is done so that DateRangeCompleted gets fired only when the button state has been set as well.
            FireSetUpdateToCurrentTimeButtonState();
        }

        /// <summary>
        /// Gets the TimeSpan of the TimeRange of type timespan should one of the 
        /// enum values defined in aaTimeRangeEnumeration be specified.
        /// </summary>
        public static System.TimeSpan TimeSpan(aaTimeRangeEnumeration duration)
        {
            // Delegates to the offset control so both use one table mapping durations to spans.
            return aaTimeOffsetControl.TimeSpan(duration);
        }

        /// <summary>
        /// Gets the text description of TimeRange defined by the enum duration.
        /// </summary>
        public static string GetDescription(aaTimeRangeEnumeration duration)
        {
            return aaTimeOffsetControl.GetDescription(duration);
        }

        /// <summary>
        /// Get's the description of relative representation of the duration
        /// </summary>
        public static string GetRelativeDescription(aaTimeRangeEnumeration duration)
        {
            // return the same as the absolute description as we have removed support for
            // storing the relative mode representation in aaTimeControl.
            return aaTimeOffsetControl.GetDescription(duration);
        }


        /// <summary>
        /// Get the display start and end times with displayed time zone in UTC time format.
        /// </summary>
        public aaTimeRangeEnumeration GetStartAndEndTimesUTC(out System.DateTime startTimeUtc, out System.DateTime endTimeUtc)
        {
            System.DateTime startTime, endTime;

            GetStartAndEndTimes(out startTime, out endTime);

            // convert the start time and end time to UTC based on the timezone
            startTimeUtc = TimeZone.ToUtc (startTime);
            // Conversion uses the currently selected zone, so the result changes when TimeZone
            // changes.
            endTimeUtc = TimeZone.ToUtc (endTime);

            return Duration;
        }

        /// <summary>
        /// Set the start and end times of the TimeRangePicker control with times in UTC format.
        /// Use this function as this function does not overload with the same name; but with a
        /// different type of parameter; hence making it possible to call SetStartAndEndTimes with
        /// start time; end time and value
        /// </summary>
        public bool SetStartAndEndTimesUTC(System.DateTime startTimeUtc, System.DateTime endTimeUtc, int duration)  
        {
            try
            {
                // Check if valid enumeration.
               if(System.Enum.IsDefined(typeof(aaTimeRangeEnumeration),duration))
               {
                   return  SetStartAndEndTimesUTC(startTimeUtc, endTimeUtc, (aaTimeRangeEnumeration)duration);
               }
               else
               {
                   Logger.LogWarning("Value specified for duration does not exist in the enumeration.");
               }
            }
            catch (ArgumentNullException ex)
            {
                Logger.LogError("Error setting start and end Times in UTC format: " + ex.ToString());
            }
            catch (ArgumentException ex)
            {
                Logger.LogError("Error setting start and end Times in UTC format: " + ex.ToString());
            }
            catch (System.InvalidOperationException ex)
            {
                Logger.LogError("Error setting start and end Times in UTC format: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Set the start and end times of the TimeRangePicker control with times in UTC format.
        /// Use this function as this function does not overload with the same name; but with a
        /// different type of parameter; hence making it possible to call SetStartAndEndTimesUTC with
        /// start time; end time and value
        /// </summary>
        public bool SetStartAndEndTimesUTC(System.DateTime startTimeUTC, System.DateTime endTimeUTC, aaTimeRangeEnumeration duration)
        {
           // UTC input is converted into the selected zone because the pickers and the cached
           // range hold zone-local times.
           return SetStartAndEndTimes(TimeZone.FromUtc(startTimeUTC), TimeZone.FromUtc(endTimeUTC), duration);
        }

        /// <summary>
        /// Set the start and end times of the TimeRangePicker control with times in UTC format.
        /// This function is a private function used to handle setting the UTC time; when the timezone
        /// is changed; and there was an existing time with custom setting (not one of the present aaTimeRangeEnumeration).
        /// Use this function as this function does not overload with the same name; but with a
        /// different type of parameter; hence making it possible to call SetStartAndEndTimesUTC with
        /// start time; end time and value.
        /// </summary>
        public bool SetStartAndEndTimeUTCForCustomDuration(System.DateTime startTimeUTC, System.DateTime endTimeUTC, aaTimeRangeEnumeration duration)
        {
            // The flag is cleared right after the call; if that call throws, it stays set for
            // later calls.
            m_bSettingCustomDurationUTC = true;
            bool flag = SetStartAndEndTimes(TimeZone.FromUtc(startTimeUTC), TimeZone.FromUtc(endTimeUTC), duration);
            m_bSettingCustomDurationUTC = false;
            return flag;
        }

        /// <summary>
        /// Set the start and end times of the TimeRangePicker control with times in UTC format and 
        /// do so without firing any events. Please also note that this is a private API and should
        /// not be used by csharp developers.
        /// </summary>
        public bool SetStartAndEndTimesUTCWithoutFiringEvents(System.DateTime startTimeUTC, System.DateTime endTimeUTC, aaTimeRangeEnumeration duration)
        {
            // Both UTC times are converted to local times before the zero-length check below.
            System.DateTime temp_startTime = TimeZone.FromUtc(startTimeUTC);
            System.DateTime temp_endTime = TimeZone.FromUtc(endTimeUTC);

            // This check must be moved to a time range validator later on when everything is ok.
            // if start time and end time are the same then subtract the duration (this is a specific use case for TP)
            System.TimeSpan temp_offset = temp_endTime.Subtract(temp_startTime);
            // Equal start and end means no span was supplied, so the last known duration is
            // applied; with m_DurationMS = 300000 an end of 10:00 gives a start of 09:55.
            if (temp_offset == System.TimeSpan.Zero)
            {
                temp_startTime = temp_endTime.AddMilliseconds(-m_DurationMS);

                // dstApplied starts true; while it stays true only a counter is kept and the end
                // is left where it is.
                if (dstApplied == true)
                {
                    dstAppliedCounter = dstAppliedCounter + 1;
                }
                else
                {
                    temp_endTime = temp_endTime.AddMilliseconds(m_DurationMS);
                    temp_startTime = temp_endTime.AddMilliseconds(-m_DurationMS);
                }
            }
            else
            {
                // A non-zero span after at least one zero-span call clears dstApplied, so later
                // zero-span calls take the branch that moves the end.
                if (dstAppliedCounter > 0)
                {
                    dstApplied = false;
                }
            }
            // This check must be moved to a time range validator later on when everything is ok.

            if (IsRangeValid(temp_startTime, temp_endTime))
            {
                dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
                dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
                timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
                m_validEndTime = temp_endTime;
                dateTimeEnd.Value = m_validEndTime;

                m_validStartTime = temp_startTime;
                dateTimeStart.Value = m_validStartTime;

                m_validTimeOffset = m_validEndTime - m_validStartTime;
                timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
                // The duration is derived from the span, so an exact predefined span keeps its
                // predefined label.
                Duration = this.GetPredefinedDurationForTimeSpan(timeOffsetAbsolute.ResolutionInTimeSpan);
                m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;

                if (IsRelativeDateMode)
                {
                    txtStartOffset.TextChanged -= new System.EventHandler(this.StartOffset_TextChanged);
                    txtEndOffset.TextChanged -= new System.EventHandler(this.EndOffset_TextChanged);
                    SetTimeOffsets();
                    txtStartOffset.TextChanged += new System.EventHandler(this.StartOffset_TextChanged);
                    txtEndOffset.TextChanged += new System.EventHandler(this.EndOffset_TextChanged);
                }

                dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
                dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
                timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
                // No range event and no button event are raised on this path; callers needing
                // notification must trigger it themselves.
                return true;
            }

            return false;
        }

        /// <summary>
        /// The Relative Date mode in which the TimeRangePicker is in.
        /// In this mode the TimeRangePicker control
        /// Start time is a time offset from the current time or reference time.
        /// End time is 0
        /// </summary>
        public void SetRelativeDateMode(System.DateTime referenceTimeUTC, aaTimeRangeEnumeration duration, bool switchFromAbsoluteMode)
        {
           // When switching from absolute mode the range stays as it is; only the mode and the
           // reference time change.
           if (switchFromAbsoluteMode)
           {
              // In this case; when the timepicker was switching from absolute mode to relative; we don't want it to change
              // the values of the start time and end time but only switch the date mode to relative
              m_dateMode = aaDateModeEnumeration.Relative;
              m_referenceTimeUTC = referenceTimeUTC;

              // When switching to relative mode, if the time range was one of the standard predefined range; the time offset 
              // control displayed will have its initial settings; or if the time offset displayed was "custom" time descrition;
              // it also displayed the same date ; hence this property needed to be saved when switching from the absolute date mode
              // so that it can be reset to the same value when the date mode gets changed.
              System.TimeSpan tempTimeOffset = this.timeOffsetAbsolute.ResolutionInTimeSpan;

              this.timeOffsetAbsolute.DateModeChangedInTimeRangePicker(this.m_dateMode);
              this.timeOffsetAbsolute.ResolutionInTimeSpan = tempTimeOffset;
              this.Duration = duration;
              this.m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;
           }
           else
           {
              dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
              dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
              timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);

              m_dateMode = aaDateModeEnumeration.Relative;
              m_referenceTimeUTC = referenceTimeUTC;

              // Outside a switch the offset comes from the duration table and the current start is
              // kept; the end is moved to start plus offset.
              System.TimeSpan duration_Timespan = GetPredefinedTimeSpanForDuration(duration);
              this.timeOffsetAbsolute.DateModeChangedInTimeRangePicker(m_dateMode);
              m_validTimeOffset = duration_Timespan;

              // The start is not recalculated, so the range shifts to begin at the previously
              // valid start.
              m_validEndTime = m_validStartTime.Add(m_validTimeOffset);
              dateTimeEnd.Value = m_validEndTime;

              this.timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;

              dateTimeStart.Value = m_validStartTime;

              this.Duration = duration;
              this.m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;

              dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
              dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
              timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);

              if (m_fireEvent)
              {
                 FireDateRangeChangeEvent();
              }
           }

           // Now change he offset text boxes to have the new text offset displayed (if you are switching from absolute it would not be displayed in time offset text boxes.
           txtStartOffset.TextChanged -= new System.EventHandler(this.StartOffset_TextChanged);
           txtEndOffset.TextChanged -= new System.EventHandler(this.EndOffset_TextChanged);
           SetTimeOffsets();
           txtStartOffset.TextChanged += new System.EventHandler(this.StartOffset_TextChanged);
           txtEndOffset.TextChanged += new System.EventHandler(this.EndOffset_TextChanged);

           // Change date mode display
           txtStartOffset.Visible = txtEndOffset.Visible = true;
           dateTimeStart.Visible = dateTimeEnd.Visible = false;


           // Save the initial start, end and offset to restore when user selects CustomDuration and these values were changed
           // in the offset text boxes.
           m_OriginalStartTimeInRelativeMode = m_validStartTime;
           m_OriginalEndTimeInRelativeMode = m_validEndTime;
           m_OriginalTimeOffsetInRelativeMode = m_validTimeOffset;
       
        }

        /// <summary>
        /// Set the mode of the TimeRangePicker to Absolute
        /// In this mode the TimeRangePicker control
        /// Start time is a start date chosen by the user
        /// End time is an end date chosen by the user
        /// </summary>
        public void SetAbsoluteDateMode()
        {
           m_dateMode = aaDateModeEnumeration.Absolute;
           // Same save and restore around the mode change as in SetRelativeDateMode, so the span
           // survives the switch.
           System.TimeSpan tempTimeOffset = this.timeOffsetAbsolute.ResolutionInTimeSpan;
           this.timeOffsetAbsolute.DateModeChangedInTimeRangePicker(m_dateMode);
           this.timeOffsetAbsolute.ResolutionInTimeSpan = tempTimeOffset;

           // change date mode display
           dateTimeStart.Visible = dateTimeEnd.Visible = true;
           txtStartOffset.Visible = txtEndOffset.Visible = false;            
        }

        /// <summary>
        /// Get the parts of time offset control displayed in date ;; hours:minutes:seconds using a colon-separated time format
        /// </summary>
        public void GetPartsOfTimeOffsetControl(out string dd, out string hh, out string mi, out string ss, out string ms)
        {
            this.timeOffsetAbsolute.GetPartsOfTimeOffsetControl(out dd, out hh, out mi, out ss, out ms);
        }
       
        /// <summary>
        /// Get the values of the time range picker from which the new start, end and offset calculations can be done
        /// in the absolute as well as relative date mode; this function is called from WebParts.
        /// </summary>
        public void GetTimeRangePickerControlValues(out System.DateTime startTime, out System.TimeSpan timeOffset, out System.DateTime endTime)
        {
            // Pending edits in the focused field are committed first, as if Enter had been
            // pressed, so the values returned include what the user typed.
            if (m_bFocusInStartTime == true)
            {
                if (this.DateMode == aaDateModeEnumeration.Absolute)
                {
                    HelperFunctionToHandleEnterKeyInAbsoluteMode(aaTimeRangePickerControlsEnumeration.StartTimeControl);
                }
                else
                {
                    HelperFunctionToHandleEnterKeyInRelativeMode();
                }
            }
            else if (m_bFocusInEndTime == true)
            {
                if (this.DateMode == aaDateModeEnumeration.Absolute)
                {
                    HelperFunctionToHandleEnterKeyInAbsoluteMode(aaTimeRangePickerControlsEnumeration.EndTimeControl);
                }
                else
                {
                    HelperFunctionToHandleEnterKeyInRelativeMode();
                }
            }
            else if (m_bFocusInTimeOffsetControl == true)
            {
                timeOffsetAbsolute.HelperFunctionToHandleEnterKey();
            }
           
            // Returns the cached valid values; an edit that failed validation leaves the previous
            // range.
            startTime = m_validStartTime;
            timeOffset = m_validTimeOffset;
            endTime = m_validEndTime;
        }

        /// <summary>
        /// Hidden from COM because its argument type is not exposed there; COM clients use
        /// OnChange.
        /// </summary>
        [ComVisible(false)]
        public delegate void DateRangeChangedDelegate(object source, aaDateRangeChangedArgs args);
        
        [ComVisible(true)]
        public delegate void OnChangeDelegate();
        
        public delegate void EnteredTimeRangePickerDelegate();
       
        public delegate void LeftTimeRangePickerDelegate();
        
        public delegate void ResetUpdateToCurrentTimeButtonStateDelegate();
       
        public delegate void SetUpdateToCurrentTimeButtonStateDelegate();

        public event DateRangeChangedDelegate OnDateRangeChanged;
        public event OnChangeDelegate OnChange;
        public event EnteredTimeRangePickerDelegate EnteredTimeRangePicker;
        public event LeftTimeRangePickerDelegate LeftTimeRangePicker;
        public event ResetUpdateToCurrentTimeButtonStateDelegate ResetUpdateToCurrentTimeButtonState;
        public event SetUpdateToCurrentTimeButtonStateDelegate SetUpdateToCurrentTimeButtonState;


        #endregion


       #region Control Related Event Handlers
        private void StartOffset_TextChanged(object sender, System.EventArgs e)
        {
            HandleStartOffsetChangeInRelativeMode();
        }

        private void EndOffset_TextChanged(object sender, System.EventArgs e)
        {
            HandleEndOffsetChangeInRelativeMode();
        }

        /// <summary>
        /// Return commits the edit and forces an event even if none was pending.
        /// </summary>
        private void dateTimeStart_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (!m_fireEvent)
                {
                    m_fireEvent = true;
                }
                HelperFunctionToHandleEnterKeyInAbsoluteMode(aaTimeRangePickerControlsEnumeration.StartTimeControl);
                e.Handled = true;
            }
        }

        private void dateTimeStart_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
        }

        private void dateTimeStart_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
        }

        private void dateTimeStart_Leave(object sender, System.EventArgs e)
        {
            // Leaving cancels any pending event request; HandleStartValueChange fires what is
            // needed itself.
            m_fireEvent = false;
            // Detached so the commit below does not also run through the ValueChanged path.
            dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
            
            // change date and time only if date and time has changed.
            if (this.m_validStartTime != this.dateTimeStart.Value)
            {
                HandleStartValueChange();
            }
            
            dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
            m_bFocusInStartTime = false;

            // ResetUpdateToCurrentTimeButtonState and SetUpdateToCurrentTimeButtonState
            // and firing of DateRange changed events are now taken care of in the
            // HandleStartValueChange function.
        }

        private void dateTimeStart_ValueChanged(object sender, System.EventArgs e)
        {
            // While the picker has focus each keystroke would change the value; the change is
            // handled on Enter or Leave instead.
            if(m_bFocusInStartTime == true)
                return;

           // Returning early on equal values stops the recursion when the picker is written back
           // to the cached value.
           if (m_validStartTime == dateTimeStart.Value)
              return;
            
            bool bRefresh = false;
            // A change arriving while another field has focus comes from a recalculation; the
            // field that was derived is highlighted.
            if (m_bFocusInTimeOffsetControl)
            {
                HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.EndTimeControl);
            }
            else if (m_bFocusInEndTime)
            {
                HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.TimeOffsetControl);
            }

            // In relative mode picker changes are not recalculated here; the offset text boxes
            // drive the range.
            if (m_dateMode == aaDateModeEnumeration.Absolute)
            {
                dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
                dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
                timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);

                // change date and time only if date and time has changed.
                bRefresh = HandleStartValueChange();

                dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
                dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
                timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
            }

            // Non-short-circuit &; both are plain bools, so the result equals &&.
            if (m_fireEvent & bRefresh)
            {
                FireDateRangeChangeEvent();
            }
        }

        /// <summary>
        /// Opening the calendar counts as user interaction, so the next committed change raises an
        /// event.
        /// </summary>
        private void dateTimeStart_DropDownShown(object sender, System.EventArgs e)
        {
          if (!m_fireEvent)
          {
              m_fireEvent = true;
          }
        }

        private void dateTimeEnd_DropDownShown(object sender, System.EventArgs e)
        {
           if (!m_fireEvent)
           {
               m_fireEvent = true;
           }
        }

        private void dateTimeEnd_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (!m_fireEvent)
                {
                    m_fireEvent = true;
                }
                HelperFunctionToHandleEnterKeyInAbsoluteMode(aaTimeRangePickerControlsEnumeration.EndTimeControl);
                e.Handled = true;
            }
        }

        private void dateTimeEnd_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {        }

        private void dateTimeEnd_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {        }

        private void dateTimeEnd_Leave(object sender, System.EventArgs e)
        {
            m_fireEvent = false;
            dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);

            // change date and time only if date and time has changed.
            if (this.m_validEndTime != this.dateTimeEnd.Value)
            {
                HandleEndValueChange();
            }
            
            dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
            m_bFocusInEndTime = false;

            // Reset the update to current time button and selected start and end date are confirmed when date 
            // focus is moved for end time leave and Enter key is pressed 
            // this is because we don't know the changed end time gets set to update to current 
            // button in the trend until dateRange change completes event is fired.
            // ResetUpdateToCurrentTimeButtonState and SetUpdateToCurrentTimeButtonState
            // and firing of DateRange changed events are now taken care of in the
            // HandleEndValueChange function.
        }

        private void dateTimeEnd_ValueChanged(object sender, System.EventArgs e)
        {
            if (m_bFocusInEndTime == true)
                return;

            if (m_validEndTime == dateTimeEnd.Value)
                return;

            bool bRefresh = false;
            if (m_bFocusInTimeOffsetControl)
            {
                HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.StartTimeControl);
            }
            else if (m_bFocusInStartTime)
            {
                HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.TimeOffsetControl);
            }

            if (m_dateMode == aaDateModeEnumeration.Absolute)
            {
                dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
                dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
                timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);

                bRefresh = HandleEndValueChange();

                dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
                dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
                timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
            }

            if (m_fireEvent & bRefresh)
            {
                FireDateRangeChangeEvent();
            }
        }

        private void txtEndOffset_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
           // Enter in an offset box re-parses both boxes together, because validity depends on
           // their order.
           if (e.KeyValue == (int)Keys.Enter)
           {
              HelperFunctionToHandleEnterKeyInRelativeMode(); 
              e.Handled = true;
           }
        }

        /// <summary>
        /// TextChanged stays detached while typing so partial text is not parsed; Leave reattaches
        /// it.
        /// </summary>
        private void txtEndOffset_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            txtEndOffset.TextChanged -= new System.EventHandler(this.EndOffset_TextChanged);
        }

        private void txtEndOffset_Leave(object sender, System.EventArgs e)
        {
            // Removing before adding keeps exactly one subscription, whether or not KeyDown had
            // removed it.
            txtEndOffset.TextChanged -= new System.EventHandler(this.EndOffset_TextChanged);
            txtEndOffset.TextChanged += new System.EventHandler(this.EndOffset_TextChanged);

            // Only text that differs from the value captured on Enter is parsed again.
            if (m_EndOffsetText != txtEndOffset.Text)
            {
                HandleEndOffsetChangeInRelativeMode();
            }

            m_bFocusInEndTime = false;
        }

         private void txtStartOffset_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyValue == (int)Keys.Enter)
            {
                HelperFunctionToHandleEnterKeyInRelativeMode(); 
                e.Handled = true;
            }
        }

        private void txtStartOffset_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            txtStartOffset.TextChanged -= new System.EventHandler(this.StartOffset_TextChanged);
        }

        private void txtStartOffset_Leave(object sender, System.EventArgs e)
        {
            txtStartOffset.TextChanged -= new System.EventHandler(this.StartOffset_TextChanged);
            txtStartOffset.TextChanged += new System.EventHandler(this.StartOffset_TextChanged);

            if (m_StartOffsetText != txtStartOffset.Text)
            {
                HandleStartOffsetChangeInRelativeMode();
            }
  
            m_bFocusInStartTime = false;
        }

        private void timeOffsetAbsolute_ResolutionChanged(aaTimeRangeEnumeration selectedDuration, bool fireEvent)
        {
            // The month flags record that the next calculation must use AddMonths; they are
            // cleared at the end of this handler.
            if (selectedDuration == aaTimeRangeEnumeration.LastMonth)
            {
                m_bSelectedOneMonthInTimeOffset = true;
            }

            if (selectedDuration == aaTimeRangeEnumeration.Last3Months)
           {
                m_bSelectedThreeMonthsInTimeOffset = true;
            }
            // CustomDuration undoes user edits by restoring the range saved when relative mode was
            // entered.
            if (selectedDuration == aaTimeRangeEnumeration.CustomDuration)
            {
                txtStartOffset.TextChanged -= new System.EventHandler(this.StartOffset_TextChanged);
                txtEndOffset.TextChanged -= new System.EventHandler(this.EndOffset_TextChanged);
                timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);

                m_validStartTime = m_OriginalStartTimeInRelativeMode;
                m_validEndTime = m_OriginalEndTimeInRelativeMode;
                m_validTimeOffset = timeOffsetAbsolute.ResolutionInTimeSpan = m_OriginalTimeOffsetInRelativeMode;

                SetTimeOffsets();

                txtStartOffset.TextChanged += new System.EventHandler(this.StartOffset_TextChanged);
                txtEndOffset.TextChanged += new System.EventHandler(this.EndOffset_TextChanged);
                timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
                FireResetUpdateToCurrentTimeButtonState();
            }
            else
            {
                // When we switch a duration for the first time, then after the first time; if the selected
                // duration (ResolutionInTimeSpan) is the same as the ResolutionInTimeSpan stored in the old values;
                // then we do not need to recalculate the ranges.
                // also if the last user selected time was timeSpan; then the new selected time would also be timeSpan; in that
                // case we want to check if any of the textboxes have been modified before we set the CalculatedValueForTheFirstTime
                if ((m_validTimeOffset != timeOffsetAbsolute.ResolutionInTimeSpan) || fireEvent)
                {
                    // When the trend is live and update to current time is set, the range is recalculated
                    // from the current time
                    if (m_TrendMode == aaTrendModeEnumerationInternal.Live && UpdateToCurrentTimeState == aaUpdateToCurrentTimeState.Set &&
                        selectedDuration != aaTimeRangeEnumeration.PreviousHour && selectedDuration != aaTimeRangeEnumeration.Yesterday)
                    {
                        // CurrentDay and CurrentHour start at a calendar boundary and cannot be
                        // derived from a fixed span.
                        if (selectedDuration == aaTimeRangeEnumeration.CurrentDay || selectedDuration == aaTimeRangeEnumeration.CurrentHour)
                        {
                            HandleAdditionalRangesInOffsetControl(selectedDuration);
                        }
                        else
                        {
                            dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
                            dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
                            m_validEndTime = this.TimeZone.FromUtc(CalcTimeUtcNow());
                            dateTimeEnd.Value = m_validEndTime;
                            // this is done because 'AddMonths' is not connected to a timespan that amounts to one month
                            // in ticks which makes date calculations weird
                            if (m_bSelectedOneMonthInTimeOffset)
                            {
                                m_validStartTime = m_validEndTime.AddMonths(-1);
                                m_validTimeOffset = m_validEndTime.Subtract(m_validStartTime);

                                timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
                                dateTimeStart.Value = m_validStartTime;
                            }
                            else if (m_bSelectedThreeMonthsInTimeOffset)
                            {
                                m_validStartTime = m_validEndTime.AddMonths(-3);
                                m_validTimeOffset = m_validEndTime.Subtract(m_validStartTime);

                                timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
                                dateTimeStart.Value = m_validStartTime;
                            }
                            else
                            {
                                m_validTimeOffset = timeOffsetAbsolute.ResolutionInTimeSpan;
                                m_validStartTime = m_validEndTime - m_validTimeOffset;
                                dateTimeStart.Value = m_validStartTime;
                            }
                            m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;

                            if (IsRelativeDateMode)
                            {
                                txtStartOffset.TextChanged -= new System.EventHandler(this.StartOffset_TextChanged);
                                txtEndOffset.TextChanged -= new System.EventHandler(this.EndOffset_TextChanged);
                                SetTimeOffsets();
                                txtStartOffset.TextChanged += new System.EventHandler(this.StartOffset_TextChanged);
                                txtEndOffset.TextChanged += new System.EventHandler(this.EndOffset_TextChanged);
                            }
                            dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
                            dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
                        }
                        // After a live re-anchor the offset counts as edited, the end as the
                        // user's previous field, and the start as the derived one, so later edits
                        // keep the end.
                        m_CurrentlyModifiedControl = aaTimeRangePickerControlsEnumeration.TimeOffsetControl;
                        m_LastModifiedControl = aaTimeRangePickerControlsEnumeration.EndTimeControl;
                        m_LastCalculatedControl = aaTimeRangePickerControlsEnumeration.StartTimeControl;
                    }
                    else if (aaDateModeEnumeration.Absolute == m_dateMode)
                    {
                        // In absolute mode fixed spans are recalculated from the user's last
                        // edits; the calendar-aligned ranges are computed from now.
                        if (
                                (aaTimeRangeEnumeration.CurrentDay != selectedDuration) && (aaTimeRangeEnumeration.CurrentHour != selectedDuration) &&
                                (aaTimeRangeEnumeration.Yesterday != selectedDuration) && (aaTimeRangeEnumeration.PreviousHour != selectedDuration)
                            )
                        {
                            HandleResolutionChangeInAbsoluteMode();
                        }
                        else
                        {
                            m_LastModifiedControl = m_CurrentlyModifiedControl;
                            m_CurrentlyModifiedControl = aaTimeRangePickerControlsEnumeration.TimeOffsetControl;

                            // The derived field becomes the one the user did not touch last, as in
                            // the ordinary recalculation.
                            if (m_LastModifiedControl == aaTimeRangePickerControlsEnumeration.EndTimeControl)
                            {
                                m_LastCalculatedControl = aaTimeRangePickerControlsEnumeration.StartTimeControl;
                            }
                            else if (m_LastModifiedControl == aaTimeRangePickerControlsEnumeration.StartTimeControl)
                            {
                                m_LastCalculatedControl = aaTimeRangePickerControlsEnumeration.EndTimeControl;
                            }
                            this.HandleAdditionalRangesInOffsetControl(selectedDuration);
                        }
                    }
                    else
                    {
                        HandleResolutionChangeInRelativeMode();
                    }
                }
            }


            // In the case of Custom Duration; do not change the duration (anyway this is handled above);
            // in the case of any other duration; calcultate what duration it corresponds to 
            if ((aaTimeRangeEnumeration.CustomDuration != selectedDuration) &&
                 (aaTimeRangeEnumeration.Yesterday != selectedDuration) &&
                 (aaTimeRangeEnumeration.CurrentDay != selectedDuration) &&
                 (aaTimeRangeEnumeration.PreviousHour != selectedDuration) &&
                 (aaTimeRangeEnumeration.CurrentHour != selectedDuration) &&
                 (aaTimeRangeEnumeration.LastMonth != selectedDuration) &&
                 (aaTimeRangeEnumeration.Last3Months != selectedDuration))
            {
                Duration = GetPredefinedDurationForTimeSpan(timeOffsetAbsolute.ResolutionInTimeSpan);
            }
            else
            {
                if (m_TrendMode == aaTrendModeEnumerationInternal.Live)
                {
                    // Yesterday and PreviousHour end in the past, so a live trend must leave
                    // update-to-current.
                    if (selectedDuration == aaTimeRangeEnumeration.Yesterday || selectedDuration == aaTimeRangeEnumeration.PreviousHour)
                    {
                        this.FireResetUpdateToCurrentTimeButtonState();
                    }
                }
                Duration = selectedDuration;
            }

            // Now that the duration has been set here, we we should inform that the duration has changed; in the rare case where
            // the start/end time do not change; but because of the predefined durations; the user senses a change in the bottom slider and the duration
            // hence we need to fire the OnDateRangeChangeEvent
            if (fireEvent)
            {
                FireDateRangeChangeEvent();
            }

            // Cleared after every call so a month selection cannot affect a later, unrelated
            // recalculation.
            m_bSelectedOneMonthInTimeOffset = false;
            m_bSelectedThreeMonthsInTimeOffset = false;
        }

        private void timeOffsetAbsolute_EnteredTimeOffsetControl()
        {
           m_bFocusInTimeOffsetControl = true;

           // Before any recalculation the start is highlighted as the field that will change when
           // the offset is edited.
           if (m_LastCalculatedControl == aaTimeRangePickerControlsEnumeration.None)
           {
               if(DateMode == aaDateModeEnumeration.Absolute)
               {
                    HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.StartTimeControl);
               }
               else
               {
                   HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.txtStartOffset);
               }
           }
           else
           {
               if (m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.EndTimeControl)
               {
                   HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.StartTimeControl);
               }
               else if (m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.StartTimeControl)
               {
                   HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.EndTimeControl);
               }
               else if(m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.txtEndOffset)
               {
                   HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.txtStartOffset);
               }
               else if(m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.txtStartOffset)
               {
                   HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.txtEndOffset);
               }
               else if (m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.TimeOffsetControl)
               {
                   // When the offset was edited last, the field derived last stays highlighted.
                   HighlightLastModifiedControl(m_LastCalculatedControl);
               }
           }
        }

        private void timeOffsetAbsolute_LeftTimeOffsetControl(bool valueChanged)
        {
            m_bFocusInTimeOffsetControl = false;
        }

        private void HelperFunctionToHandleEnterKeyInRelativeMode()
        {
            System.TimeSpan startOffset, endOffset;
            bool reversed;
            // reversed is set when the offsets are in the wrong order; that error can be accepted
            // below while the other box is being fixed.
            bool parseSuccess = ElleLix.HistClient.Util.aaTimeOffsetFormat.ParseTimeOffsets(txtStartOffset.Text, txtEndOffset.Text,
                out startOffset, out endOffset, out reversed);
            aaTimeRangePickerControlsEnumeration controlModified = aaTimeRangePickerControlsEnumeration.None;
            
            // if valid or invalid but the offset range has been reversed e.g. "5 minutes ago" to now
             // handle focus changed cases in following order:
            // parseSuccess = false, reversed = true, (m_bFocusInStartTime && m_HighlightedControl == aaTimeRangePickerControlsEnumeration.EndTimeControl && !m_bEndOffsetControlError )
            // parseSucess = true
            // (m_bFocusInEndTime && m_HighlightedControl == aaTimeRangePickerControlsEnumeration.StartTimeControl && !m_bStartOffsetControlError)
            // parseSuccess = false, reversed = true (m_bFocusInEndTime && m_HighlightedControl == aaTimeRangePickerControlsEnumeration.StartTimeControl && !m_bStartOffsetControlError)
            // parseSuccess = false, reversed = false; this means there is an error in the offset
            
            if(parseSuccess || (!parseSuccess && reversed!= false && 
            ((m_bFocusInStartTime && m_HighlightedControl == aaTimeRangePickerControlsEnumeration.EndTimeControl && !m_bEndOffsetControlError )
            || (m_bFocusInEndTime && m_HighlightedControl == aaTimeRangePickerControlsEnumeration.StartTimeControl && !m_bStartOffsetControlError))))
            {
                // Only the first changed box is recorded; if both changed, the end box is handled
                // on a later commit.
                if (m_StartOffsetText != txtStartOffset.Text)
                {
                    controlModified = aaTimeRangePickerControlsEnumeration.txtStartOffset;
                    m_StartOffsetText = txtStartOffset.Text;
                    m_fireEvent = true;
                }
                else if (m_EndOffsetText != txtEndOffset.Text)
                {
                    controlModified = aaTimeRangePickerControlsEnumeration.txtEndOffset;
                    m_EndOffsetText = txtEndOffset.Text;
                    m_fireEvent = true;
                }
                else if ((m_validStartTime != m_StartTimeOnFireEvent) || (m_validEndTime != m_EndTimeOnFireEvent))
                {
                    m_fireEvent = true;
                }

                dateRangeErrorProvider.SetError(this.pnlContainer, "");
                m_bEndOffsetControlError = false;
                m_bStartOffsetControlError = false;

                System.DateTime oldTempStartTime, oldTempEndTime;

                // The change is applied only when focus is in the modified box, so text changed
                // elsewhere is not reinterpreted.
                if (controlModified == aaTimeRangePickerControlsEnumeration.txtStartOffset && m_bFocusInStartTime)
                {

                    oldTempStartTime = m_validStartTime;
                    oldTempEndTime = m_validEndTime;
                    HandleStartOffsetChangeInRelativeMode();

                    if (oldTempStartTime != m_validStartTime || oldTempEndTime != m_validEndTime)
                    {
                        m_fireEvent = true;
                    }
                }
                else if (controlModified == aaTimeRangePickerControlsEnumeration.txtEndOffset && m_bFocusInEndTime)
                {
                    oldTempStartTime = m_validStartTime;
                    oldTempEndTime = m_validEndTime;
                    HandleEndOffsetChangeInRelativeMode();

                    if (oldTempStartTime != m_validStartTime || oldTempEndTime != m_validEndTime)
                    {
                        m_fireEvent = true;
                    }
                }

                if (m_fireEvent)
                {
                    FireDateRangeChangeEvent();
                }
            }
            else
            {
                string msg = "";
                if (reversed == true)
                {
                    msg = aaTimeRangePicker.s_localizer.GetString("aaTimeRangePicker_InvalidOffsetOrder");
                }
                else
                {
                    msg = aaTimeRangePicker.s_localizer.GetString("aaTimeRangePicker_InvalidOffset");
                }
                
                dateRangeErrorProvider.SetError(this.pnlContainer, msg);
            }
        }

        protected override void OnEnter(EventArgs e)
        {
           // Entering the control starts a new editing session; the first edit chooses which field
           // is derived.
           m_CalculatedValueForTheFirstTime = false;
           m_UserEnteredValueForTheFirstTime = false;
           m_LastModifiedControl = aaTimeRangePickerControlsEnumeration.None;
           m_CurrentlyModifiedControl = aaTimeRangePickerControlsEnumeration.EndTimeControl;
           // Snapshots used on leave to decide whether an update is still owed.
           m_StartTimeOnEnter = m_validStartTime;
           m_StartTimeOnFireEvent = m_validStartTime;
           m_EndTimeOnEnter = m_validEndTime;
           m_EndTimeOnFireEvent = m_validEndTime;
           FireEnteredTimeRangePickerEvent();
           // The entered event fires before the base so hosts see it before the focus events of
           // the child controls.
           base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
           m_CalculatedValueForTheFirstTime = false;
           m_UserEnteredValueForTheFirstTime = false;
           m_HighlightedControl = aaTimeRangePickerControlsEnumeration.None;
           m_LastModifiedControl = aaTimeRangePickerControlsEnumeration.None;
           m_CurrentlyModifiedControl = aaTimeRangePickerControlsEnumeration.EndTimeControl;
           m_LastCalculatedControl = aaTimeRangePickerControlsEnumeration.None;
           // Highlighting is cleared because it is meaningful only while the control has focus.
           panelTimeOffsetAbsolute.BackColor = m_panelDefaultBackColor;
           panelDateTimeStart.BackColor = m_panelDefaultBackColor;
           panelDateTimeEnd.BackColor = m_panelDefaultBackColor;
           FireLeftTimeRangePickerEvent();
           // Force a final update only when there's a pending time change that hasn't been sent already
           // Using OR here ensures an update will be sent even if only the end time changed
           if ((dateTimeStart.Value != m_StartTimeOnEnter) ||
               (dateTimeEnd.Value != m_EndTimeOnEnter) ||
               (dateTimeStart.Value != m_StartTimeOnFireEvent) ||
               (dateTimeEnd.Value != m_EndTimeOnFireEvent))
           {
               // Fire only if there are no validation errors (invalid times)
               if (!(m_bStartTimeControlError || m_bEndTimeControlError || m_bStartOffsetControlError || m_bEndOffsetControlError))
                   FireDateRangeChangeEvent();
           }

           base.OnLeave(e);
        }

        /// <summary>
        /// ProcessTab Key to move focus from where it is to the next available control
        /// </summary>
        [UIPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Window = UIPermissionWindow.AllWindows)]
        protected override bool ProcessTabKey(bool forward)
        {
            // Tab cycles start, offset and end within the control; in relative mode the offset
            // boxes take the pickers' place.
            if (m_bFocusInStartTime == true)
            {
                if (forward)
                {
                    timeOffsetAbsolute.Select();
                }
                else
                {
                    if (DateMode == aaDateModeEnumeration.Absolute)
                    {
                        dateTimeEnd.Select();
                    }
                    else
                    {
                        txtEndOffset.Select();
                    }
                }
            }
            else if (m_bFocusInEndTime == true)
            {
                if (forward)
                {
                    if (DateMode == aaDateModeEnumeration.Absolute)
                    {
                        dateTimeStart.Select();
                    }
                    else
                    {
                        txtStartOffset.Select();
                    }
                }
                else
                {
                    timeOffsetAbsolute.Select();
                }
            }
            else if (m_bFocusInTimeOffsetControl == true)
            {
                if (forward)
                {
                    if (DateMode == aaDateModeEnumeration.Absolute)
                    {
                        dateTimeEnd.Select();
                    }
                    else
                    {
                        txtEndOffset.Select();
                    }
                }
                else
                {
                    if (DateMode == aaDateModeEnumeration.Absolute)
                    {
                        dateTimeStart.Select();
                    }
                    else
                    {
                        txtStartOffset.Select();
                    }
                }
            }

            // Returns true in every case, so the base tab handling never runs, even when no inner
            // field has focus.
            return true;
        }

        #endregion Control Related Event Handlers

        #region Member Methods

        /// <summary>
        /// This function sets do text offsets in the text boxes in the relative date mode
        /// </summary>
        private void SetTimeOffsets()
        {
            // Offsets are measured in UTC from the reference time; a start 5 minutes before the
            // reference gives a five-minute negative offset in canonical text.
            txtStartOffset.Text = ElleLix.HistClient.Util.aaTimeOffsetFormat.ToCanonicalForm(TimeZone.ToUtc(m_validStartTime) - m_referenceTimeUTC);
            // The texts are recorded so a later Leave with unchanged text does not re-parse.
            m_StartOffsetText = txtStartOffset.Text;
            txtEndOffset.Text = ElleLix.HistClient.Util.aaTimeOffsetFormat.ToCanonicalForm(TimeZone.ToUtc(m_validEndTime) - m_referenceTimeUTC);
            m_EndOffsetText = txtEndOffset.Text;
        }

        /// <summary>
        /// This is a helper function which checks if the desired duration needs to be set without firing events or not
        /// earlier this was used only by the LogViewer to set the duration so that start time did not get changed
        /// otherwise it would get changed as duration is directly dependent on the start time
        /// </summary>
        private void SetDurationWithoutFiringEvents(aaTimeRangeEnumeration duration)
        {
            // The flag is saved and restored so setting the duration here never fires and leaves
            // the caller's pending event as it was.
            bool bFireEvent = m_fireEvent;
            // stop firing events.
            m_fireEvent = false;
            Duration = duration;
            m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;   
            m_fireEvent = bFireEvent;
        }

        /// <summary>
        /// This function fires the OnDateRange event if not firing was disabled.
        /// </summary>
        private void FireDateRangeChangeEvent()
        {
            // Cleared first so any event requested by a handler starts from a clean flag.
            m_fireEvent = false;
            bool noChange = false;

            // Equal to the last fired range means no change; the snapshots are still refreshed but
            // no handler is called.
            if ((m_EndTimeOnFireEvent == m_validEndTime) && (m_StartTimeOnFireEvent == m_validStartTime))
                noChange = true;

            m_EndTimeOnFireEvent = m_validEndTime;
            // The enter snapshot is advanced too, so OnLeave does not send the same range again.
            m_EndTimeOnEnter = m_validEndTime;
            m_StartTimeOnFireEvent = m_validStartTime;
            m_StartTimeOnEnter = m_validStartTime;

            if (null != OnDateRangeChanged)
            {
                if (!noChange)
                {
                    // The error icon is cleared only if the pickers hold a valid range; the event
                    // still fires with the cached values.
                    if (IsRangeValid(dateTimeStart.Value, dateTimeEnd.Value))
                    {
                        this.dateRangeErrorProvider.SetError(pnlContainer, "");
                    }
                    aaDateRangeChangedArgs args = new aaDateRangeChangedArgs(m_validStartTime, m_validEndTime, this.Duration);
                    OnDateRangeChanged(this, args);
                }
            }

            if (null != OnChange)
            {
                if (!noChange)
                    OnChange();
            }

        }

        /// <summary>
        /// This function fires the EnteredTimeRangePicker event
        /// </summary>
        private void FireEnteredTimeRangePickerEvent()
        {
            if (null != EnteredTimeRangePicker)
            {
                EnteredTimeRangePicker();
            }
        }

        /// <summary>
        /// This function fires the LeftTimeRangePicker event
        /// </summary>
        private void FireLeftTimeRangePickerEvent()
        {
            if (null != LeftTimeRangePicker)
            {
                LeftTimeRangePicker();
            }
        }

        /// <summary>
        /// This function fires the ResetUpdateToCurrentTimeButton event
        /// </summary>
        private void FireResetUpdateToCurrentTimeButtonState()
        {
            if (null != ResetUpdateToCurrentTimeButtonState)
            {
                ResetUpdateToCurrentTimeButtonState();
            }
        }

        /// <summary>
        /// This function fires the SetUpdateToCurrentTimeButtonState event
        /// </summary>
        private void FireSetUpdateToCurrentTimeButtonState()
        {
            if (null != SetUpdateToCurrentTimeButtonState)
            {
                SetUpdateToCurrentTimeButtonState();
            }
        }

        /// <summary>
        /// Function to check if valid time range
        /// </summary>
        private static bool IsRangeValid(System.DateTime s, System.DateTime e)
        {
            // Equal start and end count as valid; only start later than end is rejected.
            return (s.CompareTo(e) <= 0);
        }

        /// <summary>
        /// In this function we handle changes to the end date control.
        /// 
        /// If the times are valid we determine the duration span, fire the 
        /// date range event, and reset the error provider.
        /// 
        /// If the times are invalid, we produce an error in the error provider.
        /// 
        /// This function also calls the appropriate function to calculate the new values
        /// in the rest of the controls in the timerange picker.
        /// </summary>
        private bool HandleEndValueChange()
        {
            if (IsRangeValid(dateTimeStart.Value, dateTimeEnd.Value))
            {
                return HelperFunctionToHandleEndValueChange();
            }
            else
            {
                // if the set at least one of the control; start is in error; then the times are still valid
                // and we want to refresh the duration and the end time; we have to handle this exception in these two cases
                if (aaTimeRangePickerControlsEnumeration.StartTimeControl == m_HighlightedControl && (!m_bStartTimeControlError))
                {
                    return HelperFunctionToHandleEndValueChange();
                }
                else
                {
                    string msg = ElleLix.HistClient.UI.aaTimeRangePicker.s_localizer.GetString("aaTimeRangePicker_EndTimeInvalid");
                    if (!m_bStartTimeControlError)
                    {
                        // Only one side is flagged at a time; an existing start error keeps the
                        // end unflagged.
                        m_bEndTimeControlError = true;
                    }
                    dateRangeErrorProvider.SetError(this.pnlContainer, msg);

                }
            }
            return false;
        }

        /// <summary>
        /// In this function we handle changes to the start date control.
        /// 
        /// If the times are valid we determine the duration span, fire the 
        /// date range event, and reset the error provider.
        /// 
        /// If the times are invalid, we produce an error in the error provider.
        /// 
        /// This function also calls the appropriate function to calculate the new values
        /// in the rest of the controls in the timerange picker.
        /// </summary>
        private bool HandleStartValueChange()
        {
            if (IsRangeValid(dateTimeStart.Value, dateTimeEnd.Value))
            {
                return HelperFunctionToHandleStartValueChange();
            }
            else
            {
                // if the set at least one of the control; end is in error; then the times are still valid
                // and we want to refresh the duration and the start time; we have to handle this exception in these two cases
                if (aaTimeRangePickerControlsEnumeration.EndTimeControl == m_HighlightedControl && (!m_bEndTimeControlError))
                {
                    return HelperFunctionToHandleStartValueChange();
                }
                else
                {
                    string msg = ElleLix.HistClient.UI.aaTimeRangePicker.s_localizer.GetString("aaTimeRangePicker_TimeRangeValid");
                    if (!m_bEndTimeControlError)
                    {
                        m_bStartTimeControlError = true;
                    }
                    dateRangeErrorProvider.SetError(this.pnlContainer, msg);
                }
            }            
            return false;
        }

        /// <summary>
        ///  In this function we get the aaTimeRangeEnumeration duration value
        ///  for a given a timespan.
        /// </summary>
        private aaTimeRangeEnumeration GetPredefinedDurationForTimeSpan(System.TimeSpan timeSpanShownInOffsetControl)
        {
            return timeOffsetAbsolute.GetPredefinedDurationForTimeSpan(timeSpanShownInOffsetControl);
        }

        /// <summary>
        ///  In this function we get a timespan for a given
        ///  aaTimeRangeEnumeration duration value.
        /// </summary>
        private System.TimeSpan GetPredefinedTimeSpanForDuration(aaTimeRangeEnumeration enumDuration)
        {
            return timeOffsetAbsolute.GetPredefinedTimeSpanForDuration(enumDuration);
        }

        /// <summary>
        /// Handle the resolution time change in absolute mode.
        /// </summary>
        private void HandleResolutionChangeInAbsoluteMode()
        {
            m_LastModifiedControl = m_CurrentlyModifiedControl;
            m_CurrentlyModifiedControl = aaTimeRangePickerControlsEnumeration.TimeOffsetControl;

            // Until something has been derived in this session, this edit is the user's first.
            if (!m_CalculatedValueForTheFirstTime)
            {
                m_UserEnteredValueForTheFirstTime = true;
            }

            CalcTimeRangePickerControlValues();

            this.m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;  
        }

        /// <summary>
        /// Handle the resolution time change in relative mode.
        /// </summary>
        private void HandleResolutionChangeInRelativeMode()
        {
            m_LastModifiedControl = m_CurrentlyModifiedControl;
            m_CurrentlyModifiedControl = aaTimeRangePickerControlsEnumeration.TimeOffsetControl;

            if (!m_CalculatedValueForTheFirstTime)
            {
               m_UserEnteredValueForTheFirstTime = true;
            }

            CalcTimeRangePickerControlValues();

            this.m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;

            // Now that the user has changed one of the controls in the time range picker; the offset must
            // be displayed in the offset boxes; but we don't want to propogate a textchanged event for setting
            // values in these offset boxes; 
            txtStartOffset.TextChanged -= new System.EventHandler(this.StartOffset_TextChanged);
            txtEndOffset.TextChanged -= new System.EventHandler(this.EndOffset_TextChanged);
            SetTimeOffsets();
            txtStartOffset.TextChanged += new System.EventHandler(this.StartOffset_TextChanged);
            txtEndOffset.TextChanged += new System.EventHandler(this.EndOffset_TextChanged);
        }

        /// <summary>
        /// Handle the start offset change in relative mode for the text boxes.
        /// This can get done by pressing the enter key or tabbing out
        /// </summary>
        private void HandleStartOffsetChangeInRelativeMode()
        {
            System.TimeSpan startOffset, endOffset;
            bool reversed;
            bool parseSuccess = ElleLix.HistClient.Util.aaTimeOffsetFormat.ParseTimeOffsets(txtStartOffset.Text, txtEndOffset.Text,
                out startOffset, out endOffset, out reversed);
            string msg = "";
            // A reversed pair is accepted while the end is highlighted, because the recalculation
            // rewrites the end box.
            if (parseSuccess || (!parseSuccess && reversed != false && m_HighlightedControl == aaTimeRangePickerControlsEnumeration.EndTimeControl && !m_bEndOffsetControlError))
            {
                m_LastModifiedControl = m_CurrentlyModifiedControl;
                m_CurrentlyModifiedControl = aaTimeRangePickerControlsEnumeration.txtStartOffset;

                dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
                // The new start is the reference time plus the parsed offset, converted into the
                // selected zone.
                dateTimeStart.Value = this.TimeZone.FromUtc(m_referenceTimeUTC + startOffset);
                dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);

                if (!m_CalculatedValueForTheFirstTime)
                {
                    m_UserEnteredValueForTheFirstTime = true;
                }
                this.CalcTimeRangePickerControlValues();

                Duration = GetPredefinedDurationForTimeSpan(timeOffsetAbsolute.ResolutionInTimeSpan);
                m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;

                m_bStartOffsetControlError = false;
                m_bEndOffsetControlError = false;
            }
            else
            {
                if (reversed == true)
                {
                     msg = aaTimeRangePicker.s_localizer.GetString("aaTimeRangePicker_InvalidOffsetOrder");
                }
                else
                {
                    msg = aaTimeRangePicker.s_localizer.GetString("aaTimeRangePicker_InvalidOffset");
                }

                // As with the pickers, only one offset box is flagged in error at a time.
                if (!m_bEndOffsetControlError)
                {
                    m_bStartOffsetControlError = true;
                }
            }

            // An empty message clears the error icon on success.
            dateRangeErrorProvider.SetError(this.pnlContainer, msg);
        }

        /// <summary>
        /// Handle the end offset change in relative mode for the text boxes.
        /// This can get done by pressing the enter key or tabbing out
        /// </summary>
        private void HandleEndOffsetChangeInRelativeMode()
        {
            System.TimeSpan startOffset, endOffset;
            bool reversed;
            bool parseSuccess = ElleLix.HistClient.Util.aaTimeOffsetFormat.ParseTimeOffsets(txtStartOffset.Text, txtEndOffset.Text,
                out startOffset, out endOffset, out reversed);
            string msg = "";
            if (parseSuccess || (!parseSuccess && reversed != false && m_HighlightedControl == aaTimeRangePickerControlsEnumeration.StartTimeControl && !m_bStartOffsetControlError))
            {
                m_LastModifiedControl = m_CurrentlyModifiedControl;
                m_CurrentlyModifiedControl = aaTimeRangePickerControlsEnumeration.txtEndOffset;

                dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
                dateTimeEnd.Value = this.TimeZone.FromUtc(m_referenceTimeUTC + endOffset);
                dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);

                if (!m_CalculatedValueForTheFirstTime)
                {
                    m_UserEnteredValueForTheFirstTime = true;
                }

                CalcTimeRangePickerControlValues();

                Duration = GetPredefinedDurationForTimeSpan(timeOffsetAbsolute.ResolutionInTimeSpan);
                m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;

                m_bStartOffsetControlError = false;
                m_bEndOffsetControlError = false;

                // Editing the end moves the range away from now, so the update-to-current button
                // is reset.
                FireResetUpdateToCurrentTimeButtonState();
            }
            else
            {
                if (reversed == true)
                {
                    msg = aaTimeRangePicker.s_localizer.GetString("aaTimeRangePicker_InvalidOffsetOrder");
                }
                else
                {
                    msg = aaTimeRangePicker.s_localizer.GetString("aaTimeRangePicker_InvalidOffset");
                }

                if (!m_bStartOffsetControlError)
                {
                    m_bEndOffsetControlError = true;
                }
            }

            dateRangeErrorProvider.SetError(this.pnlContainer, msg);
        }

        /// <summary>
        /// This is the place where we handle the new duration shortcuts 
        /// addtions to the regular duration times; these are 
        /// Yesterday : 33; we will retrieve today; than subtract 1 day to get 
        /// the yesterday time spun up to its midnight
        /// Current day : 34 taking time now minus the current time of the day to get the previous midnight
        /// Previous hour : 35 change the minutes to 0 and subtract a minute to change the seconds of the time now;
        /// Current hour : 36 change the "minutes seconds" part of the time now to 0.
        /// </summary>
        private void HandleAdditionalRangesInOffsetControl(aaTimeRangeEnumeration selectedDuration)
        {
            if (aaTimeRangeEnumeration.Yesterday == selectedDuration)
            {
                HandleYesterdayInTimeOffset();
            }
            else if (aaTimeRangeEnumeration.CurrentDay == selectedDuration)
            {
                HandleCurrentDayInTimeOffset();
            }
            else if (aaTimeRangeEnumeration.PreviousHour == selectedDuration)
            {
                HandlePreviousHourInTimeOffset();
            }
            else if (aaTimeRangeEnumeration.CurrentHour == selectedDuration)
            {
                HandleCurrentHourInTimeOffset();
            }
        }

        private void HandleYesterdayInTimeOffset()
        {
            System.DateTime datetimeNow = TimeZone.FromUtc(CalcTimeUtcNow());
            // Subtracting the time of day gives midnight; with now at 14:30, start is the midnight
            // one day before today's and end is today's midnight, 24 hours later.
            System.TimeSpan daysTimeSpan = datetimeNow.TimeOfDay;
            System.DateTime datetimeYesterday = datetimeNow.Subtract(new TimeSpan(24, 0, 0));
            System.DateTime startTime = datetimeYesterday.Subtract(daysTimeSpan);
            System.DateTime endTime = datetimeNow.Subtract(daysTimeSpan);

            dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
            dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
            timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
            m_validStartTime = startTime;
            m_validEndTime = endTime;
            m_validTimeOffset = m_validEndTime - m_validStartTime;
            dateTimeStart.Value = m_validStartTime;
            dateTimeEnd.Value = m_validEndTime;
            timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
            this.Duration = aaTimeRangeEnumeration.Yesterday;
            this.m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;
            dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
            dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
            timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);

            // Reset the UpdateToCurrentTimeButton, Timerangepicker has no way of knowing if the trend is in Live mode
            // This resolution change is done through the TimeRangePicker dropdown and based on this resolution change TimeRangePicker
            // cannot detect if the trend is live, but if the trend is Live we have to reset UpdatetoCurrentTimeButton 
            // as we are changing the resolution.
            if (this.m_TrendMode == aaTrendModeEnumerationInternal.Live)
            {
                Logger.LogTrace("FireResetUpdateToCurrentTimeButtonState in Yesterday handler");
                this.FireResetUpdateToCurrentTimeButtonState();
            }
        }

        private void HandleCurrentDayInTimeOffset()
        {
            System.DateTime datetimeNow = this.TimeZone.FromUtc(CalcTimeUtcNow());
            System.TimeSpan daysTimeSpan = datetimeNow.TimeOfDay;
            // Start is today's midnight and end is now; at 14:30 the span is 14 hours 30 minutes.
            System.DateTime startTime = datetimeNow.Subtract(daysTimeSpan);
            dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
            dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
            timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
            m_validStartTime = startTime;
            m_validEndTime = datetimeNow;
            m_validTimeOffset = m_validEndTime - m_validStartTime;
            dateTimeStart.Value = m_validStartTime;
            dateTimeEnd.Value = m_validEndTime;
            timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
            this.Duration = aaTimeRangeEnumeration.CurrentDay;
            this.m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;
            dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
            dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
            timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
        }

        private void HandlePreviousHourInTimeOffset()
        {
            System.DateTime datetimeNow = this.TimeZone.FromUtc(CalcTimeUtcNow());
            System.TimeSpan hoursTimeSpan = datetimeNow.TimeOfDay;
            // Everything below the hour is stripped; now at 14:37:12.500 gives 14:00, so
            // the range is 13:00 to 14:00.
            System.TimeSpan timeToStripOff = System.TimeSpan.FromTicks(hoursTimeSpan.Ticks % System.TimeSpan.TicksPerHour);
            System.DateTime datetimePresentHour = datetimeNow.Subtract(timeToStripOff);
            System.DateTime startTime = datetimePresentHour.Subtract(new TimeSpan(1, 0, 0));
            System.DateTime endTime = datetimePresentHour;
            dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
            dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
            timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
            m_validStartTime = startTime;
            m_validEndTime = endTime;
            m_validTimeOffset = m_validEndTime - m_validStartTime;
            dateTimeStart.Value = m_validStartTime;
            dateTimeEnd.Value = m_validEndTime;
            timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
            this.Duration = aaTimeRangeEnumeration.PreviousHour;
            this.m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;
            dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
            dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
            timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);

            // Reset the UpdateToCurrentTimeButton, Timerangepicker has no way of knowing if the trend is in Live mode
            // This resolution change is done through the TimeRangePicker dropdown and based on this resolution change TimeRangePicker
            // cannot detect if the trend is live, but if the trend is Live we have to reset UpdatetoCurrentTimeButton 
            // as we are changing the resolution.
            if (this.m_TrendMode == aaTrendModeEnumerationInternal.Live)
            {
                Logger.LogTrace("FireResetUpdateToCurrentTimeButtonState in PreviousHour Handler");
                this.FireResetUpdateToCurrentTimeButtonState();
            }
        }

        private void HandleCurrentHourInTimeOffset()
        {
            System.DateTime datetimeNow = this.TimeZone.FromUtc(CalcTimeUtcNow());
            System.TimeSpan hoursTimeSpan = datetimeNow.TimeOfDay;
            System.TimeSpan timeToStripOff = System.TimeSpan.FromTicks(hoursTimeSpan.Ticks % System.TimeSpan.TicksPerHour);
            // Same stripping; now at 14:37:12.500 gives 14:00 to 14:37:12.500.
            System.DateTime datetimeCurrentHour = datetimeNow.Subtract(timeToStripOff);
            dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
            dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
            timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
            m_validStartTime = datetimeCurrentHour;
            m_validEndTime = datetimeNow;
            m_validTimeOffset = m_validEndTime - m_validStartTime;
            dateTimeStart.Value = m_validStartTime;
            dateTimeEnd.Value = m_validEndTime;
            timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
            this.Duration = aaTimeRangeEnumeration.CurrentHour;
            this.m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;
            dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
            dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
            timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
        }

        /// <summary>
        /// In this function we determine the values for 
        /// start time, time offset and end time controls
        /// based on the other two which were specified
        /// by the user.
        /// </summary>
        private void CalcTimeRangePickerControlValues()
        {
            dateTimeEnd.ValueChanged -= new System.EventHandler(this.dateTimeEnd_ValueChanged);
            dateTimeStart.ValueChanged -= new System.EventHandler(this.dateTimeStart_ValueChanged);
            timeOffsetAbsolute.ResolutionChanged -= new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);

            // Precedence rule: of the three fields, the one not edited in the last two edits is
            // derived. The first edit of a session has only one edit to go on, so it uses its own
            // table.
            if (m_UserEnteredValueForTheFirstTime)
            {
               switch (m_CurrentlyModifiedControl)
               {
                  // Offset edited: the field opposite the last edited time is derived, and after
                  // two offset edits the last derived field is derived again.
                  case aaTimeRangePickerControlsEnumeration.TimeOffsetControl:
                     switch (m_LastModifiedControl)
                     {
                        case aaTimeRangePickerControlsEnumeration.StartTimeControl:
                        case aaTimeRangePickerControlsEnumeration.txtStartOffset:
                           CalcEndTimeControl();
                           m_UserEnteredValueForTheFirstTime = false;
                           m_CalculatedValueForTheFirstTime = true;
                           break;
                        case aaTimeRangePickerControlsEnumeration.EndTimeControl:
                        case aaTimeRangePickerControlsEnumeration.txtEndOffset:
                           CalcStartTimeControl();
                           m_UserEnteredValueForTheFirstTime = false;
                           m_CalculatedValueForTheFirstTime = true;
                           break;
                        case aaTimeRangePickerControlsEnumeration.TimeOffsetControl:
                           switch (m_LastCalculatedControl)
                           {
                              case aaTimeRangePickerControlsEnumeration.StartTimeControl:
                              case aaTimeRangePickerControlsEnumeration.txtStartOffset:
                                 CalcStartTimeControl();
                                 break;
                              case aaTimeRangePickerControlsEnumeration.EndTimeControl:
                              case aaTimeRangePickerControlsEnumeration.txtEndOffset:
                                 CalcEndTimeControl();
                                 break;
                              default:
                                 break;
                           }
                           break;
                        default:
                           break;
                     }
                     break;
                  case aaTimeRangePickerControlsEnumeration.StartTimeControl:
                  case aaTimeRangePickerControlsEnumeration.txtStartOffset:
                     m_LastModifiedControl = aaTimeRangePickerControlsEnumeration.TimeOffsetControl;
                     switch (m_LastModifiedControl)
                     {
                        case aaTimeRangePickerControlsEnumeration.StartTimeControl:
                        case aaTimeRangePickerControlsEnumeration.txtStartOffset:
                           switch (m_LastCalculatedControl)
                           {
                              case aaTimeRangePickerControlsEnumeration.EndTimeControl:
                              case aaTimeRangePickerControlsEnumeration.txtEndOffset:
                                 CalcEndTimeControl();
                                 break;
                              case aaTimeRangePickerControlsEnumeration.TimeOffsetControl:
                                 CalcTimeOffsetControl();
                                 break;
                              default:
                                 break;
                           }
                           break;
                        case aaTimeRangePickerControlsEnumeration.EndTimeControl:
                        case aaTimeRangePickerControlsEnumeration.txtEndOffset:
                           CalcTimeOffsetControl();
                           m_UserEnteredValueForTheFirstTime = false;
                           m_CalculatedValueForTheFirstTime = true;
                           break;
                        case aaTimeRangePickerControlsEnumeration.TimeOffsetControl:
                           CalcEndTimeControl();
                           m_UserEnteredValueForTheFirstTime = false;
                           m_CalculatedValueForTheFirstTime = true;
                           break;
                        default:
                           break;
                     }
                     break;
                  // End edited before anything was derived: the start is treated as the other
                  // given field, so the offset is derived.
                  case aaTimeRangePickerControlsEnumeration.EndTimeControl:
                  case aaTimeRangePickerControlsEnumeration.txtEndOffset:
                     if (this.m_LastCalculatedControl == aaTimeRangePickerControlsEnumeration.None)
                     {
                        m_LastModifiedControl = aaTimeRangePickerControlsEnumeration.StartTimeControl;
                     }
                     else
                     {
                        m_LastModifiedControl = aaTimeRangePickerControlsEnumeration.TimeOffsetControl;
                     }
                     switch (m_LastModifiedControl)
                     {
                        case aaTimeRangePickerControlsEnumeration.StartTimeControl:
                        case aaTimeRangePickerControlsEnumeration.txtStartOffset:
                           CalcTimeOffsetControl();
                           m_UserEnteredValueForTheFirstTime = false;
                           m_CalculatedValueForTheFirstTime = true;
                           break;
                        case aaTimeRangePickerControlsEnumeration.EndTimeControl:
                        case aaTimeRangePickerControlsEnumeration.txtEndOffset:
                           CalcStartTimeControl();
                           m_UserEnteredValueForTheFirstTime = false;
                           m_CalculatedValueForTheFirstTime = true;
                           break;
                        case aaTimeRangePickerControlsEnumeration.TimeOffsetControl:
                           CalcStartTimeControl();
                           m_UserEnteredValueForTheFirstTime = false;
                           m_CalculatedValueForTheFirstTime = true;
                           break;
                        default:
                           break;
                     }
                     break;
                  default:
                     break;
               }
            }
            else
            {
               // Later edits: derive the field not touched by the current and the previous edit.
               switch (m_CurrentlyModifiedControl)
               {
                  case aaTimeRangePickerControlsEnumeration.TimeOffsetControl:
                     switch (m_LastModifiedControl)
                     {
                        case aaTimeRangePickerControlsEnumeration.StartTimeControl:
                        case aaTimeRangePickerControlsEnumeration.txtStartOffset:
                           CalcEndTimeControl();
                           break;
                        case aaTimeRangePickerControlsEnumeration.EndTimeControl:
                        case aaTimeRangePickerControlsEnumeration.txtEndOffset:
                           CalcStartTimeControl();
                           break;
                        case aaTimeRangePickerControlsEnumeration.TimeOffsetControl:
                           switch (m_LastCalculatedControl)
                           {
                              case aaTimeRangePickerControlsEnumeration.StartTimeControl:
                              case aaTimeRangePickerControlsEnumeration.txtStartOffset:
                                 CalcStartTimeControl();
                                 break;
                              case aaTimeRangePickerControlsEnumeration.EndTimeControl:
                              case aaTimeRangePickerControlsEnumeration.txtEndOffset:
                                 CalcEndTimeControl();
                                 break;
                           }
                           break;
                     }
                     break;
                  case aaTimeRangePickerControlsEnumeration.StartTimeControl:
                  case aaTimeRangePickerControlsEnumeration.txtStartOffset:
                     switch (m_LastModifiedControl)
                     {
                        case aaTimeRangePickerControlsEnumeration.StartTimeControl:
                        case aaTimeRangePickerControlsEnumeration.txtStartOffset:
                           switch (m_LastCalculatedControl)
                           {
                              case aaTimeRangePickerControlsEnumeration.EndTimeControl:
                              case aaTimeRangePickerControlsEnumeration.txtEndOffset:
                                 CalcEndTimeControl();
                                 break;
                              case aaTimeRangePickerControlsEnumeration.TimeOffsetControl:
                                 CalcTimeOffsetControl();
                                 break;
                           }
                           break;
                        case aaTimeRangePickerControlsEnumeration.EndTimeControl:
                        case aaTimeRangePickerControlsEnumeration.txtEndOffset:
                           CalcTimeOffsetControl();
                           break;
                        case aaTimeRangePickerControlsEnumeration.TimeOffsetControl:
                           CalcEndTimeControl();
                           break;
                     }
                     break;
                  case aaTimeRangePickerControlsEnumeration.EndTimeControl:
                  case aaTimeRangePickerControlsEnumeration.txtEndOffset:
                     switch (m_LastModifiedControl)
                     {
                        case aaTimeRangePickerControlsEnumeration.StartTimeControl:
                        case aaTimeRangePickerControlsEnumeration.txtStartOffset:
                           CalcTimeOffsetControl();
                           break;
                        case aaTimeRangePickerControlsEnumeration.EndTimeControl:
                        case aaTimeRangePickerControlsEnumeration.txtEndOffset:
                           switch (m_LastCalculatedControl)
                           {
                              case aaTimeRangePickerControlsEnumeration.StartTimeControl:
                              case aaTimeRangePickerControlsEnumeration.txtStartOffset:
                                 CalcStartTimeControl();
                                 break;
                              case aaTimeRangePickerControlsEnumeration.TimeOffsetControl:
                                 CalcTimeOffsetControl();
                                 break;
                           }
                           break;
                        case aaTimeRangePickerControlsEnumeration.TimeOffsetControl:
                           CalcStartTimeControl();
                           break;
                     }
                     break;
               }
            }

            dateTimeEnd.ValueChanged += new System.EventHandler(this.dateTimeEnd_ValueChanged);
            dateTimeStart.ValueChanged += new System.EventHandler(this.dateTimeStart_ValueChanged);
            timeOffsetAbsolute.ResolutionChanged += new aaTimeOffsetControl.ResolutionChangedDelegate(this.timeOffsetAbsolute_ResolutionChanged);
        }

        /// <summary>
        /// In this function we calculate the value of the Start time control
        /// by adding the value of the time offset to the value of the End Time control 
        /// </summary>
        private void CalcStartTimeControl()
        {
            try
            {
               // The start is derived as end minus offset, so the end and the offset are read from
               // the controls first.
               m_validEndTime = dateTimeEnd.Value;
               m_validTimeOffset = timeOffsetAbsolute.ResolutionInTimeSpan;

               // Month selections use AddMonths and write the resulting span back so the offset
               // control shows the real calendar length.
               if (m_bSelectedOneMonthInTimeOffset)
               {
                   m_validStartTime = m_validEndTime.AddMonths(-1);
                   m_validTimeOffset = m_validEndTime.Subtract(m_validStartTime);
                   timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
               }
               else if (m_bSelectedThreeMonthsInTimeOffset)
               {
                   m_validStartTime = m_validEndTime.AddMonths(-3);
                   m_validTimeOffset = m_validEndTime.Subtract(m_validStartTime);
                   timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
               }
               else
               {
                   m_validStartTime = m_validEndTime - m_validTimeOffset;
               }
             
               // This write happens while ValueChanged is detached by the caller, so it does not
               // recurse.
               dateTimeStart.Value = m_validStartTime;
               
               if (m_dateMode == aaDateModeEnumeration.Absolute)
               {
                  m_LastCalculatedControl = aaTimeRangePickerControlsEnumeration.StartTimeControl;
               }
               else
               {
                  // In relative mode the start box is rewritten as an offset from the reference
                  // time without triggering a parse.
                  txtStartOffset.TextChanged -= new System.EventHandler(this.StartOffset_TextChanged);
                  txtStartOffset.Text = ElleLix.HistClient.Util.aaTimeOffsetFormat.ToCanonicalForm(TimeZone.ToUtc(m_validStartTime) - m_referenceTimeUTC);
                  txtStartOffset.TextChanged += new System.EventHandler(this.StartOffset_TextChanged);

                  m_LastCalculatedControl = aaTimeRangePickerControlsEnumeration.txtStartOffset;
               }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error caling start time control: " + ex.ToString());
            }
        }

        /// <summary>
        /// In this function we calculate the value of the TimeOffset control
        /// by subtracting the value of the Start Time control from the value of the End Time control 
        /// </summary>
        private void CalcTimeOffsetControl()
        {
            m_validStartTime = dateTimeStart.Value;
            m_validEndTime = dateTimeEnd.Value;
            // Both ends are truncated to whole seconds before subtracting; end 10:00:05.700 and
            // start 09:55:00.200 give 5 minutes 5 seconds, not 5:05.500.
            m_validTimeOffset = (m_validEndTime.AddTicks(-(m_validEndTime.Ticks % System.TimeSpan.TicksPerSecond))) - (m_validStartTime.AddTicks(-(m_validStartTime.Ticks % System.TimeSpan.TicksPerSecond)));

            timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;

            if (m_dateMode == aaDateModeEnumeration.Absolute)
            {
               m_LastCalculatedControl = aaTimeRangePickerControlsEnumeration.TimeOffsetControl;
            }
            else
            {
               m_LastCalculatedControl = aaTimeRangePickerControlsEnumeration.TimeOffsetControl;
            }
        }

        /// <summary>
        /// In this function we calculate the value of the End time control
        /// by adding the value of the time offset to the value of the Start Time control 
        /// </summary>
        private void CalcEndTimeControl()
        {
            try
            {
                // Reset the update to current time button before the end time is recalculated
                FireResetUpdateToCurrentTimeButtonState();
            
                m_validStartTime = dateTimeStart.Value;
                m_validTimeOffset = timeOffsetAbsolute.ResolutionInTimeSpan;

                if (m_bSelectedOneMonthInTimeOffset)
                {
                    // Month spans are added forward here; a start on the 31st of January with
                    // AddMonths(1) lands on the last day of February.
                    m_validEndTime = m_validStartTime.AddMonths(1);
                    m_validTimeOffset = m_validEndTime.Subtract(m_validStartTime);
                    timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
                }
                else if (m_bSelectedThreeMonthsInTimeOffset)
                {
                    m_validEndTime = m_validStartTime.AddMonths(3);
                    m_validTimeOffset = m_validEndTime.Subtract(m_validStartTime);
                    timeOffsetAbsolute.ResolutionInTimeSpan = m_validTimeOffset;
                }
                else
                {
                    m_validEndTime = m_validStartTime + m_validTimeOffset;
                }

                dateTimeEnd.Value = m_validEndTime;

                if (m_dateMode == aaDateModeEnumeration.Absolute)
                {
                    m_LastCalculatedControl = aaTimeRangePickerControlsEnumeration.EndTimeControl;
                }
                else
                {
                    txtEndOffset.TextChanged -= new System.EventHandler(this.EndOffset_TextChanged);
                    txtEndOffset.Text = ElleLix.HistClient.Util.aaTimeOffsetFormat.ToCanonicalForm(TimeZone.ToUtc(m_validEndTime) - m_referenceTimeUTC);
                    txtEndOffset.TextChanged += new System.EventHandler(this.EndOffset_TextChanged);
                    m_LastCalculatedControl = aaTimeRangePickerControlsEnumeration.txtEndOffset;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError (ex.ToString()) ;
            }
        }

        /// <summary>
        /// In this function, highlight the last modified control of the Timerange picker
        /// </summary>
        private void HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration controlToHighlight)
        {
           switch (controlToHighlight)
           {
              case aaTimeRangePickerControlsEnumeration.StartTimeControl :
              case aaTimeRangePickerControlsEnumeration.txtStartOffset:
                 // Exactly one panel is coloured at a time; the other two go back to the designer
                 // colour.
                 panelDateTimeEnd.BackColor = m_panelDefaultBackColor;
                 panelTimeOffsetAbsolute.BackColor = m_panelDefaultBackColor;
                 panelDateTimeStart.BackColor = Color.Blue;
                 // Offset text boxes map to the picker values so later checks compare against one
                 // set of names.
                 m_HighlightedControl = aaTimeRangePickerControlsEnumeration.StartTimeControl;
                 break;

              case aaTimeRangePickerControlsEnumeration.TimeOffsetControl:
                 panelDateTimeEnd.BackColor = m_panelDefaultBackColor;
                 panelDateTimeStart.BackColor = m_panelDefaultBackColor;
                 panelTimeOffsetAbsolute.BackColor = Color.Blue;
                 m_HighlightedControl = aaTimeRangePickerControlsEnumeration.TimeOffsetControl;
                 break;

              case aaTimeRangePickerControlsEnumeration.EndTimeControl :
              case aaTimeRangePickerControlsEnumeration.txtEndOffset:
                 panelDateTimeStart.BackColor = m_panelDefaultBackColor;
                 panelTimeOffsetAbsolute.BackColor = m_panelDefaultBackColor;
                 panelDateTimeEnd.BackColor = Color.Blue;
                 m_HighlightedControl = aaTimeRangePickerControlsEnumeration.EndTimeControl;
                 break;

              default:
                 break;
           }
        }

        /// <summary>
        /// Callback function to handle changes caused by 
        /// Pressing the Enter Key in the Date Controls
        /// in absolute Date Mode.
        /// </summary>
        private void HelperFunctionToHandleEnterKeyInAbsoluteMode(aaTimeRangePickerControlsEnumeration controlModified)
        {
            bool isThisValidTimeRange = IsRangeValid(dateTimeStart.Value, dateTimeEnd.Value);

            // if valid time range or if invalid time range, but the user typed start date or time is within valid range and end date or time is in error or vice versa; recalc
            if (isThisValidTimeRange || (!isThisValidTimeRange && ((controlModified == aaTimeRangePickerControlsEnumeration.StartTimeControl && m_HighlightedControl == aaTimeRangePickerControlsEnumeration.EndTimeControl && !m_bEndTimeControlError) || (controlModified == aaTimeRangePickerControlsEnumeration.EndTimeControl && m_HighlightedControl == aaTimeRangePickerControlsEnumeration.StartTimeControl && !m_bStartTimeControlError))))
            {
                dateRangeErrorProvider.SetError(this.pnlContainer, "");

                if (controlModified == aaTimeRangePickerControlsEnumeration.StartTimeControl)
                {
                    HandleStartValueChange();
                }
                else if (controlModified == aaTimeRangePickerControlsEnumeration.EndTimeControl)
                {
                    HandleEndValueChange();
                }
                // Fires after the commit; FireDateRangeChangeEvent skips handlers when the range
                // did not change.
                FireDateRangeChangeEvent();
            }
            else
            {
                if (controlModified == aaTimeRangePickerControlsEnumeration.StartTimeControl)
                {
                    string msg = ElleLix.HistClient.UI.aaTimeRangePicker.s_localizer.GetString("aaTimeRangePicker_TimeRangeValid");
                    if (!m_bEndTimeControlError)
                    {
                        m_bStartTimeControlError = true;
                    }
                    dateRangeErrorProvider.SetError(this.pnlContainer, msg);

                }
                else if (controlModified == aaTimeRangePickerControlsEnumeration.EndTimeControl)
                {
                    string msg = ElleLix.HistClient.UI.aaTimeRangePicker.s_localizer.GetString("aaTimeRangePicker_EndTimeInvalid");
                    if (!m_bStartTimeControlError)
                    {
                        m_bEndTimeControlError = true;
                    }
                    dateRangeErrorProvider.SetError(this.pnlContainer, msg);
                }
            }
        }

        /// <summary>
        /// Helper function to handle the start value change
        /// </summary>
        bool HelperFunctionToHandleStartValueChange()
        {
            // Nothing happens when the picker already equals the cached start, so repeated commits
            // are harmless.
            if (this.m_validStartTime != this.dateTimeStart.Value)
            {
                dateRangeErrorProvider.SetError(this.pnlContainer, "");
                
                // A prior end error means the previous range may have been left behind, so hosts
                // are told to reset update-to-current.
                if (m_bEndTimeControlError)
                {
                    // if the update to current time stated was down the ResetUpdateToCurrentTimeButtonState event should be fired only if an error was
                    // seen in current time calculations; the error could be a valid error or an error generated previously, we don't know.
                    this.FireResetUpdateToCurrentTimeButtonState();
                    m_bEndTimeControlError = false;
                }
                
                m_LastModifiedControl = m_CurrentlyModifiedControl;
                m_CurrentlyModifiedControl = aaTimeRangePickerControlsEnumeration.StartTimeControl;
                if (!m_CalculatedValueForTheFirstTime)
                {
                    m_UserEnteredValueForTheFirstTime = true;
                }
                CalcTimeRangePickerControlValues();

                Duration = GetPredefinedDurationForTimeSpan(timeOffsetAbsolute.ResolutionInTimeSpan);
                m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;

                m_bStartTimeControlError = false;
                m_bEndTimeControlError = false;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Helper function to handle the end value change
        /// </summary>
        bool HelperFunctionToHandleEndValueChange()
        {
            if (this.m_validEndTime != dateTimeEnd.Value)
            {
                dateRangeErrorProvider.SetError(this.pnlContainer, "");
                // Any end edit moves the range away from now.
                this.FireResetUpdateToCurrentTimeButtonState();
                m_LastModifiedControl = m_CurrentlyModifiedControl;
                m_CurrentlyModifiedControl = aaTimeRangePickerControlsEnumeration.EndTimeControl;
                if (!m_CalculatedValueForTheFirstTime)
                {
                    m_UserEnteredValueForTheFirstTime = true;
                }
                CalcTimeRangePickerControlValues();

                Duration = GetPredefinedDurationForTimeSpan(timeOffsetAbsolute.ResolutionInTimeSpan);

                m_DurationMS = (long)timeOffsetAbsolute.ResolutionInTimeSpan.TotalMilliseconds;

                m_bEndTimeControlError = false;
                m_bStartTimeControlError = false;
                return true;
            }
            return false;
        }

        private System.DateTime CalcTimeUtcNow()
        {
            //Both SimTime and Real Time are calculated in UTC. The Client does not need
            //to manipulate the time. All manipulation of the time is done and abstracted
            //by aaSimulationAccess.
            DateTime currentTime;
            // Simulation time replaces the real clock; if it cannot be read, real UTC plus
            // TimeOffset is used and the error logged.
            if (aaSimulationAccess.IsSimTime)
            {
                try
                {
                    currentTime = ElleLix.HistClient.UI.Simulation.aaClock.UtcNow;
                }
                catch (Exception ex)
                {
                    currentTime = System.DateTime.UtcNow;
                    currentTime = currentTime.Add(m_timeOffset);
                    Logger.LogError("Error fetching simulation time; using real time: " + ex.ToString());
                }
            }
            else
            {
                currentTime = System.DateTime.UtcNow;
                // TimeOffset shifts the current time; a negative offset makes now earlier than the
                // system clock.
                currentTime = currentTime.Add(m_timeOffset);
            }
            return currentTime;
        }

        #endregion

        #region COM Registration Management

        [ComRegisterFunction]
        private static void ComRegister(Type t)
        {
            // Registration is delegated to the shared COM helper.
            aaCOMInterop.ComRegister(t, true);
        }

        [ComUnregisterFunction]
        private static void ComUnregister(Type t)
        {
            aaCOMInterop.ComUnregister(t);
        }

        #endregion

        #region IObjectSafety Members

        public int GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            // this allows the control to run safely in Internet Explorer
            pdwSupportedOptions = ObjectSafety.INTERFACE_SAFETY_FOR_UNTRUSTED_CALLER |
                                  ObjectSafety.INTERFACE_SAFETY_FOR_UNTRUSTED_DATA;

            pdwEnabledOptions = ObjectSafety.INTERFACE_SAFETY_FOR_UNTRUSTED_CALLER |
                                ObjectSafety.INTERFACE_SAFETY_FOR_UNTRUSTED_DATA;

            return 0;
        }

        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            // Requests to change the options are accepted with 0 and not stored.
            return 0;
        }

        #endregion

        private void dateTimeStart_Enter(object sender, System.EventArgs e)
        {
            // Focus flags make ValueChanged ignore typing in this picker until Enter or Leave.
            m_bFocusInStartTime = true;
            
            // The highlighted panel shows which field will be recalculated when this one is
            // committed.
            if (m_LastCalculatedControl == aaTimeRangePickerControlsEnumeration.None)
            {
                HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.EndTimeControl);
            }
            else
            {
                if (m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.EndTimeControl)
                {
                    HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.TimeOffsetControl);
                }
                else if(m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.TimeOffsetControl)
                {
                    HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.EndTimeControl);
                }
                else if(m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.StartTimeControl)
                {
                    HighlightLastModifiedControl(m_LastCalculatedControl);
                }
            }
        }

        private void dateTimeEnd_Enter(object sender, System.EventArgs e)
        {
            m_bFocusInEndTime = true;

            if (m_LastCalculatedControl == aaTimeRangePickerControlsEnumeration.None)
            {
                HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.TimeOffsetControl);
            }
            else
            {
                if (m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.StartTimeControl)
                {
                    HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.TimeOffsetControl);
                }
                else if (m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.TimeOffsetControl)
                {
                    HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.StartTimeControl);
                }
                else if (m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.EndTimeControl)
                {
                    HighlightLastModifiedControl(m_LastCalculatedControl);
                }
            }
        }

        private void txtStartOffset_Enter(object sender, System.EventArgs e)
        {
            m_bFocusInStartTime = true;
            // The text on entry is remembered so Leave re-parses only when it changed.
            m_StartOffsetText = txtStartOffset.Text;

            if (m_LastCalculatedControl == aaTimeRangePickerControlsEnumeration.None)
            {
                HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.txtEndOffset);
            }
            else
            {
                if (m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.txtEndOffset)
                {
                    HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.TimeOffsetControl);
                }
                else if (m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.TimeOffsetControl)
                {
                    HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.txtEndOffset);
                }
                else if (m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.txtStartOffset)
                {
                    HighlightLastModifiedControl(m_LastCalculatedControl);
                }
            }
        }

        private void txtEndOffset_Enter(object sender, System.EventArgs e)
        {
            m_bFocusInEndTime = true;
            m_EndOffsetText = txtEndOffset.Text;

            if (m_LastCalculatedControl == aaTimeRangePickerControlsEnumeration.None)
            {
                HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.txtStartOffset);
            }
            else
            {
                if (m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.txtStartOffset)
                {
                    HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.TimeOffsetControl);
                }
                else if (m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.TimeOffsetControl)
                {
                    HighlightLastModifiedControl(aaTimeRangePickerControlsEnumeration.txtStartOffset);
                }
                else if (m_CurrentlyModifiedControl == aaTimeRangePickerControlsEnumeration.txtEndOffset)
                {
                    HighlightLastModifiedControl(m_LastCalculatedControl);
                }
            }
        }
    }
}
