/*
 * Keeps backup profiles and their history for each server, runs backup jobs on background tasks,
 * and passes on their progress, status and completion as events. The profile and history
 * dictionaries belong to the server object returned by ServerManager. This class itself only holds
 * the cancellation sources of running jobs. RunBackup can stop the server first and start the job
 * from the process's Exited handler. Backup registers the job, builds the zip name and hands three
 * Progress callbacks to the data layer. The completion callback clears the running entry, records
 * history capped at 15 items and restarts a server that was stopped for the backup.
 */
using System.Windows.Forms;
using Core.Backup;
using DataAccessLayer;
using Logging;
using AppGlobals;
using Core.Servers;
using Core;

namespace LogicLayer
{
    public class BackupManager
    {
        private ServerManager _serverManager;
        private BackupManagerDataImplementation _backend;

        /// <summary>
        /// Keyed by profile identifier. An entry means a job for that profile is running: Backup
        /// refuses to start another, and CancelBackup signals its token. The entry is removed only
        /// by the completion callback.
        /// </summary>
        private Dictionary<Guid, CancellationTokenSource> _backupsInProgress;

        public event Action<BackupProfile> BackupAdded;
        public event Action<BackupProfile> BackupEdited;
        public event Action<Guid> BackupRemoved;
        public event Action<Guid, BackupProgress> BackupProgressChanged;
        public event Action<Guid, BackupStatus> BackupStatusChanged;
        /// <summary>
        /// Arguments are the profile identifier, the profile name and the history item just
        /// recorded.
        /// </summary>
        public event Action<Guid, string, BackupHistoryItem> BackupCompleted;

        public BackupManager(ServerManager serverManager)
        {
            _serverManager = serverManager;
            _backend = new BackupManagerDataImplementation();
            _backupsInProgress = new Dictionary<Guid, CancellationTokenSource>();
        }

        /// <summary>
        /// Checks if the backup identifier already exists
        /// </summary>
        /// <param name="guidOfBackupProfile">identifier to check for</param>
        /// <returns>True if exists; false otherwise</returns>
        public bool Exists(Guid guidOfBackupProfile, Guid guidOfServer) => GetBackupTemplates(guidOfServer).ContainsKey(guidOfBackupProfile);

        /// <summary>
        /// Dictionary.Add throws when the identifier is already present, and then neither the event
        /// nor the run happens. Exists can be checked first.
        /// </summary>
        public void AddNew(BackupProfile backupProfile, Guid guidOfServer)
        {
            // Save to collection
            GetBackupTemplates(guidOfServer).Add(backupProfile.Identifier, backupProfile);

            BackupAdded?.Invoke(backupProfile);

            // See if we need to run the backup right away..
            if (backupProfile.RunBackupAfterCreation)
                RunBackup(backupProfile, guidOfServer);
        }

        /// <summary>
        /// The profile is replaced only if it is already present, but BackupEdited is raised in
        /// either case.
        /// </summary>
        public void Edit(BackupProfile backupProfile, Guid guidOfServer)
        {
            if (GetBackupTemplates(guidOfServer).ContainsKey(backupProfile.Identifier))
                // Edit item in collection
                GetBackupTemplates(guidOfServer)[backupProfile.Identifier] = backupProfile;

            BackupEdited?.Invoke(backupProfile);
        }

        /// <summary>
        /// The same identifier is looked up in both the profiles and the history. History is keyed
        /// by the history item's own Id, so this removes a profile or a history entry.
        /// BackupRemoved fires once per collection that held the key.
        /// </summary>
        public void Remove(Guid identifier, Guid guidOfServer)
        {
            if (GetBackupTemplates(guidOfServer).ContainsKey(identifier))
            {
                GetBackupTemplates(guidOfServer).Remove(identifier);
                BackupRemoved?.Invoke(identifier);
            }
            if (GetBackupHistory(guidOfServer).ContainsKey(identifier))
            {
                GetBackupHistory(guidOfServer).Remove(identifier);
                BackupRemoved?.Invoke(identifier);
            }
        }

        /// <summary>
        /// This only signals the token handed to the data layer. The in-progress entry stays until
        /// the job reports completion, and unknown identifiers are ignored.
        /// </summary>
        public void CancelBackup(Guid identifier)
        {
            if (_backupsInProgress.ContainsKey(identifier))
            {
                _backupsInProgress[identifier].Cancel();
            }
        }

        /// <summary>
        /// An identifier with no profile on that server is ignored without any event.
        /// </summary>
        public void RunBackup(Guid identifier, Guid guidOfServer)
        {
            if (GetBackupTemplates(guidOfServer).ContainsKey(identifier))
            {
                BackupProfile backupProfile = GetBackupTemplates(guidOfServer)[identifier];
                RunBackup(backupProfile, guidOfServer);
            }
        }

        public void RunBackup(BackupProfile backupProfile, Guid guidOfServer)
        {
            if (backupProfile == null)
                return;

            // If the suspend option was selected, we need to stop the server before starting the backup.
            // Only do this if the server has status different from stopped.
            if (backupProfile.Suspend && _serverManager.GetServer(guidOfServer).Status != ServerStatus.Offline) {
                // The handler is declared as null before it is assigned, so the lambda can refer
                // to itself and unsubscribe after its first run.
                Action<ServerStopOrigin> onServerExited = null;
                onServerExited = stopOrigin =>
                {
                    Backup(backupProfile, guidOfServer);
                    _serverManager.GetServer(guidOfServer).ServerProcess.Exited -= onServerExited;
                };
                // The handler is subscribed before Stop is called, so an exit that happens during
                // Stop is still seen.
                _serverManager.GetServer(guidOfServer).ServerProcess.Exited += onServerExited;
                // StartServerIfRequired reads this flag after completion to decide whether to
                // start the server again.
                _serverManager.GetServer(guidOfServer).WasStoppedForBackup = true;
                _serverManager.GetServer(guidOfServer).Stop();
            }
            else
                Backup(backupProfile, guidOfServer);
        }

        private void Backup(BackupProfile backupProfile, Guid guidOfServer)
        {
            // A second request while a job for the same profile is still running is dropped, not
            // queued.
            if (_backupsInProgress.ContainsKey(backupProfile.Identifier))
            {
                Logger.Warn("Previous backup is still running, canceling new task.", nameof(BackupManager));
                return;
            }

            // One timestamp feeds both the zip name and the profile's CompletedAt.
            DateTime startTime = DateTime.Now;
            var cancellationTokenSource = new CancellationTokenSource();
            lock (_backupsInProgress)
            {
                _backupsInProgress.Add(backupProfile.Identifier, cancellationTokenSource);
            }

            string customZipName = GetCustomZipFileFormat(backupProfile.Name, guidOfServer, startTime);

            // Each Progress object runs its callback on the synchronization context captured here,
            // or on the thread pool if there is none.
            var backupProgressChanged = new Progress<BackupProgress>(progress =>
            {
                BackupProgressChanged?.Invoke(backupProfile.Identifier, progress);
            });

            var backupStatusChanged = new Progress<BackupStatus>(status =>
            {
                lock (_backupsInProgress)
                {
                    // Progress reports run in no set order: a status that arrives after the job's
                    // report took the backup off the in-progress list is stale.
                    if (!_backupsInProgress.ContainsKey(backupProfile.Identifier))
                        return;
                    // A profile removed during the job has no template left to update.
                    if (GetBackupTemplates(guidOfServer).TryGetValue(backupProfile.Identifier, out var template))
                        template.LastStatus = status;
                }
                BackupStatusChanged?.Invoke(backupProfile.Identifier, status);
            });

            // Runs once per job, after the data layer reports the final BackupJobReport.
            var backupCompleted = new Progress<BackupJobReport>(backupReport =>
            {
                // Removing the entry first makes later status reports fail the check in the status
                // callback, and it lets the profile run again.
                RemoveBackupFromInProgress(backupProfile.Identifier);
                // Update any changes, while the profile is still there
                if (GetBackupTemplates(guidOfServer).TryGetValue(backupProfile.Identifier, out var template))
                {
                    template.LastStatus = backupReport.Status;
                    // CompletedAt receives the job's start time, not the moment of completion.
                    template.CompletedAt = startTime;
                }

                BackupHistoryItem history = new BackupHistoryItem
                {
                    ProfileName = backupProfile.Name,
                    JobReport = backupReport
                };
                // History gets the item even when the profile was deleted during the job.
                AddToBackupHistory(guidOfServer, history);

                // Notify that we are done with the backup.
                BackupStatusChanged?.Invoke(backupProfile.Identifier, backupReport.Status);
                BackupCompleted?.Invoke(backupProfile.Identifier, backupProfile.Name, history);

                // Restart server if we stopped it earlier.
                StartServerIfRequired(backupProfile, guidOfServer);

                // Runs after the new item is in history and the server restart was requested, and
                // it is passed that new item.
                if (backupProfile.DeleteOldBackups)
                    _backend.DeleteOldBackup(backupProfile, history);
            });

            Task.Run(() =>
            {
                // The folder name is read when the task runs, not when Backup is called. All
                // results return only through the three Progress objects.
                _backend.CreateFullBackup(backupProfile, _serverManager.GetServer(guidOfServer).FolderName, customZipName, backupProgressChanged, backupStatusChanged, backupCompleted, cancellationTokenSource.Token);
            });
        }

        /// <summary>
        /// Example: an empty setting falls back to "[backupname]_[unix]". That becomes
        /// "[backupname]_[unix].zip", then "Daily_1700000000.zip" for profile "Daily" started at
        /// Unix second 1700000000.
        /// </summary>
        private string GetCustomZipFileFormat(string backupName, Guid guidOfServer, DateTime startTime)
        {
            string customZipFile = Globals.McssSettings.CustomZipFileFormat;
            if (string.IsNullOrEmpty(customZipFile))
            {
                // The warning is logged under the name CreateFullBackup, not under this method.
                Logger.Warn("Incorrect ZIP File format reverting to default.", nameof(_backend.CreateFullBackup));
                customZipFile = "[backupname]_[unix]";
            }

            // Ensure it ends with .zip
            customZipFile = customZipFile.TrimEnd(' ');
            // Checked after trimming trailing spaces, and in any case, so neither "name.zip " nor
            // "name.ZIP" gets a second extension.
            if (!customZipFile.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                customZipFile += ".zip";
            }

            // Add replacements:
            // [date] = 08-08-8008
            // [time] = 13:37:37
            // [unix] = 12399339792
            // [backupname] = Name of the backup profile
            // [servername] = Name of the server

            customZipFile = customZipFile.Replace("[date]", CultureInfoHelper.GetCorrectCultureDate(startTime).Replace("/", "-"));
            // Slashes in the date and colons in the time become hyphens, because neither character
            // is allowed in Windows file names. DateTime.Now is local time, so the DateTimeOffset
            // cast gives the correct UTC seconds.
            customZipFile = customZipFile.Replace("[time]", CultureInfoHelper.GetCorrectCultureTime(startTime).Replace(":", "-"));
            customZipFile = customZipFile.Replace("[unix]", ((DateTimeOffset)startTime).ToUnixTimeSeconds().ToString());
            // Profile and server names are inserted as they are.
            customZipFile = customZipFile.Replace("[backupname]", backupName);
            customZipFile = customZipFile.Replace("[servername]", _serverManager.GetServer(guidOfServer).Name);
            return customZipFile;
        }

        private void StartServerIfRequired(BackupProfile backupProfile, Guid guidOfServer)
        {
            // Both conditions are needed, so a server that a user stopped is not restarted. The
            // flag is cleared before Start.
            if (backupProfile.Suspend && _serverManager.GetServer(guidOfServer).WasStoppedForBackup)
            {
                _serverManager.GetServer(guidOfServer).WasStoppedForBackup = false;
                _serverManager.GetServer(guidOfServer).Start();
            }
        }

        private void RemoveBackupFromInProgress(Guid identifier)
        {
            if (_backupsInProgress.ContainsKey(identifier))
            {
                lock (_backupsInProgress)
                {
                    _backupsInProgress.Remove(identifier);
                }
            }
        }

        /// <summary>
        /// Duplicate history ids are logged and skipped rather than overwriting an entry.
        /// </summary>
        private void AddToBackupHistory(Guid guidOfServer, BackupHistoryItem history)
        {
            if (GetBackupHistory(guidOfServer).ContainsKey(history.Id))
            {
                Logger.Warn("Could not add backup job to history, id already exists.", nameof(AddToBackupHistory));
                return;
            }

            GetBackupHistory(guidOfServer).Add(history.Id, history);

            // Keeps the newest 15 history entries by dropping the one completed first.
            if (GetBackupHistory(guidOfServer).Count > 15)
            {
                // When the 16th item is added, the entry with the earliest JobReport.CompletedAt
                // is removed, which brings the count back to 15.
                GetBackupHistory(guidOfServer).Remove(GetBackupHistory(guidOfServer).Values.OrderBy(h => h.JobReport.CompletedAt).First().Id);
            }
        }

        /// <summary>
        /// Both helpers look up the server on every call, so they always reflect the server's
        /// current collections.
        /// </summary>
        private Dictionary<Guid, BackupProfile> GetBackupTemplates(Guid guidOfServer) => _serverManager.GetServer(guidOfServer).BackupTemplates;
        private Dictionary<Guid, BackupHistoryItem> GetBackupHistory(Guid guidOfServer) => _serverManager.GetServer(guidOfServer).BackupHistory;
    }
}
