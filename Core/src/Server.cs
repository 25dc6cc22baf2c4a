/*
 * Models one managed server process. It holds the server's settings, paths, schedules and backup
 * records, and drives the start, stop, restart and kill lifecycle. Commands go out through
 * ServerProcess, and process output flows into ServerConsole. Status changes only through
 * InvokeServerStatus, which runs the side effects for the new status before storing it and raising
 * StatusChanged. Offline normally comes from the process's Exited event and Online from the
 * console's online flag, so Stop and Kill set only Stopping themselves. Startup lines are built
 * from a template, with the [RAM] and [SERVERTYPE.NAME] placeholders filled in.
 */
using Core.Backup;
using Core.Scheduling;
using Core.Scheduling.Scheduling;
using Core.Scheduling.Timings;
using Core.Servers;
using Core.Servers.Console;
using Core.Servers.Implementation;
using Core.Servers.Statistics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppGlobals;

namespace Core
{
    public abstract class Server : IServer
    {
        /// <summary>
        /// Subscriptions are passed straight through to Console.LinesAdded, so the handlers live on
        /// the console object.
        /// </summary>
        public event Action<string> ConsoleTrafficAdded
        {
            add => Console.LinesAdded += value;
            remove => Console.LinesAdded -= value;
        }
        public event Action<ServerStatus> StatusChanged;
        /// <summary>
        /// Holds the one-shot timer from DelayedStart. Keeping the reference stops the timer from
        /// being garbage-collected before it fires.
        /// </summary>
        private Timer _timer;

        #region Properties
        public Guid Guid { get; set; }
        /// <summary>
        /// Guid.Empty when no server type is set.
        /// </summary>
        public Guid GuidOfServerType => ServerType?.ServerTypeGuid ?? Guid.Empty;
        
        public ServerType ServerType { get; set; }
        
        public string Name { get; set; }
        public string Description { get; set; }
        
        public DateTime CreationDate { get; set; }
        
        public bool AutoStartWithMcss { get; set; }
        
        public bool ForceSaveOnStop { get; set; }
        public ServerKeepOnlineSetting KeepOnline { get; set; }
        
        public ServerStartupMethode StartupMethode { get; set; }
        public int AllocatedMemoryInMegabytes { get; set; }
        public PreferredMemorySuffix PreferredMemoryPrefix { get; set; }
        public string StartupLineTemplate { get; set; }
        public string StartupBatFilename { get; set; }

        /// <summary>
        /// Servers implementing IProxyServer use ProxyServer's own StartupLine. All others fill in
        /// StartupLineTemplate.
        /// </summary>
        public string StartupLine
        {
            get
            {
                if (this is IProxyServer)
                {
                    return (this as ProxyServer).StartupLine;
                }

                return FilledInStartupLine(StartupLineTemplate);
            }
        }
        
        public string JavaPathOverride { get; set; }

        public string Path { get; private set; }
        /// <summary>
        /// Removes the instances root and then every backslash. With PathInstances "C:\app\servers"
        /// and Path "C:\app\servers\Survival\", the result is "\Survival\" and then "Survival".
        /// </summary>
        public string FolderName => Path.Replace(Globals.PathInstances, "").Replace(@"\", "");
        public string PathConfig { get; private set; }
        public string PathToServerIcon { get; private set; }
        public bool WasStoppedForBackup { get; set; }

        public int ServerPort { get; set; }
        public string ServerFileChecksum { get; set; }
        
        public string ServerFileVersion { get; set; }
        
        public ServerConsole Console { get; }
        
        /// <summary>
        /// Replaced on each Stop that starts a kill countdown. It is cancelled when the server
        /// reaches Online or Offline, so the countdown does not kill the process.
        /// </summary>
        private CancellationTokenSource _inactivityCountdownCancelToken;
        public ServerStatus Status { get; private set; }
        
        private ServerStopOrigin _lastStopOrigin;
        public ServerStatistics Statistics { get; set; }

        public ServerProcess ServerProcess { get; }

        public Dictionary<Guid, ScheduledTask> ScheduledTasks { get; set; }
        /// <summary>
        /// Each of these builds a new list from ScheduledTasks on every access. Changing a returned
        /// list does not change the dictionary.
        /// </summary>
        public List<ScheduledTask> ScheduledBackupTasks => ScheduledTasks.Values.Where(t => t.Job is BackupJob).ToList();
        public List<ScheduledTask> ScheduledIntervalTasks => ScheduledTasks.Values.Where(t => t.Timing is SecondInterval).ToList();
        public List<ScheduledTask> ScheduledFixedTimeTasks => ScheduledTasks.Values.Where(t => t.Timing is FixedTime).ToList();
        public List<ScheduledTask> ScheduledTimelessTimeTasks => ScheduledTasks.Values.Where(t => t.Timing is NoTiming).ToList();
        
        public Dictionary<Guid, BackupProfile> BackupTemplates { get; set; }
        public Dictionary<Guid, BackupHistoryItem> BackupHistory { get; set; } 
        #endregion

        /// <summary>
        /// ServerType must not be null, because its startup flags are read here for the console.
        /// </summary>
        public Server(string path, ServerType serverType, ServerConsole console)
        {
            Guid = Guid.NewGuid();
            CreationDate = DateTime.Now;
            ServerType = serverType;
            KeepOnline = ServerKeepOnlineSetting.None;
            AutoStartWithMcss = false;
            ForceSaveOnStop = true;
            AllocatedMemoryInMegabytes = 1024;
            PreferredMemoryPrefix = PreferredMemorySuffix.MB;
            Name = "A Minecraft Server";
            Description = "Optional Minecraft server description.";
            StartupLineTemplate = "java -Xms256M -Xmx[RAM]M -jar [SERVERTYPE.NAME].jar";
            JavaPathOverride = "";
            ServerFileChecksum = "";
            ServerFileVersion = "";
            
            // A trailing backslash is added so the config and icon paths can be built by plain
            // concatenation. "C:\s\a" becomes "C:\s\a\" and then "C:\s\a\mcss_server_config.json".
            path = path.EndsWith(@"\") ? path : path + @"\";
            Path = path;
            
            Console = console;
            Console.SetStartupFlags = ServerType.ServerStartupFlags;
            
            PathConfig = $"{path}mcss_server_config.json";
            
            PathToServerIcon = $@"{path}server-icon.png";
            
            Status = ServerStatus.Offline;

            Statistics = new ServerStatistics();
            ServerProcess = new ServerProcess(path);

            ScheduledTasks = new();
            BackupTemplates = new();
            BackupHistory = new();
            
            // Process output goes to the console. The process exit and the console's online flag
            // are the events that move the status to Offline and Online.
            ServerProcess.DataReceived += Console.DataReceivedEventHandler;
            
            ServerProcess.Exited += t =>
            {
                // The stop origin is stored before Offline is raised, because KeepOnlineCheck
                // reads it during that Offline transition.
                _lastStopOrigin = t;
                InvokeServerStatus(ServerStatus.Offline);
            };
            
            Console.OnlineFlagFound += delegate
            {
                InvokeServerStatus(ServerStatus.Online);
            };
        }
        
        /// <summary>
        /// Runs the side effects for the new status first, then stores Status and raises
        /// StatusChanged. Handlers in the switch therefore still see the previous Status value.
        /// </summary>
        public void InvokeServerStatus(ServerStatus status)
        {
            switch (status)
            {
                case ServerStatus.Starting:
                    Statistics.SendNullStat();
                    // A start while the last process is still stopping has no Offline in between.
                    Console.ShouldLookForOnlineFlag = true;

                    break;
                case ServerStatus.Online:
                    
                    // A stop's kill countdown may still be pending. Cancelling it here keeps a
                    // server that came back online from being killed.
                    _inactivityCountdownCancelToken?.Cancel();
                    Console.ShouldLookForOnlineFlag = false;

                    Console.MakeAnnouncement("Your server has finished starting. Thank you for using MC Server Soft.",
                        AnnouncementType.Info);

                    Console.MakeAnnouncement("Join our Discord server > https://discord.example/invite",
                        AnnouncementType.Info);

                    if (Globals.McssSettings.ShowConsoleStartupHelp)
                    {
                        Console.MakeAnnouncement("== === ==", AnnouncementType.Info);
                        Console.MakeAnnouncement("If you can't connect, try to use 'localhost' instead of your IP.", AnnouncementType.Info);

                        Console.MakeAnnouncement("If others can't connect, there might be a portforwarding issue. " + UrlLibrary.DocumentationNetworkTroubleshooting,
                            AnnouncementType.Info);

                        Console.MakeAnnouncement("Other server related problems should be googled!",
                            AnnouncementType.Info);

                        Console.MakeAnnouncement("== === ==", AnnouncementType.Info);

                        Console.MakeAnnouncement("You can hide this message in the settings from 'File > Options - Console' or type 'disable_startup_help'.",
                            AnnouncementType.Info);

                        Console.MakeAnnouncement("== === ==", AnnouncementType.Info);
                    }
                    
                    // Sets the start time of the statistics at the moment the online flag is seen,
                    // not when the process is launched.
                    Statistics.StartDate = DateTime.Now;

                    break;
                case ServerStatus.Offline:
                    
                    // The process exited on its own, so a pending kill countdown is no longer
                    // needed.
                    _inactivityCountdownCancelToken?.Cancel();
                    
                    Console.ShouldLookForOnlineFlag = true;
                    Statistics.StopMonitoring();
                    KeepOnlineCheck();
                    break;
                case ServerStatus.Restarting:
                    Console.MakeAnnouncement("Your server will restart any moment now.",
                        AnnouncementType.Info);
                    
                    // Monitoring stops now. Start turns it on again with the new process name.
                    Statistics.StopMonitoring();
                    break;
                case ServerStatus.Stopping:
                    break;
            }

            Status = status;
            
            StatusChanged?.Invoke(status);
        }

        /// <summary>
        /// Starts once, 500 ms later, on a timer thread, then disposes the timer. Timeout.Infinite
        /// as the period means it never repeats.
        /// </summary>
        public void DelayedStart()
        {
            _timer = new Timer(callback =>
            {
                Start();
                _timer.Dispose();
            }, null, 500, Timeout.Infinite);
        }
        
        public virtual void Start()
        {
            // A second Start while Starting or Online does nothing. Any other status, including
            // Restarting and Stopping, lets it go ahead.
            if (Status == ServerStatus.Starting || Status == ServerStatus.Online)
            {
                return;
            }
            
            InvokeServerStatus(ServerStatus.Starting);
            
            // This check runs before the startup method is looked at, so an empty template also
            // stops a bat-file start. The status goes Starting and then Offline.
            if (string.IsNullOrEmpty(StartupLineTemplate))
            {
                Console.MakeAnnouncement("The startup line is empty, see the server's config for more info.", AnnouncementType.Info);
                InvokeServerStatus(ServerStatus.Offline);
                return;
            }
            
            ServerProcess.Start(BuildStartupArguments());
            // Runs after the process has started, because monitoring needs
            // ServerProcess.ProcessName.
            StartMonitoring();
        }

        /// <summary>
        /// Bat mode runs the batch file through "cmd.exe /C". Otherwise the java executable is the
        /// file to run, and the filled-in StartupLine, with any leading "java " removed, is its
        /// arguments.
        /// </summary>
        protected virtual ProcessStartArguments BuildStartupArguments()
        {
            if (StartupMethode == ServerStartupMethode.BatFile)
            {
                return new ProcessStartArguments
                {
                    FileName = "cmd.exe",
                    Arguments = "/C " + StartupBatFilename,
                };
            }

            return new ProcessStartArguments()
            {
                FileName = GetDesiredJavaPath(),
                Arguments = StartupLine
            };
        }
        
        /// <summary>
        /// Asks the server to stop by sending "stop". Offline follows only from the process's
        /// Exited event.
        /// </summary>
        public virtual void Stop()
        {
            if (Status == ServerStatus.Offline)
            {
                return;
            }

            InvokeServerStatus(ServerStatus.Stopping);
            
            ServerProcess.SendCommand("stop");

            // A value of -1 or less turns the kill countdown off. A value of 30 waits 30,000 ms
            // and kills the process if it is still not Offline.
            if (Globals.McssSettings.ServerInactivityKillCounter > -1)
            {
                // Progress<T> captures the SynchronizationContext current at construction and runs
                // the callback there, or on the thread pool when there is none. The status check
                // runs there when the countdown ends.
                Progress<bool> timeout = new(value =>
                {
                    if (Status != ServerStatus.Offline)
                    {
                        Console.MakeAnnouncement($"The server was auto killed after {Globals.McssSettings.ServerInactivityKillCounter} seconds.", AnnouncementType.Info);
                        Console.MakeAnnouncement("You can edit this setting in the program settings", AnnouncementType.Info);
                        
                        // Offline follows once through the process's Exited event, with its stop origin.
                        Kill();
                    }
                });

                _inactivityCountdownCancelToken = new();
                
                Task.Run(() =>
                {
                    int countTotal = Globals.McssSettings.ServerInactivityKillCounter * 1000;

                    RunInactivityCountdown(countTotal, timeout, _inactivityCountdownCancelToken.Token);
                });
            }
        }

        /// <summary>
        /// When offline it announces Restarting and starts. Otherwise it stops and starts again
        /// from the next process exit.
        /// </summary>
        public void Restart()
        {
            if (Status == ServerStatus.Offline)
            {
                InvokeServerStatus(ServerStatus.Restarting);
                Start();
            }
            else
            {
                InvokeServerStatus(ServerStatus.Restarting);
                
                Action<ServerStopOrigin> serverStopped = null;
                // The handler is declared as null first so that it can refer to itself. It removes
                // itself after one use, so later exits do not restart the server again.
                serverStopped = delegate
                    {
                        Start();
                        ServerProcess.Exited -= serverStopped;
                    };

                ServerProcess.Exited += serverStopped;
                
                Stop();
            }
        }

        /// <summary>
        /// Ends the process at once without sending "stop". Offline follows from the process's
        /// Exited event.
        /// </summary>
        public void Kill()
        {
            if (Status == ServerStatus.Offline)
            {
                return;
            }
            
            InvokeServerStatus(ServerStatus.Stopping);

            ServerProcess.Kill();
        }

        public void SendCommand(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                return;
            }
            
            // Leading slashes are removed only while Online, so "/say hi" is sent as "say hi".
            // While offline, "/start" is not trimmed and goes to the process unchanged.
            if (Status == ServerStatus.Online)
            {
                command = command.TrimStart('/');
            }

            // "start", "restart" and "disable_startup_help" are handled here and never reach the
            // process. "start" acts only when Offline, and "restart" only when Online.
            if (command == "start")
            {
                if (Status == ServerStatus.Offline)
                {
                    Start();
                }
                
                return;
            }

            if (command == "restart")
            {
                if (Status == ServerStatus.Online)
                {
                    Restart();
                }
                
                return;
            }

            if (command == "disable_startup_help")
            {
                Console.MakeAnnouncement(
                    Globals.McssSettings.ShowConsoleStartupHelp ? "The startup help has been disabled." : "The startup help is already disabled.",
                    AnnouncementType.Info);

                // The setting changes in memory only. Nothing here saves it.
                Globals.McssSettings.ShowConsoleStartupHelp = false;

                return;
            }
            
            ServerProcess.SendCommand(command);
        }

        /// <summary>
        /// Sends the commands one at a time, in order, each through the same filtering as
        /// SendCommand.
        /// </summary>
        public void SendCommands(IEnumerable<string> commands)
        {
            foreach (string command in commands)
            {
                SendCommand(command);
            }
        }

        /// <summary>
        /// Empty paths are ignored. As in the constructor, Path gets a trailing backslash and the
        /// config and icon paths are built from it.
        /// </summary>
        public void UpdatePath(string newPath)
        {
            if (!string.IsNullOrEmpty(newPath))
            {
                newPath = newPath.EndsWith(@"\") ? newPath : newPath + @"\";
                Path = newPath;
                PathConfig = $"{newPath}mcss_server_config.json";
                PathToServerIcon = $@"{newPath}server-icon.png";
                ServerProcess.SetWorkingDirectory(newPath);
            }
        }

        /// <summary>
        /// Checks only that the fields are set. It does not check that the folder or the config
        /// file exists.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Path)
                   && !string.IsNullOrEmpty(PathConfig)
                   && Guid != Guid.Empty;
        }

        public bool IsPlayable()
        {
            return this is IPlayableServer;
        }

        public bool HasPlugins()
        {
            return this is IPluginServer;
        }

        public bool HasMods()
        {
            return this is IModdedServer;
        }

        /// <summary>
        /// The cast holds because ScheduledBackupTasks keeps only tasks whose Job is a BackupJob.
        /// </summary>
        public bool IsScheduledBackup(Guid backupGuid)
        {
            return ScheduledBackupTasks.Any(b => ((BackupJob)b.Job).BackupIdentifier == backupGuid);
        }

        public ServerDetails Details()
        {
            return new ServerDetails(
                Guid,
                ServerType,
                Status,
                Name,
                ServerPort,
                ServerFileVersion,
                Description,
                AllocatedMemoryInMegabytes,
                Path,
                CreationDate);
        }

        /// <summary>
        /// With both display settings on, version "1.20.1", 3 players online and a limit of 20, the
        /// result is "1.20.1 - 3/20". With only the version setting on, it is "1.20.1 ", with the
        /// trailing space. With neither, or no players online, it is an empty string.
        /// </summary>
        public string GenerateOptionalText()
        {
            string optionalText = "";

            if (Globals.McssSettings.ServerTabDisplayVersion)
            {
                optionalText += $"{ServerFileVersion} ";
            }

            if (Globals.McssSettings.ServerTabDisplayOnlinePlayerCount)
            {
                if (this is IPlayableServer playableServer)
                {
                    if (playableServer.AreTherePlayersOnline)
                    {
                        if (Globals.McssSettings.ServerTabDisplayVersion)
                        {
                            optionalText += "- ";
                        }

                        optionalText += $"{playableServer.PlayerManager.Count()}/{playableServer.PlayerLimit}";
                    }
                }
            }

            return optionalText;
        }

        /// <summary>
        /// Fills in a template that has not been saved yet, so a settings screen can show the
        /// result before it is stored.
        /// </summary>
        public virtual string GeneratePreviewOfStartupLine(string previewingStartupLine)
        {
            return FilledInStartupLine(previewingStartupLine);
        }
        
        internal void StartMonitoring()
        {
            Statistics.StartMonitoring(ServerProcess.ProcessName);
        }
        
        /// <summary>
        /// A server-level override wins over the global one. When both are empty, "java" is used
        /// and is looked up on the system path.
        /// </summary>
        public string GetDesiredJavaPath()
        {
            string serverJavaPathOverride = JavaPathOverride;
            string globalJavaPathOverride = Globals.McssSettings.GlobalJavaPathOverride;

            if (!string.IsNullOrEmpty(serverJavaPathOverride))
            {
                return serverJavaPathOverride;
            }

            if (!string.IsNullOrEmpty(globalJavaPathOverride))
            {
                return globalJavaPathOverride;
            }

            return "java";
        }

        /// <summary>
        /// Reads the raw template. When it contains "[SERVERTYPE.NAME]" followed by the extension,
        /// the server file is Path plus the type's name and extension. Otherwise the first
        /// space-separated token containing the extension is used, so "java -jar core.jar nogui"
        /// gives Path plus "core.jar". An empty string means no match.
        /// </summary>
        public string AttemptToGetPathToServerFileFromStartupLine()
        {
            if (StartupLineTemplate.Contains($"[SERVERTYPE.NAME]{ServerType.FileExtension}"))
            {
                return $@"{Path}{ServerType.Name}{ServerType.FileExtension}";
            }

            if (StartupLineTemplate.Contains($"{ServerType.FileExtension}"))
            {
                string[] parts = StartupLineTemplate.Split(' ');

                foreach (string part in parts)
                {
                    if (!part.Contains(ServerType.FileExtension))
                    {
                        continue;
                    }
                    
                    return $@"{Path}{part.Trim(' ')}";
                }
            }

            return "";
        }

        /// <summary>
        /// Blocks its thread for the whole wait and checks for cancellation only afterwards. A
        /// count of 0 reports at once.
        /// </summary>
        private void RunInactivityCountdown(int count, IProgress<bool> timeout, CancellationToken cancelToken)
        {
            Thread.Sleep(count);
            
            if (cancelToken.IsCancellationRequested)
            {
                return;
            }
            
            timeout?.Report(true);
        }

        /// <summary>
        /// Aggressive restarts after every stop. Elevated restarts only when the last stop origin
        /// was External. Any other setting never restarts.
        /// </summary>
        private void KeepOnlineCheck()
        {
            if (KeepOnline == ServerKeepOnlineSetting.Aggressive)
            {
                KeepOnlineAutoStart();
                return;
            }

            if (KeepOnline == ServerKeepOnlineSetting.Elevated)
            {
                if (_lastStopOrigin == ServerStopOrigin.External)
                {
                    KeepOnlineAutoStart();
                }
            }
        }

        private void KeepOnlineAutoStart()
        {
            Console.MakeAnnouncement("I'm sorry, Dave. I'm afraid I can't do that.", AnnouncementType.Info);
            Console.MakeAnnouncement("Keep Online is enabled. The server will restart now.", AnnouncementType.Info);
            Console.MakeAnnouncement("You can disable this setting from Server > Keep Online Mode", AnnouncementType.Info);
            DelayedStart();
        }

        /// <summary>
        /// With 1024 MB, type name "paper" and the default template, this gives "java -Xms256M
        /// -Xmx1024M -jar paper.jar", then adds " nogui". It then removes the leading "java ",
        /// because the executable is passed separately as FileName. A null template gives " nogui".
        /// </summary>
        private string FilledInStartupLine(string startupLine)
        {
            string filledInStartupLine = startupLine?.Replace("[RAM]", AllocatedMemoryInMegabytes.ToString()) ?? "";
            filledInStartupLine = filledInStartupLine?.Replace("[SERVERTYPE.NAME]", ServerType.Name) ?? "";
            
            if (!filledInStartupLine.Contains("nogui"))
            {
                filledInStartupLine += " nogui";
            }

            if (filledInStartupLine.StartsWith("java "))
            {
                filledInStartupLine = filledInStartupLine.Remove(0, 5);
            }

            return filledInStartupLine;
        }

        /// <summary>
        /// Returns true when both servers are of type T or neither is. It returns false when only
        /// one of them is.
        /// </summary>
        public bool EqualServerOfType<T>(IServer otherServer)
        {
            if (otherServer is T && this is T || !(otherServer is T) && !(this is T))
            {
                return true;
            }
            
            return false;
        }
    }
}
