using System;
using System.Diagnostics;
using System.Threading;

namespace Core.Servers.Statistics;

/// <summary>
/// Samples CPU and memory of a server's process every two seconds while monitoring. Cpu and
/// MemoryUsed hold the latest sample, or null when there is none.
/// </summary>
public class ServerStatistics
{
    private const int SampleIntervalMs = 2000;

    private Timer _timer;
    private Process _process;
    private TimeSpan _lastProcessorTime;
    private DateTime _lastSampleTime;
    private bool _stopped;

    /// <summary>
    /// CPU use in percent of the whole machine.
    /// </summary>
    public int? Cpu { get; private set; }

    /// <summary>
    /// Working set in megabytes.
    /// </summary>
    public int? MemoryUsed { get; private set; }

    public DateTime StartDate { get; set; }

    /// <summary>
    /// Clears the latest sample, as a server that is starting has none yet.
    /// </summary>
    public void SendNullStat()
    {
        Cpu = null;
        MemoryUsed = null;
    }

    /// <summary>
    /// Monitors the process whose id follows the last '_' of processName ("java_1234").
    /// </summary>
    public void StartMonitoring(string processName)
    {
        StopMonitoring();
        if (_stopped || !int.TryParse(processName?.Substring(processName.LastIndexOf('_') + 1), out int id))
            return;

        try
        {
            _process = Process.GetProcessById(id);
            _lastProcessorTime = _process.TotalProcessorTime;
            _lastSampleTime = DateTime.UtcNow;
            _timer = new Timer(_ => Sample(), null, SampleIntervalMs, SampleIntervalMs);
        }
        catch (Exception ex)
        {
            Logging.Logger.Error(ex, "Failed to monitor process " + processName, nameof(ServerStatistics));
        }
    }

    public void StopMonitoring()
    {
        _timer?.Dispose();
        _timer = null;
        _process = null;
        SendNullStat();
    }

    /// <summary>
    /// Ends monitoring for good, as the program is closing.
    /// </summary>
    public void StopAllUpdates()
    {
        _stopped = true;
        StopMonitoring();
    }

    private void Sample()
    {
        var process = _process;
        try
        {
            process.Refresh();
            var now = DateTime.UtcNow;
            var processorTime = process.TotalProcessorTime;
            double elapsedMs = (now - _lastSampleTime).TotalMilliseconds * Environment.ProcessorCount;
            Cpu = (int)Math.Round((processorTime - _lastProcessorTime).TotalMilliseconds / elapsedMs * 100);
            MemoryUsed = (int)(process.WorkingSet64 / (1024 * 1024));
            _lastProcessorTime = processorTime;
            _lastSampleTime = now;
        }
        catch (Exception)
        {
            // The process has ended; the next status change stops the monitoring.
            SendNullStat();
        }
    }
}
