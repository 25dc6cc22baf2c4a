/*
 * The states an update check can give a component: current, outdated, check failed, or waiting for
 * a restart.
 */
namespace Core.Update;

public enum ComponentStatus
{
    UpToDate,
    Outdated,
    UpdateCheckFailed,
    RestartRequired
}
