using System;
using System.Collections.Generic;

namespace Core.Backup
{
    /// <summary>
    /// A backup template of one server: where the zip goes, what is left out and how it runs.
    /// </summary>
    public class BackupProfile
    {
        public Guid Identifier { get; set; } = Guid.NewGuid();
        public string Name { get; set; } = "";
        public string Destination { get; set; } = "";

        /// <summary>
        /// Stops the server for the backup and starts it again afterwards.
        /// </summary>
        public bool Suspend { get; set; }
        public bool RunBackupAfterCreation { get; set; }
        public bool DeleteOldBackups { get; set; }
        public BackupStatus LastStatus { get; set; } = BackupStatus.Unknown;
        public DateTime CompletedAt { get; set; }
        public List<string> FileBlacklist { get; set; } = new();
        public List<string> FolderBlacklist { get; set; } = new();
        public BackupCompression Compression { get; set; } = BackupCompression.Optimal;
        public BackupProtocol Protocol { get; set; } = BackupProtocol.Zip;
    }

    /// <summary>
    /// One finished backup run; each instance has its own Id.
    /// </summary>
    public class BackupHistoryItem
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string ProfileName { get; set; } = "";
        public BackupJobReport JobReport { get; set; } = new();
    }

    /// <summary>
    /// What a backup run reports when it ends, also on failure or cancel.
    /// </summary>
    public class BackupJobReport
    {
        public BackupStatus Status { get; set; } = BackupStatus.Unknown;
        public BackupProtocol Protocol { get; set; } = BackupProtocol.Zip;
        public string PathToDestinationFile { get; set; } = "";
        public DateTime CompletedAt { get; set; }
        public string LogMessage { get; set; } = "";
    }

    /// <summary>
    /// Progress of a running backup, in files.
    /// </summary>
    public class BackupProgress
    {
        public int ProcessedFiles { get; set; }
        public int TotalFiles { get; set; }
    }

    public enum BackupStatus
    {
        InProgress,
        Completed,
        Failed,
        ABORTED,
        Unknown
    }

    public enum BackupProtocol
    {
        Zip
    }

    public enum BackupCompression
    {
        None,
        Fast,
        Optimal
    }
}
