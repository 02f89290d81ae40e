/*
 * Defines a persisted messaging task that fires on schedule lists for minutes, hours, days of the
 * month, months and days of the week, with calendar day types that can block or force a run. A
 * caller passes a time window to Execute, which checks each minute in it until one either sends
 * the task or is found already sent. Sending hands the task to FenreRaScheduler.Out and then to
 * OzRepeatedTaskManager.MasterUpdate. Day types are stored by ID and resolved through
 * OzCalendarDayTypeManager_TaskScheduler. The task subscribes to that manager's update event when
 * loaded or created and unsubscribes when disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki;

[DataContract(Name = "OzRepeatedTask", Namespace = "Ozeki")]
[OzA_NiceTypeName("Repeated Task")]
[OzA_Icon("ScheduledEnvelope_top_menu.svg")]
[OzA_FormHeader(DescriptionLabel = "Creates a periodic messaging task, which must be routed to a connection in Ozeki 10. (You can find the routing table on the Control Panel.)")]
public class OzRepeatedTask : OzManagedItemWithName
{
    /// <summary>
    /// Static, so it is shared by every task instance and Execute runs the minute scan for only one
    /// task at a time.
    /// </summary>
    private static readonly object _sync = new object();

    private string _connectionID;

    /// <summary>
    /// DateTime.MinValue means never executed. TaskExecuteAt compares it only to the minute, and in
    /// this class it is written only through the LastExecutionTime setter.
    /// </summary>
    private DateTime _lastExecutionTime;

    [OzA_Order]
    [DataMember]
    [OzA_Export("TaskName", 1)]
    [OzA_ComboOption]
    [OzA_List("Task name")]
    [OzA_NiceTypeName("Name")]
    [OzA_Validator(typeof(OzValidator_NotEmpty))]
    [OzA_Form("Task name", Label = "Name", TabPage = "General", GroupBox = "Name")]
    public override string Name
    {
        get
        {
            return base.Name;
        }
        set
        {
            base.Name = value;
        }
    }

    [DataMember]
    [OzA_Export("Enable", 12)]
    public bool Enabled { get; set; }
    [DataMember]
    [OzA_Export("ToConnection", 2)]
    [OzA_List("To connection")]
    [OzA_Form("To connection", Type = typeof(OzGPC_TextBox), CSSStyle = "width: 250px", GroupBox = "Message", TabPage = "General", Nullable = true, Description = "When the time is appropriate the following message will be sent to the following connection.")]
    public string ToConnection { get; set; }
    [DataMember]
    [OzA_Export("ToAddress", 3)]
    [OzA_Form("To address", TabPage = "General", GroupBox = "Message", CSSStyle = "width: 250px", Popup = "The To address is optional. You may put a phone number or e-mail message here.")]
    [OzA_List("To address")]
    public string ToAddress { get; set; }
    [DataMember]
    [OzA_Export("MessageText", 4)]
    [OzA_Form("Message text", TabPage = "General", GroupBox = "Message", Type = typeof(OzGPC_TextArea), InitParameters = new object[] { "", "", "", 4, 32 }, LabelPosition = OzA.LabelPosition.Top, CSSStyle = "width: 250px")]
    [OzA_List("Message text")]
    public string MessageText { get; set; }
    /// <summary>
    /// Entries are compared with the unpadded minute number, so 5 must be stored as "5", not "05".
    /// An empty list matches every minute in TaskExecuteAt, although the validator requires at
    /// least one entry.
    /// </summary>
    [DataMember]
    [OzA_Export("Minutes", 5)]
    [OzA_Validator(typeof(OzValidator_NotEmpty))]
    [OzA_Form("Minutes", TabPage = "General", Type = typeof(OzGPC_CheckBoxList_Minutes), GroupBox = "Minutes", Description = "Execute this task in the following minute(s). (Check at least one minute)", GroupBoxHidden = true)]
    public OzStringList Minutes { get; set; }

    [DataMember]
    [OzA_Export("Hours", 6)]
    [OzA_Form("Hours", TabPage = "General", Type = typeof(OzGPC_CheckBoxList_Hours), GroupBox = "Hours", Description = "Execute this task in the following hour(s). (Leave empty for every hour)", GroupBoxHidden = true)]
    public OzStringList Hours { get; set; }

    [DataMember]
    [OzA_Export("DayOfMonth", 7)]
    [OzA_Form("Day of month", TabPage = "General", Type = typeof(OzGPC_CheckBoxList_DayOfMonth), GroupBox = "Day of month", Description = "Execute this task in the following day(s) of the month. (Leave empty for every day)", GroupBoxHidden = true)]
    public OzStringList DayOfMonth { get; set; }

    [DataMember]
    [OzA_Export("Months", 8)]
    [OzA_Form("Months", TabPage = "General", Type = typeof(OzGPC_CheckBoxList_Months), GroupBox = "Months", Description = "Execute this task in the following month(s). (Leave empty for every month)", GroupBoxHidden = true)]
    public OzStringList Months { get; set; }

    /// <summary>
    /// Entries are compared with System.DayOfWeek names such as "Monday".
    /// </summary>
    [DataMember]
    [OzA_Export("DayOfWeek", 9)]
    [OzA_Form("Day of week", TabPage = "General", Type = typeof(OzGPC_CheckBoxList_DayOfWeek), GroupBox = "Day of week", Description = "Execute this task in the following day(s) of the week. (Leave empty for every day)", GroupBoxHidden = true)]
    public OzStringList DayOfWeek { get; set; }

    /// <summary>
    /// Serialized form of ExcludeDay: an empty string when no day type is set. The setter ignores
    /// null or empty input, so the previous ExcludeDay stays in place in that case.
    /// </summary>
    [DataMember]
    [OzA_Export("ExcludeDay", 10)]
    public string ExcludeDayID
    {
        get
        {
            if (ExcludeDay == null)
            {
                return string.Empty;
            }
            return ExcludeDay.ID;
        }
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                ExcludeDay = OzCalendarDayTypeManager_TaskScheduler.Instance[value];
            }
        }
    }
    [OzA_Form("ExcludeDay", Type = typeof(OzGPC_ComboBoxDay), TabPage = "General", GroupBox = "Exclude", Description = "Do not excute this task on", Label = "Days", GroupBoxHidden = true)]
    public OzCalendarDayType ExcludeDay { get; set; }

    /// <summary>
    /// Works the same way as ExcludeDayID, but for IncludeDay.
    /// </summary>
    [DataMember]
    [OzA_Export("IncludeDay", 11)]
    public string IncludeDayID
    {
        get
        {
            if (IncludeDay == null)
            {
                return string.Empty;
            }
            return IncludeDay.ID;
        }
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                IncludeDay = OzCalendarDayTypeManager_TaskScheduler.Instance[value];
            }
        }
    }
    [OzA_Form("IncludeDay", Type = typeof(OzGPC_ComboBoxDay), TabPage = "General", GroupBox = "Include", Description = "Excute this task on", Label = "Days", GroupBoxHidden = true)]
    public OzCalendarDayType IncludeDay { get; set; }

    [DataMember(Name = "Last execution")]
    [OzA_List("Last execution")]
    public string LastExecutionTime
    {
        // The getter's text round-trips: "Not yet executed." fails to parse in the setter, which
        // brings back MinValue.
        get
        {
            if (_lastExecutionTime == DateTime.MinValue)
            {
                return "Not yet executed.";
            }
            return _lastExecutionTime.ToString("yyyy.MM.dd HH:mm");
        }
        set
        {
            // When parsing fails, TryParse sets the field to DateTime.MinValue, which the getter
            // reports as never executed.
            DateTime.TryParse(value, out _lastExecutionTime);
            CallOnPropertyChanged("Last execution");
        }
    }

    /// <summary>
    /// Both properties return the task itself, so the switch and test-button list controls act on
    /// this instance.
    /// </summary>
    [OzA_List("Enable", Type = typeof(OzGPC_TaskSwitch))]
    public OzRepeatedTask Switch => this;
    [OzA_List("Test", Type = typeof(OzGPC_TaskTestButton))]
    public OzRepeatedTask TestButton => this;

    protected override void InitLoadedOrCreated(OzCreateAction createAction)
    {
        base.InitLoadedOrCreated(createAction);
        base.M.LogSource = FenreRaScheduler.Instance.LogSource;
        // This handler is removed again in SafeDispose.
        OzCalendarDayTypeManager_TaskScheduler.Instance.OnItemUpdated += Instance_OnItemUpdated;
    }

    /// <summary>
    /// Reacts to an update of the day type object this task already refers to through IncludeDay or
    /// ExcludeDay, and in that case passes the task to MasterUpdate.
    /// </summary>
    private void Instance_OnItemUpdated(object sender, OzEventArgs<OzCalendarDayType> e)
    {
        bool changed = false;
        OzCalendarDayType changedDayType = e.Item;
        if (changedDayType == IncludeDay)
        {
            IncludeDay = changedDayType;
            changed = true;
        }
        if (changedDayType == ExcludeDay)
        {
            ExcludeDay = changedDayType;
            changed = true;
        }
        if (changed)
        {
            OzRepeatedTaskManager.Instance.MasterUpdate(this, false);
        }
    }

    public OzRepeatedTask()
    {
        base.M.LogSource = FenreRaScheduler.Instance.LogSource;
        // New tasks start enabled.
        Enabled = true;
    }

    /// <summary>
    /// Checks each minute from LastCheckTime up to, but not including, CurrentTime, and stops at
    /// the first one that reports true. For example, with a window from 10:00 to 10:03 and Minutes
    /// ["1"], it checks 10:00, sends at 10:01 and never checks 10:02.
    /// </summary>
    private void TaskExecute(DateTime LastCheckTime, DateTime CurrentTime)
    {
        for (DateTime i = LastCheckTime; i < CurrentTime; i = i.AddMinutes(1.0))
        {
            bool executed = TaskExecuteAt(i);
            if (executed)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Returns true when the task is sent, or when this minute was already sent. A true result ends
    /// the scan in TaskExecute.
    /// </summary>
    private bool TaskExecuteAt(DateTime time)
    {
        // Compares at minute precision, so a second call for the same minute sends nothing.
        if (_lastExecutionTime.ToString("yyyy.MM.dd HH:mm") == time.ToString("yyyy.MM.dd HH:mm"))
        {
            OzLogger.Log(FenreRaScheduler.Instance.SchedulerLogSource, LogLevel.Debug, "This task was already executed (" + time.ToString() + ")! " + ToString());
            return true;
        }

        List<OzCalendarDay> calendarDays = OzCalendarDayManager_TaskScheduler.Instance.Select().Query();
        // An excluded day blocks the run even when every schedule list matches, because this check
        // comes before the schedule match.
        if (calendarDays.Exists((OzCalendarDay day) => day.Day.Equals(time.ToString("yyyy.MM.dd")) && ExcludeDay != null && day.DayType.Exists((string x) => x.Equals(ExcludeDay.ID))))
        {
            OzLogger.Log(FenreRaScheduler.Instance.SchedulerLogSource, LogLevel.Debug, "Not executing, becuase today is an excluded day (" + time.ToString() + "). " + ToString());
            return false;
        }

        int minute = time.Minute;
        int hour = time.Hour;
        int dayOfMonth = time.Day;
        int month = time.Month;
        System.DayOfWeek dayOfWeek = time.DayOfWeek;
        // An empty list acts as a wildcard for that field.
        bool dayOfWeekMatches = DayOfWeek.Count == 0 || DayOfWeek.Exists((string x) => x == dayOfWeek.ToString());
        bool monthMatches = Months.Count == 0 || Months.Exists((string x) => x == month.ToString());
        bool dayOfMonthMatches = DayOfMonth.Count == 0 || DayOfMonth.Exists((string x) => x == dayOfMonth.ToString());
        bool hourMatches = Hours.Count == 0 || Hours.Exists((string x) => x == hour.ToString());
        bool minuteMatches = Minutes.Count == 0 || Minutes.Exists((string x) => x == minute.ToString());
        if (dayOfWeekMatches && monthMatches && dayOfMonthMatches && hourMatches && minuteMatches)
        {
            OzLogger.Log(FenreRaScheduler.Instance.SchedulerLogSource, LogLevel.Debug, "Executing (" + time.ToString() + "). " + ToString());
            SendTaskOut(time);
            return true;
        }

        // Fallback for included days: a date tagged with IncludeDay runs when only the hour and
        // minute match. For example, with Hours ["9"], Minutes ["0"] and DayOfWeek ["Monday"], an
        // included Saturday sends at 09:00.
        if (!calendarDays.Exists((OzCalendarDay day) => day.Day.Equals(time.ToString("yyyy.MM.dd")) && IncludeDay != null && day.DayType.Exists((string x) => x.Equals(IncludeDay.ID))) || !hourMatches || !minuteMatches)
        {
            return false;
        }
        OzLogger.Log(FenreRaScheduler.Instance.SchedulerLogSource, LogLevel.Debug, "Executing, because today is an included day (" + time.ToString() + "). " + ToString());
        SendTaskOut(time);
        return true;
    }

    /// <summary>
    /// Hands the task out first, then passes it to MasterUpdate.
    /// </summary>
    private void SendTaskOut(DateTime time)
    {
        FenreRaScheduler.Instance.Out(this, time);
        OzRepeatedTaskManager.Instance.MasterUpdate(this, false);
    }

    /// <summary>
    /// Entry point for scheduled runs. A disabled task returns before taking the shared lock.
    /// </summary>
    public void Execute(DateTime LastCheckTime, DateTime CurrentTime)
    {
        if (!Enabled)
        {
            return;
        }

        lock (_sync)
        {
            TaskExecute(LastCheckTime, CurrentTime);
        }
    }

    /// <summary>
    /// Sends immediately with the current time, skipping the Enabled flag, the schedule and the day
    /// checks.
    /// </summary>
    public void TaskTest()
    {
        FenreRaScheduler.Instance.Out(this, OzDateTime.Now);
        OzRepeatedTaskManager.Instance.MasterUpdate(this, false);
    }

    protected override void SafeDispose()
    {
        OzCalendarDayTypeManager_TaskScheduler.Instance.OnItemUpdated -= Instance_OnItemUpdated;
        base.SafeDispose();
    }

    /// <summary>
    /// Used in log messages. The address appears in parentheses only when it is set, for example
    /// "T1; conn (addr) -&gt; text".
    /// </summary>
    public override string ToString()
    {
        if (!string.IsNullOrEmpty(ToAddress))
        {
            return Name + "; " + ToConnection + " (" + ToAddress + ") -> " + MessageText;
        }

        return Name + "; " + ToConnection + " -> " + MessageText;
    }
}
