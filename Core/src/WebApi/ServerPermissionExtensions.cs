/*
 * Maps each ServerPermission value to two strings: a readable refusal message and an upper-case
 * public name. Both switches cover the same fifteen values, and any other value falls to a generic
 * default. The public names are what ServerPermissions.ToListOfString emits, so changing one
 * changes the list that clients receive.
 */
namespace Core.WebApi;

public static class ServerPermissionExtensions
{
    /// <summary>
    /// Each message is the shared prefix plus an action, so EditBackups gives "No Permission to
    /// edit backup". A value that matches no arm gives "No permission" with a lowercase p.
    /// </summary>
    public static string GetErrorMessage(this ServerPermission @this)
    {
        var errorMessagePrefix = "No Permission to ";

        return @this switch
        {
            ServerPermission.ViewStats => errorMessagePrefix + "view stats",
            ServerPermission.ViewConsole => errorMessagePrefix + "view console",
            ServerPermission.UseConsole => errorMessagePrefix + "use console",
            ServerPermission.UseServerActions => errorMessagePrefix + "execute server actions",
            ServerPermission.EditServer => errorMessagePrefix + "edit server",
            ServerPermission.ViewBackups => errorMessagePrefix + "view backups",
            ServerPermission.CreateBackups => errorMessagePrefix + "create backup",
            ServerPermission.EditBackups => errorMessagePrefix + "edit backup",
            ServerPermission.DeleteBackups => errorMessagePrefix + "delete backup(s)",
            ServerPermission.TriggerBackup => errorMessagePrefix + "trigger backup",
            ServerPermission.ViewSchedulerTasks => errorMessagePrefix + "view tasks",
            ServerPermission.CreateSchedulerTasks => errorMessagePrefix + "create task",
            ServerPermission.EditSchedulerTasks => errorMessagePrefix + "edit task",
            ServerPermission.DeleteSchedulerTasks => errorMessagePrefix + "delete task",
            ServerPermission.TriggerSchedulerTasks => errorMessagePrefix + "trigger task",
            _ => "No permission"
        };
    }

    /// <summary>
    /// The names mix singular and plural as written, with CREATE_BACKUP next to DELETE_BACKUPS, so
    /// callers that compare them must use these exact strings. A value that matches no arm gives
    /// "UNKNOWN".
    /// </summary>
    public static string GetPublicName(this ServerPermission @this)
    {
        return @this switch
        {
            ServerPermission.ViewStats => "VIEW_STATS",
            ServerPermission.ViewConsole => "VIEW_CONSOLE",
            ServerPermission.UseConsole => "USE_CONSOLE",
            ServerPermission.UseServerActions => "USE_SERVER_ACTIONS",
            ServerPermission.EditServer => "EDIT_SERVER",
            ServerPermission.ViewBackups => "VIEW_BACKUPS",
            ServerPermission.CreateBackups => "CREATE_BACKUP",
            ServerPermission.EditBackups => "EDIT_BACKUP",
            ServerPermission.DeleteBackups => "DELETE_BACKUPS",
            ServerPermission.TriggerBackup => "TRIGGER_BACKUP",
            ServerPermission.ViewSchedulerTasks => "VIEW_SCHEDULER_TASKS",
            ServerPermission.CreateSchedulerTasks => "CREATE_SCHEDULER_TASK",
            ServerPermission.EditSchedulerTasks => "EDIT_SCHEDULER_TASK",
            ServerPermission.DeleteSchedulerTasks => "DELETE_SCHEDULER_TASKS",
            ServerPermission.TriggerSchedulerTasks => "TRIGGER_SCHEDULER_TASK",
            _ => "UNKNOWN"
        };
    }
}
