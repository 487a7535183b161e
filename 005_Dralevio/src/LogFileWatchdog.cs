/*
 * Watches a file whose last non-empty line should hold a recent timestamp. It raises a
 * disconnection error through the message log when the timestamp goes stale, and a notification
 * when it is fresh again. OnStartAsync runs CheckLoopAsync on the thread pool under
 * StopCancellationToken, and OnStopAsync awaits that task. Once a minute, the loop reads the file
 * and updates a count of consecutive stale checks, which decides when each alert is sent.
 */
using Dralevio.Common.Diagnostics;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Service that raises alert in case of websocket to web server disconnection.
/// </summary>
internal sealed class LogFileWatchdog : Dralevio.Framework.Processing.ProcessorWithCancellationToken
{
  private static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(1);
  /// <summary>
  /// A timestamp older than now minus this span counts as stale.
  /// </summary>
  private static readonly TimeSpan DisconnectionTimeout = TimeSpan.FromMinutes(2);

  private readonly Dralevio.Common.LogMessages.IMessageLog _messageLog;
  private readonly string _checkFile;
  private bool _sendRecoveryAlert;
  private Task _checkTask;

  public LogFileWatchdog(Dralevio.Common.LogMessages.IMessageLog messageLog, string checkFile)
  {
    _messageLog = messageLog;
    // Backslashes become the platform separator before the path is made absolute, so Windows-style
    // paths also resolve on other systems. Relative paths resolve against the current directory.
    _checkFile = Path.GetFullPath(checkFile.Replace('\\', Path.DirectorySeparatorChar));
  }

  /// <inheritdoc/>
  protected override Task OnStartAsync()
  {
    // The task is kept so that OnStopAsync can await it.
    _checkTask = Task.Run(CheckLoopAsync, StopCancellationToken);
    Log.Info("The check service has been started. Checking file: {0}.", _checkFile);
    return Task.CompletedTask;
  }

  /// <inheritdoc/>
  protected override async Task OnStopAsync()
  {
    try
    {
      // Any exception from the loop surfaces here and is logged rather than rethrown.
      await _checkTask.ConfigureAwait(false);
      _checkTask = null;
    }
    catch (Exception e)
    {
      Log.Warn("Unexpected exception during checking service stopping: {0}.", e.Message);
    }

    Log.Info("The check service stopped.");
  }

  private async Task CheckLoopAsync()
  {
    int staleCheckCount = 0;

    while (!StopCancellationToken.IsCancellationRequested)
    {
      try
      {
        // Cancellation during the wait ends the loop without a further check.
        await Task.Delay(CheckInterval, StopCancellationToken).ConfigureAwait(false);
      }
      catch (TaskCanceledException)
      {
        break;
      }

      CheckConnected(out bool connected, out string? lastMessage, out DateTimeOffset lastTimestamp);
      if (connected)
      {
        // A count of 2 or more means a disconnection alert was sent, so the first fresh check
        // afterwards sends the recovery notification.
        if ((staleCheckCount >= 2) || _sendRecoveryAlert)
        {
          _sendRecoveryAlert = false;
          SendRecoveryAlert(lastTimestamp);
        }

        staleCheckCount = 0;
      }
      else
      {
        // The count stops at 3. The alert fires only when the count reaches exactly 2, so each
        // outage alerts once. For example, stale checks give counts 1, 2 (alert), 3, 3, and so on.
        if (staleCheckCount <= 2)
        {
          staleCheckCount++;
        }

        if ((staleCheckCount == 2))
        {
          _sendRecoveryAlert = false;
          SendDisconnectionAlert(lastMessage);
        }
      }
    }

    Log.Info("Check loop stopped.");
  }

  private void CheckConnected(out bool connected, out string? lastMessage, out DateTimeOffset lastTimestamp)
  {
    lastTimestamp = default;
    // Parsing runs only if a line was read, and AssumeUniversal treats a timestamp without an
    // offset as UTC. For example, at 12:05 UTC a value of 12:04 is connected, 12:02 is stale, and
    // a future time is stale.
    connected = ReadLastMessage(out lastMessage) && DateTimeOffset.TryParse(lastMessage, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out lastTimestamp) && ((DateTimeOffset.UtcNow - DisconnectionTimeout) < lastTimestamp) && (lastTimestamp < DateTimeOffset.UtcNow);
  }

  private bool ReadLastMessage(out string? lastMessage)
  {
    lastMessage = null;
    if (!File.Exists(_checkFile))
    {
      return false;
    }

    try
    {
      string[]? lines = File.ReadAllLines(_checkFile);
      // Only empty lines are skipped, so a whitespace-only last line is returned as is.
      lastMessage = lines.Reverse().FirstOrDefault(x => x.Length > 0);
      return !string.IsNullOrEmpty(lastMessage);
    }
    catch (Exception)
    {
      // Any read failure counts as not connected.
      return false;
    }
  }

  private void SendRecoveryAlert(DateTimeOffset timestamp)
  {
    _messageLog.Notification(
      7009,
      StringLookup.Get(-1482047991),
      StringLookup.Get(-1482039890),
      null);
  }

  private void SendDisconnectionAlert(string? lastMessage)
  {
    // When a last line exists, it goes into the message and the Timestamp entry. Otherwise the
    // current UTC time is used.
    if (!string.IsNullOrEmpty(lastMessage))
    {
      _messageLog.Error(7008, StringLookup.Get(-1482047991), StringLookup.Get(-1482039913) + lastMessage + StringLookup.Get(-1482040008), new System.Collections.Generic.Dictionary<string, string> { { "Timestamp", lastMessage } });
    }
    else
    {
      _messageLog.Error(7008, StringLookup.Get(-1482047991), StringLookup.Get(-1482040039), new System.Collections.Generic.Dictionary<string, string> { { "Timestamp", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture) } });
    }
  }
}
