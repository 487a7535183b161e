/*
 * Configuration element for daily restart, shutdown, suspend and resume-from-suspend, each a bool
 * switch paired with a time of day. The constructor fills every time with its static default, so a
 * new instance starts with those times while all four switches are false.
 */
using System;
using System.ComponentModel;

using Dralevio.Configuration;

namespace Dralevio.Longinus.Client.Service
{

  [ConfigurationElement]
  public class k_MaintenanceConfiguration
  {
    #region constructor ..............................................................................................

    public k_MaintenanceConfiguration()
    {
      DailyRestartTime = k_MaintenanceConfiguration.DefaultDailyRestartTime;
      DailyShutdownTime = k_MaintenanceConfiguration.DefaultDailyShutdownTime;
      DailySuspendTime = k_MaintenanceConfiguration.DefaultDailySuspendTime;
      DailySuspendResumeTime = k_MaintenanceConfiguration.DefaultDailySuspendResumeTime;
    }

    #endregion constructor .............................................................................................

    /// <summary>
    /// Defaults as times of day: restart at 04:00, shutdown and suspend at 20:00, resume at 08:00.
    /// </summary>
    public static readonly TimeSpan DefaultDailyRestartTime = new TimeSpan(4, 0, 0);
    public static readonly TimeSpan DefaultDailyShutdownTime = new TimeSpan(20, 0, 0);
    public static readonly TimeSpan DefaultDailySuspendTime = new TimeSpan(20, 0, 0);
    public static readonly TimeSpan DefaultDailySuspendResumeTime = new TimeSpan(8, 0, 0);

    [ConfigurationProperty("DailyRestart")]
    public bool DailyRestart
    { get; set; }

    /// <summary>
    /// TimeSpanConverter turns the configured text into a TimeSpan, so "04:00:00" becomes four
    /// hours; the other time properties are converted the same way.
    /// </summary>
    [ConfigurationProperty("DailyRestartTime")]
    [TypeConverter(typeof(TimeSpanConverter))]
    public TimeSpan DailyRestartTime
    { get; set; }

    [ConfigurationProperty("DailyShutdown")]
    public bool DailyShutdown
    { get; set; }

    [ConfigurationProperty("DailyShutdownTime")]
    [TypeConverter(typeof(TimeSpanConverter))]
    public TimeSpan DailyShutdownTime
    { get; set; }

    [ConfigurationProperty("DailySuspend")]
    public bool DailySuspend
    { get; set; }

    [ConfigurationProperty("DailySuspendTime")]
    [TypeConverter(typeof(TimeSpanConverter))]
    public TimeSpan DailySuspendTime
    { get; set; }

    [ConfigurationProperty("DailySuspendResume")]
    public bool DailySuspendResume
    { get; set; }

    [ConfigurationProperty("DailySuspendResumeTime")]
    [TypeConverter(typeof(TimeSpanConverter))]
    public TimeSpan DailySuspendResumeTime
    { get; set; }
  }
}
