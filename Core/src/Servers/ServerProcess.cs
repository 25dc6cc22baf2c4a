/*
 * Runs one server executable as a hidden child process with redirected input, output and error,
 * and reports its life through three delegate fields. Start ends any earlier process tree, builds
 * a new Process from the shared start info and wires its events. Kill and the stop commands mark
 * stops the program asked for, so the exit handler can tell them from crashes. ProcessName walks
 * the child tree to find a java process.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Core.Servers;

public class ServerProcess
{
    public Action ProcessFailedToStart;

    public Action<ServerStopOrigin> Exited;

    /// <summary>
    /// Gets every output and error line, and can also get null, which Process passes when a stream
    /// closes.
    /// </summary>
    public Action<string> DataReceived;

    private Process _cmd;
    private ProcessStartInfo _psi;

    /// <summary>
    /// Set by Kill and by the "stop" and "end" commands, and cleared by Start; the exit handler
    /// reads it to choose the stop origin.
    /// </summary>
    private bool _serverWasStoppedThroughMcss;

    internal ServerProcess(string pathServer)
    {
        _psi = new ProcessStartInfo
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden
        };
        SetWorkingDirectory(pathServer);
    }

    /// <summary>
    /// The folder the next start runs in. Process start doesn't map '\' separators on other
    /// systems, so they are turned into the system's own here.
    /// </summary>
    internal void SetWorkingDirectory(string pathServer)
    {
        _psi.WorkingDirectory = pathServer.Replace('\\', System.IO.Path.DirectorySeparatorChar);
    }

    public string ProcessName
    {
        get
        {
            try
            {
                if (_cmd == null)
                {
                    return "";
                }

                // Every read blocks the calling thread for one second before it looks at the child
                // processes.
                Thread.Sleep(1000);

                foreach (var subProcess in _cmd.GetChildProcesses())
                {
                    if (subProcess.ProcessName == "conhost")
                    {
                        Logging.Logger.Info(
                            "The process conhost was detected, skipping and searching for java",
                            nameof(ServerProcess));
                    }

                    // A java child is preferred, and its own java child if it has one, giving a
                    // name such as "java_1234". With no java child, the launched process's own
                    // name and id are returned.
                    if (subProcess.ProcessName == "java")
                    {
                        foreach (var subProcessChildProcess in subProcess.GetChildProcesses())
                        {
                            if (subProcessChildProcess.ProcessName == "java")
                            {
                                Logging.Logger.Info(
                                    "Found a java sub proces, mounting statistics to this instance",
                                    nameof(ServerProcess));

                                return $"{subProcessChildProcess.ProcessName}_{subProcessChildProcess.Id}";
                            }
                        }

                        return $"{subProcess.ProcessName}_{subProcess.Id}";
                    }
                }

                return $"{_cmd.ProcessName}_{_cmd.Id}";
            }
            catch (Exception ex)
            {
                // A failure here is reported as a failed start, and an empty name is returned.
                ProcessFailedToStart?.Invoke();
                Logging.Logger.Error(ex, "Exception when trying to get ProcessName", nameof(ServerProcess));
                return "";
            }
        }
    }

    public void Start(ProcessStartArguments arguments)
    {
        try
        {
            // If ending the earlier process tree throws, the error is only logged and the new
            // start goes ahead.
            _cmd?.Kill(true);
        }
        catch (Exception ex)
        {
            Logging.Logger.Error(
                ex,
                "Exception when trying to start (1)",
                nameof(ServerProcess));
        }

        // Cleared so that an exit of the new process counts as External until Kill or a stop
        // command sets it again.
        _serverWasStoppedThroughMcss = false;

        _psi.Arguments = arguments.Arguments;
        _psi.FileName = arguments.FileName;
        // Both streams are decoded with the encoding chosen in the program settings.
        _psi.StandardOutputEncoding = _psi.StandardErrorEncoding = Console.ConsoleTextEncodingExtensions
            .GetEncoding(Globals.McssSettings.ConsoleTextEncoding);

        _cmd = new Process
        {
            EnableRaisingEvents = true,
            StartInfo = _psi
        };

        // Clears the handle so later commands and kills do nothing. An earlier process that a
        // restart ended reports nothing, and leaves the new handle alone.
        _cmd.Exited += (s, e) =>
        {
            if (s != _cmd)
                return;

            _cmd = null;

            // A stop the program asked for is ThroughMcss; any other exit, such as a crash, is
            // External.
            Exited?.Invoke(_serverWasStoppedThroughMcss
                ? ServerStopOrigin.ThroughMcss
                : ServerStopOrigin.External);
        };

        _cmd.OutputDataReceived += (s, e) => { DataReceived?.Invoke(e.Data); };

        _cmd.ErrorDataReceived += (s, e) =>
        {
            DataReceived?.Invoke(e.Data);
            // The line is forwarded before it is checked, and the check lowercases it, so either
            // Java launch-failure message matches in any casing.
            if (e?.Data?.ToLower().StartsWith("error: could not find or load main class") == true)
            {
                ProcessFailedToStart?.Invoke();
            }
            else if (e?.Data?.ToLower().StartsWith("error: could not create the java virtual machine") == true)
            {
                ProcessFailedToStart?.Invoke();
            }
        };

        try
        {
            // Reading the output can begin only after Start. If starting throws, Exited is raised
            // as ThroughMcss, not ProcessFailedToStart.
            _cmd.Start();
            _cmd.BeginOutputReadLine();
            _cmd.BeginErrorReadLine();
        }
        catch (Exception ex)
        {
            Logging.Logger.Error(
                ex,
                "Exception when trying to start the server (2)",
                nameof(ServerProcess));
            Exited?.Invoke(ServerStopOrigin.ThroughMcss);
        }
    }

    public void Kill()
    {
        try
        {
            // Set before the kill so that the Exited handler sees it and reports ThroughMcss.
            _serverWasStoppedThroughMcss = true;
            _cmd?.Kill(true);
        }
        catch (Exception ex)
        {
            Logging.Logger.Error(ex, "Exception when trying to kill server", nameof(ServerProcess));
            Exited?.Invoke(ServerStopOrigin.ThroughMcss);
        }
    }

    public void SendCommand(string command)
    {
        try
        {
            if (_cmd != null && !string.IsNullOrEmpty(command))
            {
                // Only these exact lowercase words mark the stop as the program's own; "Stop"
                // would later be reported as External.
                if (command == "stop" || command == "end")
                {
                    _serverWasStoppedThroughMcss = true;
                }

                _cmd.StandardInput.WriteLine(command);
            }
        }
        catch (Exception ex)
        {
            Logging.Logger.Error(ex, "Exception when trying to send a command", nameof(ServerProcess));
            // A failed write is reported as a stop that the program asked for.
            Exited?.Invoke(ServerStopOrigin.ThroughMcss);
        }
    }
}
