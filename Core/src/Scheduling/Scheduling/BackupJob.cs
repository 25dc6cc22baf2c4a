/*
 * A job shown as Backup Job; each new instance gets a fresh random BackupIdentifier, which can be
 * reassigned later.
 */
using System;

namespace Core.Scheduling.Scheduling
{
    public class BackupJob : ScheduledJob
    {
        public Guid BackupIdentifier { get; set; }

        public BackupJob()
        {
            this.BackupIdentifier = Guid.NewGuid();
        }

        public override string GetJobDisplayName()
        {
            return "Backup Job";
        }
    }
}
