namespace Core.WebApi;

/// <summary>
/// One right on one server, checked through ServerPermissions.HasPermission.
/// </summary>
public enum ServerPermission
{
    ViewStats,
    ViewConsole,
    UseConsole,
    UseServerActions,
    EditServer,
    ViewBackups,
    CreateBackups,
    EditBackups,
    DeleteBackups,
    TriggerBackup,
    ViewSchedulerTasks,
    CreateSchedulerTasks,
    EditSchedulerTasks,
    DeleteSchedulerTasks,
    TriggerSchedulerTasks
}

public enum PanelTheme
{
    System,
    Brands,
    Gruvbox,
    Neon
}
