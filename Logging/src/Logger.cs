/*
 * Buffers log entries in memory and writes them to disk only when ForceSave is called. Info, Warn,
 * Error and Fatal each add one entry to a shared list under a lock on that list. ForceSave writes
 * every buffered entry to a per-day file in a "logs" folder under the application base directory,
 * then removes them from the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Logging;

public enum LogLevel : int
{
    Info = 0,
    Warn = 1,
    Error = 2,
    Fatal = 3,
}

class Log
{
    public LogLevel LogLevel { get; }
    public string? Message { get; }
    public string? Origin { get; }
    public string? StackTrace { get; }
    private bool HasException { get; }
    public DateTime DateTime { get; }

    public Log(LogLevel level, string? message, string? origin)
    {
        LogLevel = level;
        Message = message;
        Origin = origin;
        DateTime = DateTime.Now;
    }

    /// <summary>
    /// A null exception gives the same entry as the other constructor. Otherwise the exception is
    /// folded into the message: "Save failed" with an InvalidOperationException becomes "Save
    /// failed", then "Exception:InvalidOperationException", the exception's message and "At" plus
    /// its target site, each on a new line.
    /// </summary>
    public Log(LogLevel level, Exception? ex, string? message, string? origin)
    {
        if (ex != null)
        {
            HasException = true;
            StackTrace = ex.StackTrace;
            if (ex.TargetSite == null)
                message += string.Format("{0}Exception:{1}{0}{3}{0}At{2}", Environment.NewLine, ex.GetType().Name, "unknown_location", ex.Message);
            else
                message += string.Format("{0}Exception:{1}{0}{3}{0}At{2}", Environment.NewLine, ex.GetType().Name, ex.TargetSite, ex.Message);
        }

        LogLevel = level;
        Message = message;
        Origin = origin;
        DateTime = DateTime.Now;
    }

    /// <summary>
    /// Entries with an exception use a multi-line layout ending with the stack trace and timestamp;
    /// others use one line starting with the timestamp.
    /// </summary>
    public override string ToString()
    {
        if (HasException)
            return string.Format("[{1}] {2} {0}Origin:{3}{0}StackTrace:{0}{4}{0}At :{5}", Environment.NewLine, LogLevel, Message, Origin, StackTrace, DateTime);
        else
            return $"{DateTime} [{LogLevel}] {Message} Origin:{Origin}";
    }
}

public static class Logger
{
    /// <summary>
    /// The list is also the lock object for every add and every save.
    /// </summary>
    private static readonly List<Log> Entries = new();
    private static readonly string PathToLogs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");

    public static void Info(string message, string origin = "")
    {
        lock (Entries)
            Entries.Add(new Log(LogLevel.Info, message, origin));
    }

    public static void Warn(string message, string origin = "")
    {
        lock (Entries)
            Entries.Add(new Log(LogLevel.Warn, message, origin));
    }

    public static void Error(Exception ex, string message = "", string origin = "")
    {
        lock (Entries)
            Entries.Add(new Log(LogLevel.Error, ex, message, origin));
    }

    public static void Fatal(Exception ex, string message = "", string origin = "")
    {
        lock (Entries)
            Entries.Add(new Log(LogLevel.Fatal, ex, message, origin));
    }

    public static void ForceSave()
    {
        lock (Entries)
        {
            // SaveLogs takes this same lock again; C# locks are reentrant on one thread, so this
            // does not block.
            if (Entries.Any())
                SaveLogs();
        }
    }

    private static void SaveLogs()
    {
        if (!Directory.Exists(PathToLogs))
            Directory.CreateDirectory(PathToLogs);

        // The name comes from the current local date, so each day gets its own file and appending
        // keeps earlier saves from that day.
        string name = $"{DateTime.Now:yyyy-MM-dd}.log";
        string pathToLog = Path.Combine(PathToLogs, name);

        try
        {
            lock (Entries)
            {
                // Adding waits for this lock, so the count is every entry written and dropped here.
                int count = Entries.Count;

                using (StreamWriter sw = new StreamWriter(pathToLog, append: true))
                {
                    for (int i = 0; i < count; i++)
                        sw.WriteLine(Entries[i].ToString());
                }

                // If writing throws, this line is skipped and the entries stay buffered for the
                // next save.
                Entries.RemoveRange(0, count);
            }
        }
        catch (Exception)
        {
        }
    }
}
