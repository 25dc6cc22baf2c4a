using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Core.Servers.Console;

/// <summary>
/// Keeps the latest console lines of one server, up to MaxTrackedConsoleLines, and while
/// ShouldLookForOnlineFlag is set tests each line against the startup flags, ignoring case.
/// </summary>
public class ServerConsole
{
    public event Action<string> LinesAdded;
    public event Action OnlineFlagFound;

    private readonly List<string> _lines = new();
    private List<Regex> _startupFlags = new();

    public bool ShouldLookForOnlineFlag { get; set; } = true;

    public List<string> SetStartupFlags
    {
        set => _startupFlags = (value ?? new List<string>())
            .Select(f => new Regex(f, RegexOptions.IgnoreCase)).ToList();
    }

    public IEnumerable<string> Lines
    {
        get
        {
            lock (_lines)
                return _lines.ToList();
        }
    }

    /// <summary>
    /// Takes one line of the process output; the null that ends a stream is ignored.
    /// </summary>
    public void DataReceivedEventHandler(string line)
    {
        if (line == null)
            return;

        Add(line);

        if (ShouldLookForOnlineFlag && _startupFlags.Any(f => f.IsMatch(line)))
            OnlineFlagFound?.Invoke();
    }

    public void MakeAnnouncement(string message, AnnouncementType type)
    {
        Add($"[{type}] {message}");
    }

    public bool Contains(string text, bool ignoreCase)
    {
        var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        return Lines.Any(l => l.IndexOf(text, comparison) >= 0);
    }

    public int Count()
    {
        lock (_lines)
            return _lines.Count;
    }

    private void Add(string line)
    {
        lock (_lines)
        {
            _lines.Add(line);
            int overflow = _lines.Count - Math.Max(1, Globals.McssSettings.MaxTrackedConsoleLines);
            if (overflow > 0)
                _lines.RemoveRange(0, overflow);
        }

        LinesAdded?.Invoke(line);
    }
}

public enum AnnouncementType
{
    Info,
    Fatal
}
