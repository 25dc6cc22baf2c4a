/*
 * Holds one on/off flag for each server permission of a single server and answers checks against
 * them. HasPermission and ToListOfString both translate between the flags and ServerPermission
 * values. A new permission therefore needs a property plus an arm in each of them, along with its
 * public name in ServerPermissionExtensions.
 */
using System.Collections.Generic;

namespace Core.WebApi
{
    public class ServerPermissions
    {
        /// <summary>
        /// Every flag starts true, so a new instance grants all fifteen permissions until some are
        /// switched off.
        /// </summary>
        public bool ViewStats { get; set; } = true;
        public bool ViewConsole { get; set; } = true;
        public bool UseConsole { get; set; } = true;
        public bool UseServerActions { get; set; } = true;
        public bool EditServer { get; set; } = true;
        public bool ViewBackups { get; set; } = true;
        public bool CreateBackup { get; set; } = true;
        public bool EditBackup { get; set; } = true;
        public bool DeleteBackups { get; set; } = true;
        public bool TriggerBackup { get; set; } = true;
        public bool ViewSchedulerTasks { get; set; } = true;
        public bool CreateSchedulerTask { get; set; } = true;
        public bool EditSchedulerTask { get; set; } = true;
        public bool DeleteSchedulerTasks { get; set; } = true;
        public bool TriggerSchedulerTask { get; set; } = true;

        /// <summary>
        /// Some property names differ from the enum names, for example CreateBackups reads
        /// CreateBackup and CreateSchedulerTasks reads CreateSchedulerTask, so each pair is mapped
        /// by hand. A value that matches no arm is refused with false.
        /// </summary>
        public bool HasPermission(ServerPermission permission)
        {
            return permission switch
            {
                ServerPermission.ViewStats => ViewStats,
                ServerPermission.ViewConsole => ViewConsole,
                ServerPermission.UseConsole => UseConsole,
                ServerPermission.UseServerActions => UseServerActions,
                ServerPermission.EditServer => EditServer,
                ServerPermission.ViewBackups => ViewBackups,
                ServerPermission.CreateBackups => CreateBackup,
                ServerPermission.EditBackups => EditBackup,
                ServerPermission.DeleteBackups => DeleteBackups,
                ServerPermission.TriggerBackup => TriggerBackup,
                ServerPermission.ViewSchedulerTasks => ViewSchedulerTasks,
                ServerPermission.CreateSchedulerTasks => CreateSchedulerTask,
                ServerPermission.EditSchedulerTasks => EditSchedulerTask,
                ServerPermission.DeleteSchedulerTasks => DeleteSchedulerTasks,
                ServerPermission.TriggerSchedulerTasks => TriggerSchedulerTask,
                _ => false
            };
        }

        /// <summary>
        /// Collects the public names of the granted flags in property order. A default instance
        /// gives all fifteen names, starting with "VIEW_STATS" and "VIEW_CONSOLE", and one with
        /// every flag false gives an empty list.
        /// </summary>
        public List<string> ToListOfString()
        {
            var toReturn = new List<string>();
            if (ViewStats)
            {
                toReturn.Add(ServerPermission.ViewStats.GetPublicName());
            }

            if (ViewConsole)
            {
                toReturn.Add(ServerPermission.ViewConsole.GetPublicName());
            }

            if (UseConsole)
            {
                toReturn.Add(ServerPermission.UseConsole.GetPublicName());
            }

            if (UseServerActions)
            {
                toReturn.Add(ServerPermission.UseServerActions.GetPublicName());
            }

            if (EditServer)
            {
                toReturn.Add(ServerPermission.EditServer.GetPublicName());
            }

            if (ViewBackups)
            {
                toReturn.Add(ServerPermission.ViewBackups.GetPublicName());
            }

            // With only ViewStats and CreateBackup true, the result is "VIEW_STATS" then
            // "CREATE_BACKUP", the singular name that GetPublicName returns.
            if (CreateBackup)
            {
                toReturn.Add(ServerPermission.CreateBackups.GetPublicName());
            }

            if (EditBackup)
            {
                toReturn.Add(ServerPermission.EditBackups.GetPublicName());
            }

            if (DeleteBackups)
            {
                toReturn.Add(ServerPermission.DeleteBackups.GetPublicName());
            }

            if (TriggerBackup)
            {
                toReturn.Add(ServerPermission.TriggerBackup.GetPublicName());
            }

            if (ViewSchedulerTasks)
            {
                toReturn.Add(ServerPermission.ViewSchedulerTasks.GetPublicName());
            }

            if (CreateSchedulerTask)
            {
                toReturn.Add(ServerPermission.CreateSchedulerTasks.GetPublicName());
            }

            if (EditSchedulerTask)
            {
                toReturn.Add(ServerPermission.EditSchedulerTasks.GetPublicName());
            }

            if (DeleteSchedulerTasks)
            {
                toReturn.Add(ServerPermission.DeleteSchedulerTasks.GetPublicName());
            }

            if (TriggerSchedulerTask)
            {
                toReturn.Add(ServerPermission.TriggerSchedulerTasks.GetPublicName());
            }

            // Each call builds a new list, so a caller can change it without touching the flags.
            return toReturn;
        }
    }
}
