/*
 * Keeps the in-memory registry of game servers and of the server types they are built from, and
 * routes every create, import, clone, update, delete, start, stop and configuration request for
 * them to the data layer. The constructor registers the server types and attaches the status and
 * scheduler handlers. Only then does it read each saved server folder through InitializeServer and
 * AddServer, so every handler is in place before the first server is loaded or auto-started. Long
 * file work runs through Task.Run and reports back through Progress<T> callbacks, which add the
 * new server to the dictionary, save its instance config and raise the matching event. The
 * scheduler queues a server's interval tasks when it turns Online and drops them when it turns
 * Offline, and fired jobs come back through JobInvoked, which starts, stops, kills or restarts
 * servers, sends commands or runs backups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core;
using Core.Events;
using Core.Scheduling;
using Core.Scheduling.Scheduling;
using Core.Scheduling.Timings;
using Core.Servers;
using Core.Servers.Implementation;
using Core.ServerAssets.Installer;
using Core.ServerAssets.Proxy;
using DataAccessLayer;
using DataAccessLayer.Configuration.Server;
using LogicLayer.Config;
using Logging;
using Telemetry;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using Core.DataTransferObjects;
using ServerStartupMethode = Core.Servers.ServerStartupMethode;

namespace LogicLayer
{
    public class ServerManager
    {
        /// <summary>
        /// Data-layer object that does all file and folder work; this class decides what to call
        /// and keeps the in-memory state in step with it.
        /// </summary>
        private readonly ServerManagerDataImplementation _data;
        /// <summary>
        /// Every loaded server keyed by its own Guid. AddServer is where entries are added and
        /// DeleteServer where they are removed.
        /// </summary>
        private readonly Dictionary<Guid, IServer> _servers;
        /// <summary>
        /// Known server types keyed by ServerTypeGuid, filled in the constructor. InitializeServer
        /// looks types up here, so they must be registered before any server is loaded.
        /// </summary>
        private readonly Dictionary<Guid, ServerType> _serverTypes;
        public BackupManager BackupManager { get; }
        public Scheduler Scheduler { get; }
        public BStats BStats { get; protected set; }

        /// <summary>
        /// Built anew on each read, in the order chosen by the tab-order setting, so callers get a
        /// fresh list and changing it does not touch the dictionary.
        /// </summary>
        public List<IServer> Servers => GetOrderedListOfServers();
        public List<Guid> ServerGuids => _servers.Keys.ToList();
        public List<ServerType> ServerTypes => _serverTypes.Values.ToList();

        public event Action<NewServerCreatedEventArgs> NewServerCreated;
        public event Action<ServerDetails> NewServerImported;
        public event Action<ServerDetails> NewServerCloned;
        /// <summary>
        /// Raised by AddNewServer for all three ways a server is added, before the more specific
        /// created, imported or cloned event.
        /// </summary>
        public event Action<ServerDetails> NewServerCreatedImportedOrCloned;
        public event Action<ServerDetails> ServerLoaded;
        public event Action<Guid> ServerDeleted;
        public event Action<Guid> ServerEdited;
        /// <summary>
        /// Carries the server guid and its new online player count, forwarded from that server's
        /// player manager.
        /// </summary>
        public event Action<Guid, int> TotalAmountOfOnlinePlayersHasChanged;
        public event Action DeletedLastServer;
        public event Action<ProgressEventArgs> ServerMigrationProgressChanged;
        public event Action<ProgressEventArgs> ServerCloningProgressChanged;
        public event Action<Guid> ServerUpdateCompleted;


        /// <summary>
        /// Order matters here: handlers are attached before servers are loaded, so ServerLoaded and
        /// the status changes caused by loading and auto-start reach them.
        /// </summary>
        public ServerManager(List<ServerType> serverTypes)
        {
            _data = new ServerManagerDataImplementation();
            _servers = new Dictionary<Guid, IServer>();
            _serverTypes = new Dictionary<Guid, ServerType>();
            BackupManager = new BackupManager(this);
            Scheduler = new Scheduler();

            //Setup BStats.
            if (Globals.McssSettings.Telemetry)
            {
                BStats = new BStats();
                // The folder's disk size is read on the thread pool, so each loaded server is
                // counted without holding up loading.
                ServerLoaded += serverDetails => Task.Run(()=>
                {
                    var serverSize = _data.GetServerDiskSizeInMegabytes(serverDetails.Path);
                    BStats.IncrementServerCount(serverDetails, serverSize);
                });
                ServerDeleted += guid => BStats.DecreaseServerCount(guid);
                ServerStatusChanged += info => BStats.ReportServerStatus(info);
            }

            //Handling scheduled task queueing on server events.
            ServerStatusChanged += info =>
            {
                // A deleted server is already gone when the exit of its killed process arrives.
                var server = GetServer(info.Guid);
                if (server == null)
                    return;
                switch (info.Status)
                {
                    case ServerStatus.Offline:
                        // Only the ids of the server's interval tasks are unqueued, so tasks
                        // queued in other ways, such as fixed-time ones, stay in the queue.
                        Scheduler.UnqueueTasks(server.ScheduledIntervalTasks.Select(t => t.TaskId));
                        break;
                    case ServerStatus.Online:
                        Logger.Info("Queuing tasks for " + server.Name);
                        // Interval tasks run only while the server is online, so they are queued
                        // each time it comes Online and dropped again when it goes Offline.
                        Scheduler.QueueTasks(server.ScheduledIntervalTasks);
                        break;
                }
            };

            //Handle scheduled tasks that fire off events.
            Scheduler.JobInvoked += scheduledTask =>
            {
                // A null task is logged and ignored instead of being matched against the job types
                // below.
                if (scheduledTask == null)
                {
                    Logger.Info("Failed to run task. Task is null");
                    return;
                }

                // A disabled task still fires, but it returns here without running its job.
                if (!scheduledTask.Enabled)
                    return;

                // Tasks set to Any skip the player check. For a server that is not playable the
                // requirement is ignored and the job runs.
                if (scheduledTask.PlayerRequirement != TaskPlayerRequirement.Any)
                {
                    var server = GetServer(scheduledTask.GuidOfServer);
                    if (server.IsPlayable())
                    {
                        var playableServer = (server as IPlayableServer);
                        switch (scheduledTask.PlayerRequirement)
                        {
                            // The task is skipped when the player state is not the one named:
                            // Players runs only while someone is online, NoPlayers only while
                            // nobody is.
                            case TaskPlayerRequirement.Players when !playableServer.AreTherePlayersOnline:
                            case TaskPlayerRequirement.NoPlayers when playableServer.AreTherePlayersOnline:
                                return;
                        }
                    }
                }

                // Each job kind is matched by its runtime type. The server is looked up again for
                // each action, and the null-conditional call skips the action if the server has
                // been removed.
                switch (scheduledTask.Job)
                {
                    case ServerActionJob serverActionJob:
                        switch (serverActionJob.Action)
                        {
                            case ServerAction.Stop:
                                GetServer(scheduledTask.GuidOfServer)?.Stop();
                                break;
                            case ServerAction.Start:
                                GetServer(scheduledTask.GuidOfServer)?.Start();
                                break;
                            case ServerAction.Kill:
                                GetServer(scheduledTask.GuidOfServer)?.Kill();
                                break;
                            case ServerAction.Restart:
                                GetServer(scheduledTask.GuidOfServer)?.Restart();
                                break;
                        }

                        break;
                    case CommandJob commandJob:
                        GetServer(scheduledTask.GuidOfServer)?.SendCommands(commandJob?.Commands);
                        break;
                    case BackupJob backupJob:
                        // Backups run through BackupManager with the backup id and the server guid
                        // rather than through the server object.
                        BackupManager.RunBackup(backupJob.BackupIdentifier, scheduledTask.GuidOfServer);
                        break;
                }
            };

            //Initialize data for handing off server settings.
            foreach (var serverType in serverTypes)
            {
                // Types with an empty guid, or with a guid already seen, are skipped, so among
                // duplicates the first one in the list is kept.
                if (!_serverTypes.ContainsKey(serverType.ServerTypeGuid) && Guid.Empty != serverType.ServerTypeGuid)
                    _serverTypes.Add(serverType.ServerTypeGuid, serverType);
            }

            //Load Servers.
            var serverPaths = _data.LoadServerPaths();
            // LoadServer skips folders whose config repeats an already loaded guid or that do not
            // yield a valid server.
            foreach (var serverPath in serverPaths) LoadServer(serverPath);

            // Auto-start comes last, after the status handler above is attached, so each server
            // that reaches Online gets its interval tasks queued.
            if (Any()) CheckForServerAutoStarts();
        }

        #region Public Methods

        /// <summary>
        /// Builds the in-memory server here and hands file creation to the data layer on the thread
        /// pool. The server is registered only when the data layer reports progress.
        /// </summary>
        public void CreateNewServer(NewServerDetailsDTO newServerDetails, string pathToServerFile,
            JarInstaller detectedJarInstaller)
        {
            // Progress<T> posts its callback to the synchronization context captured at
            // construction, so the dictionary and the events are updated on the caller's context
            // when there is one, and on the thread pool otherwise.
            var newServerCreatedProgress = new Progress<NewServerCreatedProgress>(createdProgress =>
            {
                // The progress callback may report the same server more than once. AddNewServer
                // returns false for a server that is invalid or cannot be added, and then no
                // creation event is raised, but the instance config is still saved. It is saved
                // before the event, so a caller's edit on the event is not overwritten.
                bool added = AddNewServer(createdProgress.Server);
                SaveInstanceConfig(createdProgress.Server);
                if (added)
                {
                    NewServerCreated?.Invoke(new NewServerCreatedEventArgs(createdProgress));
                }
            });

            // The base server carries the DTO's name, memory, port and type before the data layer
            // creates its files.
            var newServer = CreateNewBaseServer(newServerDetails);
            Task.Run(() => _data.CreateServer(newServer, newServerDetails.AcceptEula, pathToServerFile,
                detectedJarInstaller, newServerCreatedProgress));
        }

        /// <summary>
        /// Imports an existing folder by copying it into a new server path. Copy progress goes out
        /// through ServerMigrationProgressChanged and the finished server arrives at
        /// importCompleted.
        /// </summary>
        public void ImportServer(NewServerDetailsDTO serverDetails, string pathToServerFile,
            ServerStartupMethode startupMethode, string startupFileName)
        {
            var migrationProgressChanged = new Progress<ProgressEventArgs>(args =>
            {
                ServerMigrationProgressChanged?.Invoke(args);
            });
            var importCompleted = new Progress<Server>(importedServer =>
            {
                // Unlike creation, the instance config is saved and the event raised only when the
                // server was actually added.
                if (AddNewServer(importedServer))
                {
                    SaveInstanceConfig(importedServer);
                    NewServerImported?.Invoke(new ServerDetails(importedServer));
                }
            });
            var newServer = CreateNewBaseServer(serverDetails);

            // Without a startup file name, the defaults of the server type stay in place.
            if (!string.IsNullOrEmpty(startupFileName))
            {
                newServer.StartupMethode = startupMethode;
                switch (newServer.StartupMethode)
                {
                    case ServerStartupMethode.JavaStartupLine:
                        // The template's placeholder jar name is swapped for the given file, e.g.
                        // startup file server-1.jar turns ...[SERVERTYPE.NAME].jar... into
                        // ...server-1.jar....
                        newServer.StartupLineTemplate =
                        newServer.StartupLineTemplate.Replace("[SERVERTYPE.NAME].jar", startupFileName);
                        break;
                    case ServerStartupMethode.BatFile:
                        newServer.StartupBatFilename = startupFileName;
                        break;
                }
            }

            Task.Run(() =>
                _data.CopyServerFiles(newServer, serverDetails.FolderName, pathToServerFile, migrationProgressChanged,
                    importCompleted));
        }

        /// <summary>
        /// The source guid must name a loaded server, because its settings and its folder are read
        /// directly from the instance GetServer returns.
        /// </summary>
        public void CloneServer(Guid sourceServerGuid, NewServerDetailsDTO newServerDetails)
        {
            var cloningProgressChanged = new Progress<ProgressEventArgs>(args =>
            {
                ServerCloningProgressChanged?.Invoke(args);
            });
            var cloningCompleted = new Progress<Server>(clonedServer =>
            {
                if (AddNewServer(clonedServer))
                {
                    SaveInstanceConfig(clonedServer);
                    NewServerCloned?.Invoke(new ServerDetails(clonedServer));
                }
            });

            var newServer = CreateNewBaseServer(newServerDetails);
            var sourceServer = GetServer(sourceServerGuid);
            /*
             * This will transfer the McssSettings without the need to do further editing.
             */
            newServer.AutoStartWithMcss = sourceServer.AutoStartWithMcss;
            newServer.ForceSaveOnStop = sourceServer.ForceSaveOnStop;
            newServer.KeepOnline = sourceServer.KeepOnline;
            newServer.StartupLineTemplate = sourceServer.StartupLineTemplate;
            newServer.JavaPathOverride = sourceServer.JavaPathOverride;

            // The files come from the source server's folder, while the new server keeps its own
            // name, port, memory and type from the DTO.
            Task.Run(() =>
                _data.CopyServerFiles(newServer, newServerDetails.FolderName, sourceServer.Path, cloningProgressChanged,cloningCompleted));
        }

        /// <summary>
        /// Replaces the server file with the new jar on the thread pool. The completion callback
        /// ignores the bool it receives.
        /// </summary>
        public void UpdateServer(IServer targetServer, string pathToNewJarFile)
        {
            var updateCompleted = new Progress<bool>(completed =>
            {
                ServerUpdateCompleted?.Invoke(targetServer.Guid);
                // The checksum is compared with the new jar, so a changed file refreshes the
                // stored version before listeners see ServerEdited.
                ValidateServerFileInfo(targetServer, pathToNewJarFile);
                ServerEdited?.Invoke(targetServer.Guid);
            });
            Task.Run(() => _data.UpdateServer(pathToNewJarFile, targetServer.Path,
                targetServer.ServerType.Name, targetServer.ServerType.FileExtension, updateCompleted));
        }

        /// <summary>
        /// The guid must be loaded, because the dictionary indexer is used directly. The process is
        /// killed, statistics are stopped and all of the server's scheduled tasks are unqueued
        /// before any files are touched.
        /// </summary>
        public void DeleteServer(Guid guid, bool keepFiles = false)
        {
            _servers[guid].Kill();
            _servers[guid].Statistics.StopAllUpdates();
            Scheduler.UnqueueTasks(_servers[guid].ScheduledTasks.Keys);
            var deleteCompleted = new Progress<bool>(value =>
            {
                ServerDeleted?.Invoke(guid);
                // The server left the dictionary before its files were deleted, so the count no
                // longer includes it.
                if (_servers.Count() <= 0)
                {
                    DeletedLastServer?.Invoke();
                }
            });
            // The server leaves the dictionary here, on the caller's thread, and the data calls
            // below use the instance taken before.
            var server = _servers[guid];
            _servers.Remove(guid);
            Task.Run(() =>
            {
                // With keepFiles only the instance config file is deleted; otherwise the whole
                // server folder is removed.
                if (keepFiles)
                    _data.DeleteServerConfig(server.PathConfig, deleteCompleted);
                else
                    _data.DeleteServer(server.Path, deleteCompleted);
            });
        }

        /// <summary>
        /// Called when the process fails to start. It writes a diagnosis into the server console as
        /// Fatal announcements, checking the startup file first, then the bat file's target, then
        /// Java.
        /// </summary>
        public void RunServerDebugger(Guid selectedServerGuid)
        {
            var server = GetServer(selectedServerGuid);

            if (server != null)
            {
                server.Console.MakeAnnouncement("Failed to start server, something is wrong.",
                    Core.Servers.Console.AnnouncementType.Fatal);

                server.Console.MakeAnnouncement("Running the Startup Debugger.",
                    Core.Servers.Console.AnnouncementType.Fatal);

                server.Console.MakeAnnouncement(
                    "Startup Methode: " + server.StartupMethode.GetDescription(),
                    Core.Servers.Console.AnnouncementType.Fatal);

                // When the startup file is missing, the Java checks below are not reached.
                if (!ValidateServerLaunchOptions(server))
                {
                    server.Console.MakeAnnouncement("> The file used to start the server doesn't exist.",
                        Core.Servers.Console.AnnouncementType.Fatal);

                    server.Console.MakeAnnouncement(
                        "> Check your server settings or make sure it has the correct name.",
                        Core.Servers.Console.AnnouncementType.Fatal);
                }
                else
                {
                    if (server.StartupMethode == ServerStartupMethode.BatFile)
                    {
                        // A bat file whose target path is missing or cannot be read ends the
                        // diagnosis here.
                        if (!ValidateBatFile(server))
                        {
                            server.Console.MakeAnnouncement("> The forge path in the bat file doesn't exist.",
                                Core.Servers.Console.AnnouncementType.Fatal);
                            return;
                        }
                        else if (server.Console.Contains("error: could not find or load main class @user_jvm_args.txt",
                                     true))
                        {
                            server.Console.MakeAnnouncement(
                                "> Make sure you have the correct Java version and run the Bat Validator afterwards.",
                                Core.Servers.Console.AnnouncementType.Fatal);
                        }
                    }

                    // A Java version string of Unknown is taken to mean Java is absent; only when
                    // a version is known is the console searched for the heap size error text.
                    if (AppGlobals.SystemInfo.GetJavaVersion().Version == "Unknown")
                    {
                        server.Console.MakeAnnouncement("> Java does not appear to be installed.",
                            Core.Servers.Console.AnnouncementType.Fatal);
                        server.Console.MakeAnnouncement("> Check what version you need:",
                            Core.Servers.Console.AnnouncementType.Fatal);
                        server.Console.MakeAnnouncement("> " + AppGlobals.UrlLibrary.DocumentationSupportedJavaVersions,
                            Core.Servers.Console.AnnouncementType.Fatal);
                    }
                    else if (server.Console.Contains("the specified size exceeds the maximum representable size",
                                 true))
                    {
                        server.Console.MakeAnnouncement(
                            "> Make sure you are using the 64 bit version of Java, check your server settings.",
                            Core.Servers.Console.AnnouncementType.Fatal);
                    }
                }
            }
        }

        /// <summary>
        /// Only .jar types are checked, for a file named after the type, e.g. type Name abc checks
        /// for abc.jar in the folder. Every other extension passes.
        /// </summary>
        public bool AreLaunchOptionsValid(string pathToServerFolder, ServerType serverType)
        {
            if (serverType.FileExtension == ".jar")
            {
                var fileName = serverType.Name + serverType.FileExtension;
                return _data.DoesFileExist(pathToServerFolder, fileName);
            }

            return true;
        }

        /// <summary>
        /// For a Java startup line, the server file path is taken from the line itself and checked
        /// as a full path. For a bat file, the bat file itself must exist in the server folder.
        /// </summary>
        public bool ValidateServerLaunchOptions(IServer server)
        {
            if (server.StartupMethode == ServerStartupMethode.JavaStartupLine)
            {
                var startupOptions = server.AttemptToGetPathToServerFileFromStartupLine();
                return (_data.DoesFileExist(startupOptions));
            }

            // Any startup method other than JavaStartupLine or BatFile always counts as invalid.
            return server.StartupMethode == ServerStartupMethode.BatFile &&
                   (_data.DoesFileExist(server.Path, server.StartupBatFilename));
        }

        /// <summary>
        /// Reads the server file path written inside the bat file and checks that it exists; an
        /// empty or null result counts as invalid.
        /// </summary>
        public bool ValidateBatFile(IServer server)
        {
            var serverPath = _data.DetermineServerFilePathFromBatFile(server.Path, server.StartupBatFilename);

            if (string.IsNullOrEmpty(serverPath))
                return false;

            return _data.DoesFileExist(serverPath);
        }

        public bool Any()
        {
            return _servers.Any();
        }

        /// <summary>
        /// Linear scan over all loaded servers. A port of 0, which InitializeServer sets for
        /// servers with no port source, matches each of those servers.
        /// </summary>
        public bool IsThisPortBeingUsed(int port)
        {
            var servers = Servers;
            return servers != null && servers.Any(s => s.ServerPort == port);
        }

        /// <summary>
        /// Starting counts as active as well as Online; any other status does not.
        /// </summary>
        public bool AreThereServersActive()
        {
            foreach (var server in _servers.Values)
            {
                switch (server.Status)
                {
                    case ServerStatus.Starting:
                    case ServerStatus.Online:
                        return true;
                }
            }

            return false;
        }

        public bool DoesServerExist(Guid guid)
        {
            return (_servers.ContainsKey(guid));
        }

        /// <summary>
        /// Returns null for an unknown guid, unlike the dictionary indexer used elsewhere in this
        /// class, which throws.
        /// </summary>
        public IServer GetServer(Guid guid)
        {
            return _servers.TryGetValue(guid, out var server) ? server : null;
        }

        /// <summary>
        /// Guids come in the display order of Servers, unlike ServerGuids, which follows dictionary
        /// order.
        /// </summary>
        public List<Guid> GetListOfServerGuids()
        {
            return Servers.Select((s) => s.Guid).ToList();
        }

        /// <summary>
        /// Prunes guids of servers that no longer exist from the proxy's own list and returns that
        /// same list object, so the cleanup stays in the proxy. A guid that names no server, or
        /// names a server that is not a proxy, gives an empty sequence.
        /// </summary>
        public IEnumerable<Guid> GetSubServerGuids(Guid guidOfProxyServer)
        {
            if (!DoesServerExist(guidOfProxyServer) || GetServer(guidOfProxyServer) is not IProxyServer network)
                return Enumerable.Empty<Guid>();

            // Removals are collected first because removing from the list while enumerating it
            // would throw.
            var invalidSubServers = new List<Guid>();
            foreach (var subServer in network.SubServerGuids)
            {
                if (!DoesServerExist(subServer))
                {
                    invalidSubServers.Add(subServer);
                }
            }
            foreach (var invalidSubServer in invalidSubServers)
            {
                network.SubServerGuids.Remove(invalidSubServer);
            }
            
            return network.SubServerGuids;
        }

        /// <summary>
        /// The result is lazy: the filter runs when it is enumerated, against the dictionary as it
        /// is at that moment.
        /// </summary>
        public IEnumerable<IServer> GetServersByGuids(IEnumerable<Guid> guids)
        {
            // Unknown guids are skipped.
            return guids.Where(guid => _servers.ContainsKey(guid)).Select(guid => _servers[guid]);
        }

        /// <summary>
        /// Unknown guids are ignored. For a known one, ServerEdited is raised and then the instance
        /// config is written from the current in-memory values.
        /// </summary>
        public void Update(Guid guid)
        {
            if (_servers.ContainsKey(guid))
            {
                ServerEdited?.Invoke(guid);
                SaveInstanceConfig(GetServer(guid));
            }
        }

        /// <summary>
        /// The icon methods return false for an unknown guid; otherwise they pass the server
        /// folder, or for removal the icon path, to the data layer and return its result.
        /// </summary>
        public bool HasServerIcon(Guid serverGuid)
        {
            if (!_servers.ContainsKey(serverGuid)) return false;
            return _data.HasServerIcon(GetServer(serverGuid).Path);
        }

        public bool SetServerIcon(Guid serverGuid, string pathToExistingServerIcon)
        {
            if (!_servers.ContainsKey(serverGuid)) return false;
            return _data.SetServerIcon(GetServer(serverGuid).Path, pathToExistingServerIcon);
        }

        public bool RemoveServerIcon(Guid serverGuid)
        {
            if (!_servers.ContainsKey(serverGuid)) return false;
            return _data.RemoveServerIcon(GetServer(serverGuid).PathToServerIcon);
        }
        /// <summary>
        /// Classifies an installer jar by the text of its manifest. Both Forge markers, searched
        /// without regard to case, give Forge, which is checked before Fabric; Fabric needs both of
        /// its markers. A null manifest or no full match gives NA.
        /// </summary>
        public JarInstaller DetectTypeOfJarInstaller(string pathToJar)
        {
            var metaInfManifest = _data.ReadMetaInfManifest(pathToJar);
            if(metaInfManifest != null)
            {
                if(0 < metaInfManifest.IndexOf("SimpleInstaller", StringComparison.CurrentCultureIgnoreCase) 
                   && 0 < metaInfManifest.IndexOf("minecraftforge", StringComparison.CurrentCultureIgnoreCase))
                {
                    return JarInstaller.Forge;
                }

                if(0 < metaInfManifest.IndexOf("FabricInstaller", StringComparison.CurrentCultureIgnoreCase) 
                   && 0 < metaInfManifest.IndexOf("fabricmc", StringComparison.CurrentCultureIgnoreCase))
                {
                    return JarInstaller.Fabric;
                }
            }

            return JarInstaller.NA;
        }
        /// <summary>
        /// Builds a servers map for the proxy config with one entry per sub-server, keyed by the
        /// server name in lower case with spaces turned into underscores. E.g. My Lobby on port
        /// 25566 becomes my_lobby with address localhost:25566.
        /// </summary>
        public string GenerateYamlForSubServerList(Guid guidOfNetworkServer)
        {
            var subServers = (GetServer(guidOfNetworkServer) as IProxyServer).SubServerGuids;
            var servers = new Dictionary<string, ServerSubItem>();
            foreach (var guid in subServers)
            {
                var name = GetServer(guid).Name.ToLower().Replace(" ", "_");
                var port = GetServer(guid).ServerPort;
                servers.Add(name, new ServerSubItem
                {
                    Address = $"localhost:{port}",
                    Motd = "&1Just another BungeeCord - Forced Host",
                    Restricted = false
                });
            }

            var config = new Dictionary<string, Dictionary<string, ServerSubItem>>
            {
                {"servers", servers}
            };

            // The underscored naming convention writes the ServerSubItem member names in lower
            // snake case.
            var serializer = new SerializerBuilder().WithNamingConvention(UnderscoredNamingConvention.Instance).Build();
            return serializer.Serialize(config);
        }

        /// <summary>
        /// The commands text is used only by the Commands action; an action matching no case does
        /// nothing.
        /// </summary>
        public void RunAction(IEnumerable<Guid> guids, ServerGroupAction action, string commands = "")
        {
            switch (action)
            {
                case ServerGroupAction.Start:
                    StartServers(guids);
                    break;
                case ServerGroupAction.Stop:
                    StopServers(guids);
                    break;
                case ServerGroupAction.Restart:
                    RestartServers(guids);
                    break;
                case ServerGroupAction.Kill:
                    KillServers(guids);
                    break;
                case ServerGroupAction.Commands:
                    SendCommandsToServers(guids, commands);
                    break;
            }

            return;
        }

        /// <summary>
        /// The keys are copied with ToList, so the set of servers is fixed at the moment of the
        /// call.
        /// </summary>
        public void StartAllServers()
        {
            StartServers(_servers.Keys.ToList());
        }

        public void StopAllServers()
        {
            StopServers(_servers.Keys.ToList());
        }

        public void RestartAllServers()
        {
            RestartServers(_servers.Keys.ToList());
        }

        public void KillAllServers()
        {
            KillServers(_servers.Keys.ToList());
        }

        /// <summary>
        /// Only Offline servers are started; servers in any other status are left as they are.
        /// </summary>
        public void StartServers(IEnumerable<Guid> guids)
        {
            var servers = GetServersByGuids(guids);
            foreach (var server in servers)
            {
                if (server.Status == ServerStatus.Offline)
                    server.Start();
            }
        }

        /// <summary>
        /// An Online server is stopped normally and a Starting one is killed; servers in any other
        /// status are untouched.
        /// </summary>
        public void StopServers(IEnumerable<Guid> guids)
        {
            var servers = GetServersByGuids(guids);
            foreach (var server in servers)
            {
                switch (server.Status)
                {
                    case ServerStatus.Online:
                        server.Stop();
                        break;
                    case ServerStatus.Starting:
                        server.Kill();
                        break;
                }
            }
        }

        /// <summary>
        /// Any status other than Offline leads to a restart; KillServers below uses the same rule.
        /// </summary>
        public void RestartServers(IEnumerable<Guid> guids)
        {
            var servers = GetServersByGuids(guids);
            foreach (var server in servers)
            {
                if (server.Status != ServerStatus.Offline)
                    server.Restart();
            }
        }

        public void KillServers(IEnumerable<Guid> guids)
        {
            var servers = GetServersByGuids(guids);
            foreach (var server in servers)
            {
                if (server.Status != ServerStatus.Offline)
                    server.Kill();
            }
        }

        /// <summary>
        /// The raw text is split on every semicolon, once for each server, e.g. say hi;save-all
        /// sends say hi and then save-all. Spaces around the parts are kept.
        /// </summary>
        public void SendCommandsToServers(IEnumerable<Guid> guids, string unformattedCommands)
        {
            var servers = GetServersByGuids(guids);
            foreach (var server in servers)
            {
                server.SendCommands(FormatRawCommands(unformattedCommands));
            }
        }

        /// <summary>
        /// Rewrites a bat file so it runs without rem or pause lines, with nogui, and with the
        /// chosen Java executable set in JAVA_MCSS. Null or empty input is returned unchanged.
        /// </summary>
        public string GenerateTweakedBatFileContents(string pathOverride, string invalidBatContents)
        {
            //Make sure there is contents.
            if (string.IsNullOrEmpty(invalidBatContents)) return invalidBatContents;

            var tweakedBatFileContents = "";
            string setJavaMcssLine = "";
            var addedJavaMcss = false;

            // The path falls back from the argument to the global override, and from there to
            // plain java.
            pathOverride = string.IsNullOrEmpty(pathOverride)
                ? Globals.McssSettings.GlobalJavaPathOverride
                : pathOverride;
            pathOverride = string.IsNullOrEmpty(pathOverride) ? "java" : pathOverride;
            setJavaMcssLine = "set JAVA_MCSS=\"" + pathOverride + "\"";

            // A set line is put first only for a real override and only when the file has no
            // JAVA_MCSS yet; addedJavaMcss then turns on the java replacement below.
            if (!string.IsNullOrEmpty(pathOverride) && !pathOverride.Equals("java") &&
                !invalidBatContents.Contains("JAVA_MCSS"))
            {
                tweakedBatFileContents += setJavaMcssLine + Environment.NewLine;
                addedJavaMcss = true;
            }

            // Every line-ending style is split. The output is rejoined with Environment.NewLine,
            // ends with one, and leaves out the empty lines.
            var lines = invalidBatContents.Split(new[] {"\r\n", "\r", "\n"}, StringSplitOptions.None);
            for (var i = 0; i < lines.Length; i++)
            {
                if (string.IsNullOrEmpty(lines[i])) continue;

                //Remove rem and pause lines if they exist.
                if (lines[i].ToLower().StartsWith("rem") || lines[i].ToLower().StartsWith("pause")) continue;

                //Check if nogui already exists, if not add it as the last argument.
                if (!lines[i].ToLower().Contains("nogui") && lines[i].Contains("win_args.txt %*"))
                {
                    lines[i] = lines[i].Replace("win_args.txt %*", "win_args.txt nogui %*");
                }

                //Custom JavaLaunchPath
                if (lines[i].ToLower().StartsWith("java") && addedJavaMcss)
                {
                    // Every occurrence of java on a line that starts with java becomes
                    // %JAVA_MCSS%. E.g. with override C:\jdk\bin\java.exe, java @user_jvm_args.txt
                    // win_args.txt %* turns into %JAVA_MCSS% @user_jvm_args.txt win_args.txt nogui
                    // %*, below a new set JAVA_MCSS line.
                    lines[i] = lines[i].Replace("java", "%JAVA_MCSS%");
                }

                if (lines[i].ToLower().Contains("set") && lines[i].ToLower().Contains("java_mcss"))
                {
                    // A set line already in the file is replaced by the line built from the chosen
                    // path, which is how an existing JAVA_MCSS gets a new value. This check also
                    // sees lines changed just above.
                    lines[i] = setJavaMcssLine;
                }

                tweakedBatFileContents += lines[i] + Environment.NewLine;
            }

            return tweakedBatFileContents;
        }

        /// <summary>
        /// The guid must name a loaded server, because the task is added to that server's task map
        /// under its TaskId.
        /// </summary>
        public ScheduledTask CreateScheduledTask(string name, Guid guidOfServer, bool enabled,
            TaskPlayerRequirement playerRequirement, ITimeableTask timeableTask, ScheduledJob scheduledJob)
        {
            var task = new ScheduledTask
            {
                Name = name, GuidOfServer = guidOfServer, Enabled = enabled, PlayerRequirement = playerRequirement,
                Timing = timeableTask, Job = scheduledJob
            };
            GetServer(task.GuidOfServer).ScheduledTasks.Add(task.TaskId, task);

            // Only fixed-time tasks are queued on creation. Interval tasks wait until their server
            // comes Online.
            if (task.Timing is FixedTime)
                Scheduler.QueueTask(task);

            return task;
        }

        /// <summary>
        /// The task is removed from every server because its owner is not looked up; removing a key
        /// a dictionary does not hold has no effect.
        /// </summary>
        public void RemoveScheduledTask(Guid taskGuid)
        {
            Servers.ForEach(s => s.ScheduledTasks.Remove(taskGuid));
            Scheduler.UnqueueTask(taskGuid);
        }

        /// <summary>
        /// Replaces or adds the entry by TaskId, then lets the scheduler decide whether the queued
        /// copy has to be requeued.
        /// </summary>
        public void UpdatedScheduledTask(ScheduledTask updatedTask)
        {
            GetServer(updatedTask.GuidOfServer).ScheduledTasks[updatedTask.TaskId] = updatedTask;
            Scheduler.RequeueTaskIfRequired(updatedTask);
        }

        /// <summary>
        /// Linear search through every server's tasks; returns null when no server holds the id.
        /// </summary>
        public ScheduledTask GetScheduledTask(Guid guidOfTask)
        {
            foreach (var server in Servers)
            {
                foreach (var task in server.ScheduledTasks)
                {
                    if (task.Key == guidOfTask)
                        return task.Value;
                }
            }

            return null;
        }

        public string CombinePath(string pathToBaseFolder, string relativeLocationToFileOrFolder)
        {
            return _data.CombinePath(pathToBaseFolder, relativeLocationToFileOrFolder);
        }

        /// <summary>
        /// The server is stopped before its folder is renamed. The in-memory path changes only when
        /// the data layer returns a non-empty new path.
        /// </summary>
        public void UpdatePath(Guid guid, string oldName, string newName)
        {
            _servers[guid].Stop();
            var newPath = _data.UpdatePath(oldName, newName);
            if (!string.IsNullOrEmpty(newPath))
            {
                _servers[guid].UpdatePath(newPath);
            }
        }

        public void SaveAllInstanceConfigFiles()
        {
            foreach (var serverpair in _servers)
            {
                SaveInstanceConfig(serverpair.Value);
            }
        }

        /// <summary>
        /// Converts the live server to its config form and writes it to PathConfig; the bool
        /// returned is the data layer's result.
        /// </summary>
        public bool SaveInstanceConfig(IServer server)
        {
            var serverConfig = ConfigConstructor.ConvertToServerConfig(server);
            return _data.SaveInstanceConfig(server.PathConfig, serverConfig);
        }

        /// <summary>
        /// After the settings file is written, the port is read back from the network config, so
        /// ServerPort stays in step with the saved text.
        /// </summary>
        public bool SaveServerConfig(Guid guid, string config)
        {
            var wasSaved = _data.SaveServerConfig(GetServer(guid).Path,
                GetServer(guid).ServerType.RelativeLocationToSettingsFile,
                config);
            _servers[guid].ServerPort = GetServerPortFromNetworkConfig(guid);
            return wasSaved;
        }

        public string LoadServerConfig(Guid guid)
        {
            return _data.LoadServerConfig(GetServer(guid).Path,
                GetServer(guid).ServerType.RelativeLocationToSettingsFile);
        }

        public int GetServerPortFromNetworkConfig(Guid guid)
        {
            return _data.GetServerPortFromNetworkConfig(GetServer(guid).Path);
        }

        /// <summary>
        /// Reads server.properties from the given path but saves it to the folder of the guid's
        /// server, so both should point at the same server. An unknown guid skips the save.
        /// </summary>
        public void UpdatePortInServerProperties(Guid guidOfServer, string serverPath, string newServerPort)
        {
            var serverProperties = LoadServerProperties(serverPath);
            serverProperties.SetServerPort(newServerPort);
            SaveServerProperties(serverProperties, guidOfServer);
        }

        public string LoadServerPropertiesAsBlob(string serverPath)
        {
            return _data.LoadServerPropertiesAsBlob(serverPath);
        }

        public void SaveServerPropertiesBlob(string properties, Guid guidOfServer)
        {
            if (!DoesServerExist(guidOfServer)) return;
            var path = GetServer(guidOfServer).Path;
            _data.SaveServerProperties(properties, path);
        }

        public ServerProperties LoadServerProperties(string serverPath)
        {
            return _data.LoadServerProperties(serverPath);
        }

        /// <summary>
        /// After writing, the port, player limit and online mode are copied from the saved
        /// properties into the in-memory server, so it matches the file.
        /// </summary>
        public void SaveServerProperties(ServerProperties properties, Guid guidOfServer)
        {
            if (!DoesServerExist(guidOfServer)) return;
            var path = GetServer(guidOfServer).Path;
            _data.SaveServerProperties(properties.ToString(), path);

            GetServer(guidOfServer).ServerPort = properties.GetServerPort();

            if (GetServer(guidOfServer) is IPlayableServer player)
                player.PlayerLimit = properties.GetMaxPlayers();

            if (GetServer(guidOfServer) is IServerPropertiesServer propertiesServer)
                propertiesServer.OnlineMode = properties.GetOnlineMode();
        }

        /// <summary>
        /// The live console comes first. An empty console on an Offline server falls back to the
        /// log when LoadPreviousConsole is on, limited to MaxTrackedConsoleLines.
        /// </summary>
        public IEnumerable<string> LoadConsole(Guid guid)
        {
            if (!_servers.ContainsKey(guid)) return Enumerable.Empty<string>();
            else if (GetServer(guid).Console.Count() > 0)
            {
                return GetServer(guid).Console.Lines.ToList();
            }
            else if (GetServer(guid).Status == ServerStatus.Offline && Globals.McssSettings.LoadPreviousConsole)
            {
                return GetConsoleFromLog(guid, Globals.McssSettings.MaxTrackedConsoleLines);
            }

            return Enumerable.Empty<string>();
        }

        public IEnumerable<string> GetConsoleFromLog(Guid guid, int amountOfLines)
        {
            // A count of zero or less means 250 lines, e.g. a MaxTrackedConsoleLines of 0 still
            // loads 250.
            if (amountOfLines <= 0)
                amountOfLines = 250;

            return _data.LoadConsoleFromLog(_servers[guid].Path, amountOfLines);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The server path is generated from the folder name and the type is found by guid; the
        /// memory, port and text fields come straight from the DTO.
        /// </summary>
        private Server CreateNewBaseServer(NewServerDetailsDTO newServerDetails)
        {
            var finalPath = _data.GenerateServerPath(newServerDetails.FolderName);
            var serverType = ServerTypes.FirstOrDefault(t => t.ServerTypeGuid == newServerDetails.ServerTypeGuid);
            var newServer = CreateServerFromType(finalPath, serverType);

            newServer.Name = newServerDetails.Name;
            newServer.Description = newServerDetails.Description;
            newServer.AllocatedMemoryInMegabytes = newServerDetails.AllocatedMemory;
            newServer.PreferredMemoryPrefix = newServerDetails.PreferredMemoryPrefix;
            newServer.ServerPort = newServerDetails.Port;
            newServer.ServerType = serverType;

            return newServer;
        }

        /// <summary>
        /// Loaded tasks go through QueueTaskIfRequired, so the scheduler decides for each task. A
        /// null task map ends loading after the server is registered.
        /// </summary>
        private void LoadServer(string serverPath)
        {
            var server = InitializeServer(serverPath);
            if (server != null)
            {
                AddServer(server);
                if (server.ScheduledTasks == null) return;
                foreach (var task in server.ScheduledTasks.Values)
                {
                    Scheduler.QueueTaskIfRequired(task);
                }
            }
        }

        /// <summary>
        /// Reads the instance config in the folder, builds the matching server class and fills its
        /// port and player settings from the server's own files.
        /// </summary>
        private IServer InitializeServer(string serverPath)
        {
            var config = _data.ReadInstanceConfig(serverPath);

            Guid GetServerTypeGuid()
            {
                if (_serverTypes.ContainsKey(config.ServerTypeGuid))
                    return config.ServerTypeGuid;

                Logger.Warn($"Could not find server type:{config.ServerTypeGuid}. Reverting to Vanilla");

                // Unknown type guids fall back to this fixed guid, which the warning above calls
                // Vanilla.
                return new Guid("349bf6c7-2d19-4e42-bcee-592fa862bcee");
            }

            // A config whose guid is already loaded is refused before anything is built, so the
            // folder read first keeps the guid.
            if (_servers.ContainsKey(config.ServerGuid))
            {
                Logger.Warn($"Server folder contains servers with duplicate guids. {serverPath}");
                return null;
            }

            var serverType = _serverTypes[GetServerTypeGuid()];

            IServer server = CreateServerFromType(serverPath, serverType);
            // The translator returns the server to use, which replaces the bare instance.
            server = ConfigTranslator.TranslateServerConfig(server, config);


            // Port sources differ by kind: servers with a properties file read server.properties,
            // proxies read their network config, and all others get port 0.
            if (server is IServerPropertiesServer serverProperties)
            {
                var properties = _data.LoadServerProperties(server.Path);
                server.ServerPort = properties.GetServerPort();
                if (server is IPlayableServer playerDetails)
                    playerDetails.PlayerLimit = properties.GetMaxPlayers();
                serverProperties.OnlineMode = properties.GetOnlineMode();
            }
            else if (server is IProxyServer)
            {
                server.ServerPort = _data.GetServerPortFromNetworkConfig(server.Path);
            }
            else server.ServerPort = 0;

            return server;
        }

        /// <summary>
        /// Adds a newly created, imported or cloned server and raises the shared event only on
        /// success; the result tells callers whether to raise their own event.
        /// </summary>
        private bool AddNewServer(IServer server)
        {
            var map = AddServer(server);
            if (map)
            {
                NewServerCreatedImportedOrCloned?.Invoke(new ServerDetails(server));
            }
            return map;
        }

        private bool AddServer(IServer server)
        {
            // A server already in the dictionary, such as one reported twice, is not added again.
            if (server == null || !server.IsValid() || _servers.ContainsKey(server.Guid)) return false;

            //Check the server version.
            string serverJar;
            // The server file path comes from the startup line or from the bat file. A null path
            // skips the checksum and version step.
            if (server.StartupMethode == ServerStartupMethode.JavaStartupLine)
            {
                serverJar = server.AttemptToGetPathToServerFileFromStartupLine();
            }
            else
            {
                serverJar = _data.DetermineServerFilePathFromBatFile(server.Path, server.StartupBatFilename);
            }

            if (serverJar != null)
            {
                ValidateServerFileInfo(server, serverJar);
            }

            //Setup events.
            server.StatusChanged += status => ServerStatusChanged?.Invoke(new ServerInfo(server.Guid, status));
            // Player count changes are forwarded only for playable servers, tagged with the
            // server's guid, in the same way as the status changes just above.
            if (server is IPlayableServer playable)
            {
                if (playable != null)
                    playable.PlayerManager.OnlinePlayerCountChanged +=
                        count => TotalAmountOfOnlinePlayersHasChanged?.Invoke(server.Guid, count);
            }

            // A failed start runs the startup debugger for this server.
            server.ServerProcess.ProcessFailedToStart += () => RunServerDebugger(server.Guid);

            //Add server.
            _servers.Add(server.Guid, server);
            // ServerLoaded fires after the server is in the dictionary, so handlers can already
            // find it with GetServer.
            ServerLoaded?.Invoke(server.Details());
            return true;
        }

        /// <summary>
        /// Keeps checksum and version in step with the file on disk. An empty stored checksum is
        /// filled without reading the version again, a different checksum replaces both, and an
        /// empty version is always filled. E.g. stored a1 with a file now giving b2 stores b2 and
        /// reads the version again.
        /// </summary>
        private void ValidateServerFileInfo(IServer server, string pathToServerFile)
        {
            //Checksum
            var determinedChecksum = _data.GenerateChecksumForServerFile(pathToServerFile);
            if (string.IsNullOrEmpty(server.ServerFileChecksum))
            {
                server.ServerFileChecksum = determinedChecksum;
            }
            else if (server.ServerFileChecksum != determinedChecksum)
            {
                server.ServerFileChecksum = determinedChecksum;
                server.ServerFileVersion = _data.DetermineServerVersion(pathToServerFile);
            }

            if (string.IsNullOrEmpty(server.ServerFileVersion))
            {
                server.ServerFileVersion = _data.DetermineServerVersion(pathToServerFile);
            }
        }

        /// <summary>
        /// Picks the server class from the type's flags, and the first match wins. No players, mods
        /// or plugins gives a proxy; players and mods without plugins gives Forge; a .exe file
        /// gives Bedrock; players without plugins gives Vanilla; anything else, e.g. players with
        /// plugins, gives CraftBukkit.
        /// </summary>
        private static Server CreateServerFromType(string pathToServer, ServerType serverType)
        {
            Server server;
            if (!serverType.HasPlayers && !serverType.HasMods && !serverType.HasPlugins)
            {
                server = new ProxyServer(pathToServer, serverType);
            }
            else if (serverType.HasPlayers && serverType.HasMods && !serverType.HasPlugins)
            {
                server = new ForgeServer(pathToServer, serverType, new PlayerManager());
            }
            else if (serverType.FileExtension == ".exe")
            {
                server = new BedrockServer(pathToServer, serverType, new PlayerManager());
            }
            else if (serverType.HasPlayers && !serverType.HasPlugins)
            {
                server = new VanillaServer(pathToServer, serverType, new PlayerManager());
            }
            else
            {
                server = new CraftBukkitServer(pathToServer, serverType, new PlayerManager());
            }

            return server;
        }

        /// <summary>
        /// The tab-order setting chooses among name and creation-date orders, ascending or
        /// descending, and a custom order. Any value not matched falls back to name ascending.
        /// </summary>
        private List<IServer> GetOrderedListOfServers()
        {
            List<IServer> GetDefaultOrder() => _servers.Values.OrderBy(x => x.Name).ToList();

            List<IServer> GetCustomOrderOrDefault()
            {
                var customOrder = Globals.McssSettings.CustomServerTabsOrder;
                // Servers missing from the custom list get index -1 and sort ahead of the listed
                // ones. OrderBy is stable, so ties keep dictionary order.
                if (customOrder?.Any() == true)
                    return _servers.Values.OrderBy(s => customOrder.IndexOf(s.Guid)).ToList();

                return GetDefaultOrder();
            }

            return Globals.McssSettings.ServerTabsOrder switch
            {
                ServerTabOrder.NameAscending => GetDefaultOrder(),
                ServerTabOrder.NameDescending => _servers.Values.OrderByDescending(s => s.Name).ToList(),
                ServerTabOrder.DateAscending => _servers.Values.OrderBy(s => s.CreationDate).ToList(),
                ServerTabOrder.DateDescending => _servers.Values.OrderByDescending(s => s.CreationDate).ToList(),
                ServerTabOrder.Custom => GetCustomOrderOrDefault(),
                _ => GetDefaultOrder()
            };
        }

        /// <summary>
        /// Each server flagged AutoStartWithMcss is started, whatever its current status.
        /// </summary>
        private void CheckForServerAutoStarts()
        {
            foreach (var server in _servers.Values)
            {
                if (server.AutoStartWithMcss)
                    server.Start();
            }
        }

        /// <summary>
        /// Null or empty text gives no commands. Otherwise every semicolon splits, so empty parts
        /// from ;; are kept.
        /// </summary>
        private IEnumerable<string> FormatRawCommands(string rawCommands)
        {
            if (string.IsNullOrEmpty(rawCommands))
                return Enumerable.Empty<string>();

            try
            {
                return rawCommands.Split(';').ToList();
            }
            catch (Exception)
            {
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Status changes from every loaded server arrive here as a ServerInfo with the server's
        /// guid; the constructor's BStats and task-queueing handlers listen on it.
        /// </summary>
        public delegate void ServerStatusChangedEvent(ServerInfo info);

        public event ServerStatusChangedEvent ServerStatusChanged;

        #endregion
    }
}
