/*
 * Builds zip backups of a server folder and prunes older ones. CreateFullBackup lists the files
 * under the instance folder, filters them with IsBlacklisted, streams each into a new archive, and
 * reports once through completed; a run that does not complete deletes its own partial zip.
 * DeleteOldBackup, given the latest history item, keeps only the newest zips whose names match the
 * pattern ZipNamePattern builds from the zip name format setting. Both use TryDelete, which logs
 * delete errors and does not rethrow them.
 */
using Core;
using Core.Backup;
using Logging;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace DataAccessLayer
{
    /// <summary>
    /// Zip backups of a server folder.
    /// </summary>
    public class BackupManagerDataImplementation
    {
        /// <summary>
        /// Zips the server folder into the profile's destination, leaving out the blacklisted files
        /// and folders (by name or by path relative to the server folder). Reports progress per
        /// file, the status, and exactly one job report, also when it fails or is cancelled.
        /// </summary>
        public void CreateFullBackup(BackupProfile profile, string serverFolderName, string zipFileName,
            IProgress<BackupProgress> progress, IProgress<BackupStatus> status, IProgress<BackupJobReport> completed,
            CancellationToken cancellationToken)
        {
            // An empty Destination falls back to the program's backup folder. The report path is
            // set before the try, so a failed run still names the file it meant to write.
            string destinationFolder = string.IsNullOrEmpty(profile.Destination) ? Globals.PathBackups : profile.Destination;
            var report = new BackupJobReport
            {
                Protocol = profile.Protocol,
                PathToDestinationFile = Path.Combine(destinationFolder, zipFileName)
            };
            bool wroteFile = false;

            try
            {
                status.Report(BackupStatus.InProgress);
                // Slashes are trimmed because Path.Combine keeps only a rooted second part, so
                // "/Survival" would drop the instances path.
                string source = Path.Combine(Globals.PathInstances, serverFolderName.Trim('\\', '/'));
                // Each path becomes relative with forward slashes, so "world\level.dat" becomes
                // "world/level.dat". That string is both the blacklist key and the zip entry name.
                var files = Directory.GetFiles(source, "*", SearchOption.AllDirectories)
                    .Select(f => f.Substring(source.Length).TrimStart('\\', '/').Replace('\\', '/'))
                    .Where(f => !IsBlacklisted(f, profile))
                    .ToList();

                Directory.CreateDirectory(destinationFolder);
                var level = profile.Compression switch
                {
                    BackupCompression.None => CompressionLevel.NoCompression,
                    BackupCompression.Fast => CompressionLevel.Fastest,
                    _ => CompressionLevel.Optimal
                };

                using (var zip = ZipFile.Open(report.PathToDestinationFile, ZipArchiveMode.Create))
                {
                    // wroteFile is set only once the archive is open. Create mode fails on an
                    // existing file, so a zip that was already there is never removed by the
                    // cleanup below.
                    wroteFile = true;
                    for (int i = 0; i < files.Count; i++)
                    {
                        // Cancellation is checked between files, so a file that is already being
                        // copied finishes first.
                        cancellationToken.ThrowIfCancellationRequested();
                        // Sharing ReadWrite and Delete lets the backup read files that the running
                        // server holds open.
                        using (var input = new FileStream(Path.Combine(source, files[i]), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        using (var entry = zip.CreateEntry(files[i], level).Open())
                            input.CopyTo(entry);
                        progress.Report(new BackupProgress { ProcessedFiles = i + 1, TotalFiles = files.Count });
                    }
                }

                report.Status = BackupStatus.Completed;
                report.LogMessage = $"Backed up {files.Count} files.";
            }
            catch (OperationCanceledException)
            {
                // This catch must stay before the general one, since OperationCanceledException is
                // also an Exception.
                report.Status = BackupStatus.ABORTED;
                report.LogMessage = "The backup was cancelled.";
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Backup failed: " + profile.Name, nameof(BackupManagerDataImplementation));
                report.Status = BackupStatus.Failed;
                report.LogMessage = ex.Message;
            }

            // A failed run removes only its own zip, never one that was there before.
            if (report.Status != BackupStatus.Completed && wroteFile)
                TryDelete(report.PathToDestinationFile);

            report.CompletedAt = DateTime.Now;
            completed.Report(report);
        }

        /// <summary>
        /// Keeps the newest DeleteOldBackupsThreshold zips of the profile in the latest backup's
        /// folder, and deletes the older ones. The profile's zips are the names that
        /// CustomZipFileFormat gives with its backup name: "[backupname]_[unix]" with profile
        /// "Daily" takes Daily_1700000000.zip but not DailyExtra_1700000000.zip.
        /// </summary>
        public void DeleteOldBackup(BackupProfile profile, BackupHistoryItem latest)
        {
            string folder = Path.GetDirectoryName(latest.JobReport.PathToDestinationFile);
            // Only a completed latest run prunes, so a failed run never lowers the number of good
            // backups.
            if (latest.JobReport.Status != BackupStatus.Completed || !Directory.Exists(folder))
                return;

            var ownName = ZipNamePattern(profile.Name);
            // The newest zips by write time are skipped and the rest are deleted. For example, a
            // threshold of 3 with five matching zips deletes the two oldest; a threshold below 1
            // counts as 1.
            var old = new DirectoryInfo(folder).GetFiles("*.zip")
                .Where(f => ownName.IsMatch(f.Name))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Skip(Math.Max(1, Globals.McssSettings.DeleteOldBackupsThreshold));
            foreach (var file in old)
                TryDelete(file.FullName);
        }

        private static Regex ZipNamePattern(string backupName)
        {
            string format = Globals.McssSettings.CustomZipFileFormat;
            format = string.IsNullOrEmpty(format) ? "[backupname]_[unix]" : format.TrimEnd(' ');
            // Filled in the order the backup manager fills the name in.
            string pattern = Regex.Escape(format)
                .Replace(Regex.Escape("[date]"), ".+?")
                .Replace(Regex.Escape("[time]"), ".+?")
                .Replace(Regex.Escape("[unix]"), @"\d+")
                .Replace(Regex.Escape("[backupname]"), Regex.Escape(backupName))
                .Replace(Regex.Escape("[servername]"), ".+?");
            // A format that already ends in .zip only needs the end anchor. With the default
            // format and profile "Daily", the result is ^Daily_\d+\.zip$.
            return new Regex("^" + pattern + (format.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? "$" : @"\.zip$"));
        }

        private static bool IsBlacklisted(string relativeFile, BackupProfile profile)
        {
            var segments = relativeFile.Split('/');
            // A file entry matches either the whole relative path or just the file name. A folder
            // entry matches any folder name along the path, or a path prefix, so "logs" excludes
            // both "logs/latest.log" and "plugins/x/logs/a.txt".
            return profile.FileBlacklist.Any(b => Same(b, relativeFile) || Same(b, segments.Last()))
                   || profile.FolderBlacklist.Any(b =>
                       segments.Take(segments.Length - 1).Any(s => Same(b, s))
                       || relativeFile.StartsWith(Normalize(b) + "/", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Blacklist entries are normalized to forward slashes without outer slashes, then compared
        /// ignoring case.
        /// </summary>
        private static bool Same(string blacklisted, string path) => string.Equals(Normalize(blacklisted), path, StringComparison.OrdinalIgnoreCase);

        private static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        private static void TryDelete(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to delete " + path, nameof(BackupManagerDataImplementation));
            }
        }
    }
}
