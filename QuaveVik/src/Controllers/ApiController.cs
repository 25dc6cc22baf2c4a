/*
 * Maps every v2 route to the server, backup, scheduler, user and settings managers. Server-scoped
 * routes first resolve the server through FindServer, which applies the access and permission
 * checks; only then do they read the body through ReadBody and validate it. After a successful
 * change they persist through SaveInstanceConfig, Servers.Update, SaveConfigs or SaveUsers. The
 * mass routes run the single-server logic for each id and gather one result per id into a single
 * 200 response. FindServer, ExecuteAction, ExecuteCommands, ReadBody and InvalidBody are internal
 * static, so they can be reused with any ServerManager.
 */
using Core;
using Core.Backup;
using Core.Scheduling;
using Core.Scheduling.Timings;
using Core.Security;
using Core.Servers;
using Core.WebApi;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.Webservices;
using LogicLayer;
using LogicLayer.Config;
using Newtonsoft.Json;
using QuaveVik.Logic;
using QuaveVik.Params;
using QuaveVik.Payloads;
using QuaveVik.Payloads.Backups;
using QuaveVik.Payloads.Console;
using QuaveVik.Payloads.Mcss;
using QuaveVik.Payloads.Scheduler;
using QuaveVik.Payloads.Server;
using QuaveVik.Payloads.Users;
using QuaveVik.Payloads.Users.Account;
using QuaveVik.Requests;
using BackupHistory = QuaveVik.Payloads.Backups.BackupHistory;
using ServerAction = QuaveVik.Logic.ServerAction;
using UserDetails = QuaveVik.Payloads.Users.UserDetails;

namespace QuaveVik.Controllers;

/// <summary>
/// The v2 web API under /api/v2. Server routes answer 404 for an unknown server and 403 with the
/// permission's message when the caller lacks access; a missing or invalid body or parameter
/// answers 400. Every change is saved to the config files.
/// </summary>
public class ApiController
{
    /// <summary>
    /// Supplies the ServerManager and SaveConfigs, which persists user and settings changes.
    /// </summary>
    private readonly Mcss _logic;

    /// <summary>
    /// Read through _logic on every use, so the controller always works with the manager _logic
    /// currently holds.
    /// </summary>
    private ServerManager Servers => _logic.ServerManager;

    public ApiController(Mcss logic)
    {
        _logic = logic;
    }

    [ResourceMethod]
    public IResponse Index(IRequest request) => ApiHelperMethodes.JsonOkResponse(request, new ApiVersion("v2"));

    #region Servers

    /// <summary>
    /// The filter is validated before any server is read, and the list holds only servers the
    /// caller is authorized for.
    /// </summary>
    [ResourceMethod("servers")]
    public IResponse GetServers(IRequest request, DetailsFilter filter)
    {
        if (!filter.IsValid())
            return ApiHelperMethodes.Respond(request, ResponseStatus.BadRequest, "Invalid filter");
        return ApiHelperMethodes.JsonOkResponse(request, ApiHelperMethodes.GetServersDetails(request, Servers, filter).Cast<object>().ToList());
    }

    [ResourceMethod("servers/count")]
    public IResponse GetServerCount(IRequest request, CountFilter filter, Guid serverTypeId)
    {
        // && binds tighter than ||, so the request is rejected when the filter is invalid, or when
        // ByServerType is asked for with an empty serverTypeId.
        if (!filter.IsValid() || filter == CountFilter.ByServerType && serverTypeId == Guid.Empty)
            return ApiHelperMethodes.Respond(request, ResponseStatus.BadRequest, "Invalid filter");

        var servers = ApiHelperMethodes.GetAuthorizedServers(request, Servers);
        // Counts only authorized servers. Any other valid filter falls through to the total count.
        int count = filter switch
        {
            CountFilter.Online => servers.Count(s => s.Status == ServerStatus.Online),
            CountFilter.Offline => servers.Count(s => s.Status == ServerStatus.Offline),
            CountFilter.ByServerType => servers.Count(s => s.ServerType.ServerTypeGuid == serverTypeId),
            _ => servers.Count()
        };
        return ApiHelperMethodes.JsonOkResponse(request, new ServerCount { Count = count });
    }

    [ResourceMethod("servers/:serverId")]
    public IResponse GetServer(IRequest request, Guid serverId, DetailsFilter filter)
    {
        // No permission is needed beyond access. The server lookup runs before the filter check,
        // so an unknown server answers 404 even when the filter is also invalid.
        if (FindServer(request, Servers, serverId, null, out var error) == null)
            return error;
        if (!filter.IsValid())
            return ApiHelperMethodes.Respond(request, ResponseStatus.BadRequest, "Invalid filter");
        return ApiHelperMethodes.JsonOkResponse(request, ApiHelperMethodes.GetServerDetails(request, serverId, Servers, filter));
    }

    [ResourceMethod(RequestMethod.Put, "servers/:serverId")]
    public IResponse UpdateServer(IRequest request, Guid serverId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.EditServer, out var error);
        if (server == null)
            return error;
        // The body is read only after the permission check, so a caller without EditServer gets
        // 403 whatever they send.
        var body = ReadBody<UpdateServerDetails>(request);
        if (body == null)
            return InvalidBody(request);

        // Every field left null in the body keeps its current value, so a partial body changes
        // only the fields it names.
        server.Name = body.Name ?? server.Name;
        server.Description = body.Description ?? server.Description;
        server.AutoStartWithMcss = body.IsSetToAutoStart ?? server.AutoStartWithMcss;
        server.ForceSaveOnStop = body.ForceSaveOnStop ?? server.ForceSaveOnStop;
        server.AllocatedMemoryInMegabytes = body.JavaAllocatedMemory ?? server.AllocatedMemoryInMegabytes;
        if (body.KeepOnline.HasValue)
            server.KeepOnline = ConfigTranslator.GetMatchingKeepOnline(body.KeepOnline.Value);
        // Runs after all fields are set, so one Update covers the whole change.
        Servers.Update(serverId);
        return ApiHelperMethodes.JsonOkResponse(request, ApiHelperMethodes.GetServerDetails(request, serverId, Servers, DetailsFilter.None));
    }

    [ResourceMethod("servers/:serverId/stats")]
    public IResponse GetServerStats(IRequest request, Guid serverId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.ViewStats, out var error);
        if (server == null)
            return error;

        // Servers without players report 0 for PlayersOnline and PlayerLimit instead of failing.
        var playable = server as IPlayableServer;
        return ApiHelperMethodes.JsonOkResponse(request, new ServerStats
        {
            Latest = new Statistic
            {
                Cpu = server.Statistics.Cpu,
                MemoryUsed = server.Statistics.MemoryUsed,
                MemoryLimit = server.AllocatedMemoryInMegabytes,
                PlayersOnline = playable?.PlayerManager.Count() ?? 0,
                PlayerLimit = playable?.PlayerLimit ?? 0,
                StartDate = server.Status == ServerStatus.Online ? new DateTimeOffset(server.Statistics.StartDate).ToUnixTimeSeconds() : 0
            }
        });
    }

    #endregion

    #region Actions and commands

    [ResourceMethod(RequestMethod.Post, "servers/:serverId/execute/action")]
    public IResponse ExecuteAction(IRequest request, Guid serverId) => ExecuteAction(request, Servers, serverId);

    [ResourceMethod(RequestMethod.Post, "servers/:serverId/execute/command")]
    public IResponse ExecuteCommand(IRequest request, Guid serverId) => ExecuteCommands(request, Servers, serverId, ReadBody<ExecuteCommand>(request)?.Command is { } command ? new[] { command } : null);

    [ResourceMethod(RequestMethod.Post, "servers/:serverId/execute/commands")]
    public IResponse ExecuteCommands(IRequest request, Guid serverId) => ExecuteCommands(request, Servers, serverId, ReadBody<ExecuteCommands>(request)?.Commands);

    [ResourceMethod(RequestMethod.Post, "servers/execute/action")]
    public IResponse MassExecuteAction(IRequest request)
    {
        var body = ReadBody<MassExecuteAction>(request);
        // Enum.IsDefined also rejects numeric values outside the enum, for example an action of 99
        // that Json.NET would otherwise accept.
        if (body?.ServerIds == null || body.Action == ServerAction.InvalidOrEmpty || !Enum.IsDefined(typeof(ServerAction), body.Action))
            return InvalidBody(request);
        // Each id is checked for UseServerActions on its own, so a permission failure on one
        // server doesn't stop the others.
        return ForEachServer(request, body.ServerIds, ServerPermission.UseServerActions, server => RunAction(Servers, server, body.Action));
    }

    [ResourceMethod(RequestMethod.Post, "servers/execute/command")]
    public IResponse MassExecuteCommand(IRequest request)
    {
        var body = ReadBody<MassExecuteCommand>(request);
        if (body?.ServerIds == null || string.IsNullOrEmpty(body.Command))
            return InvalidBody(request);
        return MassExecuteCommands(request, body.ServerIds, new[] { body.Command });
    }

    [ResourceMethod(RequestMethod.Post, "servers/execute/commands")]
    public IResponse MassExecuteCommands(IRequest request)
    {
        var body = ReadBody<MassExecuteCommands>(request);
        // Needs at least one command; an absent or empty list is rejected.
        if (body?.ServerIds == null || body.Commands?.Any() != true)
            return InvalidBody(request);
        return MassExecuteCommands(request, body.ServerIds, body.Commands.ToList());
    }

    private IResponse MassExecuteCommands(IRequest request, IEnumerable<Guid> serverIds, IList<string> commands)
    {
        // No permission is passed, so FindServer checks only existence and access; command rights
        // are checked per server with the exact commands being sent.
        return ForEachServer(request, serverIds, null, server =>
        {
            if (!ApiHelperMethodes.IsAllowedToUseServerCommand(server.Guid, request, commands))
                return new(ResponseStatus.Forbidden, ServerPermission.UseConsole.GetErrorMessage());
            server.SendCommands(commands);
            return new(ResponseStatus.OK, "Commands sent");
        });
    }

    private IResponse ForEachServer(IRequest request, IEnumerable<Guid> serverIds, ServerPermission? permission,
        Func<IServer, KeyValuePair<ResponseStatus, string>> run)
    {
        var results = new Dictionary<Guid, KeyValuePair<ResponseStatus, string>>();
        // Distinct means an id listed twice runs once and gets a single entry in the results.
        foreach (var serverId in serverIds.Distinct())
        {
            var server = FindServer(request, Servers, serverId, permission, out var error);
            // Turns FindServer's answer into a per-server entry: a 404 becomes NotFound and any
            // other failure Forbidden, each with the same reason text.
            results[serverId] = server == null ? new(error.Status == 404 ? ResponseStatus.NotFound : ResponseStatus.Forbidden, error.Reason) : run(server);
        }

        // The overall status is always OK; failures show only in the per-server entries.
        return ApiHelperMethodes.JsonMultiResponse(request, ResponseStatus.OK, results);
    }

    #endregion

    #region Console

    [ResourceMethod("servers/:serverId/console")]
    public IResponse GetConsole(IRequest request, Guid serverId, int amountOfLines, bool reversed, bool takeFromBeginning)
    {
        if (FindServer(request, Servers, serverId, ServerPermission.ViewConsole, out var error) == null)
            return error;

        var lines = Servers.LoadConsole(serverId).ToList();
        if (amountOfLines > 0)
            lines = takeFromBeginning ? lines.Take(amountOfLines).ToList() : lines.Skip(Math.Max(0, lines.Count - amountOfLines)).ToList();
        // Reversal happens after slicing, so it reorders only the chosen lines.
        if (reversed)
            lines.Reverse();
        return ApiHelperMethodes.JsonOkResponse(request, lines);
    }

    [ResourceMethod("servers/:serverId/console/outdated")]
    public IResponse IsConsoleOutdated(IRequest request, Guid serverId, string secondLastLine, string lastLine)
    {
        if (FindServer(request, Servers, serverId, ServerPermission.ViewConsole, out var error) == null)
            return error;

        var lines = Servers.LoadConsole(serverId).ToList();
        // A console with fewer than two lines is always reported outdated. Missing query values
        // compare as empty strings, so an empty last line matches an omitted lastLine.
        bool upToDate = lines.Count >= 2 && lines[lines.Count - 2] == (secondLastLine ?? "") && lines[lines.Count - 1] == (lastLine ?? "");
        return ApiHelperMethodes.JsonOkResponse(request, new ConsoleStatus { IsOutdated = !upToDate });
    }

    #endregion

    #region Backups

    [ResourceMethod("servers/:serverId/backups")]
    public IResponse GetBackups(IRequest request, Guid serverId, BackupFilter filter)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.ViewBackups, out var error);
        if (server == null)
            return error;
        if (!filter.IsValid())
            return ApiHelperMethodes.Respond(request, ResponseStatus.BadRequest, "Invalid filter");

        // WithoutHistory keeps templates whose name appears in no history entry's ProfileName,
        // matching by name and not by id. Every other valid filter returns all templates.
        var backups = server.BackupTemplates.Values
            .Where(b => filter != BackupFilter.WithoutHistory || server.BackupHistory.Values.All(h => h.ProfileName != b.Name));
        return ApiHelperMethodes.JsonOkResponse(request, backups.Select(ToBackupDetails).ToList());
    }

    [ResourceMethod("servers/:serverId/backups/stats")]
    public IResponse GetBackupStats(IRequest request, Guid serverId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.ViewBackups, out var error);
        if (server == null)
            return error;

        // Statuses are collected once; the three counts below each take one status value, with
        // ABORTED reported as Canceled.
        var history = server.BackupHistory.Values.Select(h => h.JobReport.Status).ToList();
        return ApiHelperMethodes.JsonOkResponse(request, new BackupStats
        {
            Scheduled = server.ScheduledTasks.Values.Count(t => t.Job is Core.Scheduling.Scheduling.BackupJob),
            Completed = history.Count(s => s == BackupStatus.Completed),
            Canceled = history.Count(s => s == BackupStatus.ABORTED),
            Failed = history.Count(s => s == BackupStatus.Failed)
        });
    }

    [ResourceMethod("servers/:serverId/backups/history")]
    public IResponse GetBackupHistory(IRequest request, Guid serverId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.ViewBackups, out var error);
        if (server == null)
            return error;

        // History rows come from the config form of the server, so they match what is written to
        // its config file. They are sorted newest LastRun first.
        var rows = ConfigConstructor.ConvertToServerConfig(server).BackupConfig.BackupHistory;
        return ApiHelperMethodes.JsonOkResponse(request, rows.OrderByDescending(r => r.LastRun).Select(r => new BackupHistory
        {
            Name = r.Name,
            Destination = r.Destination,
            LastRun = r.LastRun,
            Status = r.Status,
            LogMessage = r.LogMessage
        }).ToList());
    }

    [ResourceMethod(RequestMethod.Delete, "servers/:serverId/backups/history")]
    public IResponse ClearBackupHistory(IRequest request, Guid serverId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.DeleteBackups, out var error);
        if (server == null)
            return error;

        // Clearing happens in memory; SaveInstanceConfig writes it out so it survives a restart.
        server.BackupHistory.Clear();
        Servers.SaveInstanceConfig(server);
        return ApiHelperMethodes.Respond(request, ResponseStatus.OK);
    }

    [ResourceMethod("servers/:serverId/backups/:backupId")]
    public IResponse GetBackup(IRequest request, Guid serverId, Guid backupId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.ViewBackups, out var error);
        if (server == null)
            return error;

        return server.BackupTemplates.TryGetValue(backupId, out var backup)
            ? ApiHelperMethodes.JsonOkResponse(request, ToBackupDetails(backup))
            : ApiHelperMethodes.Respond(request, ResponseStatus.NotFound, "Backup not found");
    }

    [ResourceMethod(RequestMethod.Post, "servers/:serverId/backups")]
    public IResponse CreateBackup(IRequest request, Guid serverId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.CreateBackups, out var error);
        if (server == null)
            return error;
        var body = ReadBody<CreateBackup>(request);
        // A name is required and must hold more than whitespace; the rest is optional.
        if (string.IsNullOrWhiteSpace(body?.Name))
            return InvalidBody(request);

        // A missing destination becomes an empty string, and missing blacklists become empty
        // lists, so the profile never holds null for these.
        var backup = new BackupProfile
        {
            Name = body.Name,
            Destination = body.Destination ?? "",
            Suspend = body.Suspend,
            RunBackupAfterCreation = body.RunBackupAfterCreation,
            DeleteOldBackups = body.DeleteOldBackups,
            Compression = ConfigTranslator.GetMatchingBackupCompression(body.Compression),
            FileBlacklist = body.FileBlacklist ?? new(),
            FolderBlacklist = body.FolderBlacklist ?? new()
        };
        // The profile is registered before the config is saved, so the saved file includes it.
        Servers.BackupManager.AddNew(backup, serverId);
        Servers.SaveInstanceConfig(server);
        return ApiHelperMethodes.JsonOkResponse(request, ToBackupDetails(backup));
    }

    [ResourceMethod(RequestMethod.Put, "servers/:serverId/backups/:backupId")]
    public IResponse UpdateBackup(IRequest request, Guid serverId, Guid backupId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.EditBackups, out var error);
        if (server == null)
            return error;
        // The backup lookup comes before the body check, so an unknown backup answers 404 even
        // when the body is invalid.
        if (!server.BackupTemplates.TryGetValue(backupId, out var backup))
            return ApiHelperMethodes.Respond(request, ResponseStatus.NotFound, "Backup not found");
        var body = ReadBody<UpdateBackup>(request);
        if (body == null)
            return InvalidBody(request);

        // Null fields keep their current values, as in UpdateServer; Edit then applies the changed
        // profile before it is saved.
        backup.Name = body.Name ?? backup.Name;
        backup.Destination = body.Destination ?? backup.Destination;
        backup.Suspend = body.Suspend ?? backup.Suspend;
        backup.DeleteOldBackups = body.DeleteOldBackups ?? backup.DeleteOldBackups;
        if (body.Compression.HasValue)
            backup.Compression = ConfigTranslator.GetMatchingBackupCompression(body.Compression.Value);
        backup.FileBlacklist = body.FileBlacklist ?? backup.FileBlacklist;
        backup.FolderBlacklist = body.FolderBlacklist ?? backup.FolderBlacklist;
        Servers.BackupManager.Edit(backup, serverId);
        Servers.SaveInstanceConfig(server);
        return ApiHelperMethodes.JsonOkResponse(request, ToBackupDetails(backup));
    }

    [ResourceMethod(RequestMethod.Delete, "servers/:serverId/backups/:backupId")]
    public IResponse DeleteBackup(IRequest request, Guid serverId, Guid backupId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.DeleteBackups, out var error);
        if (server == null)
            return error;
        // Existence is checked through BackupManager, not the server's template table.
        if (!Servers.BackupManager.Exists(backupId, serverId))
            return ApiHelperMethodes.Respond(request, ResponseStatus.NotFound, "Backup not found");

        Servers.BackupManager.Remove(backupId, serverId);
        Servers.SaveInstanceConfig(server);
        return ApiHelperMethodes.Respond(request, ResponseStatus.OK);
    }

    [ResourceMethod(RequestMethod.Post, "servers/:serverId/backups/:backupId")]
    public IResponse RunBackup(IRequest request, Guid serverId, Guid backupId)
    {
        if (FindServer(request, Servers, serverId, ServerPermission.TriggerBackup, out var error) == null)
            return error;
        if (!Servers.BackupManager.Exists(backupId, serverId))
            return ApiHelperMethodes.Respond(request, ResponseStatus.NotFound, "Backup not found");

        // Only starts the run; the config isn't saved here because nothing in the profile changes.
        Servers.BackupManager.RunBackup(backupId, serverId);
        return ApiHelperMethodes.Respond(request, ResponseStatus.OK);
    }

    private static BackupDetails ToBackupDetails(BackupProfile backup) => new(backup.Identifier)
    {
        Name = backup.Name,
        Destination = backup.Destination,
        Suspend = backup.Suspend,
        DeleteOldBackups = backup.DeleteOldBackups,
        Compression = backup.Compression,
        LastStatus = backup.LastStatus,
        CompletedAt = backup.CompletedAt,
        FileBlacklist = backup.FileBlacklist,
        FolderBlacklist = backup.FolderBlacklist
    };

    #endregion

    #region Scheduler

    [ResourceMethod("servers/:serverId/scheduler")]
    public IResponse GetSchedulerInfo(IRequest request, Guid serverId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.ViewSchedulerTasks, out var error);
        if (server == null)
            return error;

        // Tasks are read once. Only SecondInterval, FixedTime and NoTiming timings are counted
        // separately, and all tasks count toward Tasks.
        var tasks = server.ScheduledTasks.Values.ToList();
        return ApiHelperMethodes.JsonOkResponse(request, new SchedulerInfo
        {
            Tasks = tasks.Count,
            Interval = tasks.Count(t => t.Timing is SecondInterval),
            FixedTime = tasks.Count(t => t.Timing is FixedTime),
            Timeless = tasks.Count(t => t.Timing is NoTiming)
        });
    }

    [ResourceMethod("servers/:serverId/scheduler/tasks")]
    public IResponse GetTasks(IRequest request, Guid serverId, TaskFilter filter)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.ViewSchedulerTasks, out var error);
        if (server == null)
            return error;
        if (!filter.IsValid())
            return ApiHelperMethodes.Respond(request, ResponseStatus.BadRequest, "Invalid filter");

        // Any other valid filter keeps every task.
        var tasks = server.ScheduledTasks.Values.Where(t => filter switch
        {
            TaskFilter.FixedTime => t.Timing is FixedTime,
            TaskFilter.Interval => t.Timing is SecondInterval,
            TaskFilter.Timeless => t.Timing is NoTiming,
            _ => true
        });
        return ApiHelperMethodes.JsonOkResponse(request, tasks.Select(t => Describe(t, new ScheduledTaskDetails(t.TaskId))).ToList());
    }

    [ResourceMethod("servers/:serverId/scheduler/tasks/:taskId")]
    public IResponse GetTask(IRequest request, Guid serverId, Guid taskId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.ViewSchedulerTasks, out var error);
        if (server == null)
            return error;

        return server.ScheduledTasks.TryGetValue(taskId, out var task)
            ? ApiHelperMethodes.JsonOkResponse(request, Describe(task, new ScheduledTaskDetails(taskId)))
            : TaskNotFound(request);
    }

    [ResourceMethod(RequestMethod.Post, "servers/:serverId/scheduler/tasks")]
    public IResponse CreateTask(IRequest request, Guid serverId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.CreateSchedulerTasks, out var error);
        if (server == null)
            return error;
        var body = ReadBody<CreateSchedulerTask>(request);
        // Both a non-blank name and a job are required; timing and player requirement go to the
        // translators as sent.
        if (string.IsNullOrWhiteSpace(body?.Name) || body.Job == null)
            return InvalidBody(request);

        var task = Servers.CreateScheduledTask(body.Name, serverId, body.Enabled,
            ConfigTranslator.GetMatchingPlayerRequirement(body.PlayerRequirement),
            ConfigTranslator.GetMatchingTiming(body.Timing), ConfigTranslator.GetMatchingJob(body.Job));
        Servers.SaveInstanceConfig(server);
        return ApiHelperMethodes.JsonOkResponse(request, Describe(task, new ScheduledTaskDetails(task.TaskId)));
    }

    [ResourceMethod(RequestMethod.Put, "servers/:serverId/scheduler/tasks/:taskId")]
    public IResponse UpdateTask(IRequest request, Guid serverId, Guid taskId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.EditSchedulerTasks, out var error);
        if (server == null)
            return error;
        if (!server.ScheduledTasks.TryGetValue(taskId, out var task))
            return TaskNotFound(request);
        var body = ReadBody<UpdateSchedulerTask>(request);
        if (body == null)
            return InvalidBody(request);

        // Changes are made on a clone, and the stored task is replaced only through
        // UpdatedScheduledTask.
        var updated = task.Clone();
        updated.Name = body.Name ?? task.Name;
        updated.Enabled = body.Enabled ?? task.Enabled;
        updated.PlayerRequirement = ConfigTranslator.GetMatchingPlayerRequirement(body.PlayerRequirement);
        // A null timing or job keeps the current one instead of being translated.
        updated.Timing = body.Timing == null ? task.Timing : ConfigTranslator.GetMatchingTiming(body.Timing);
        updated.Job = body.Job == null ? task.Job : ConfigTranslator.GetMatchingJob(body.Job);
        Servers.UpdatedScheduledTask(updated);
        Servers.SaveInstanceConfig(server);
        return ApiHelperMethodes.JsonOkResponse(request, Describe(updated, new ScheduledTaskDetails(taskId)));
    }

    [ResourceMethod(RequestMethod.Delete, "servers/:serverId/scheduler/tasks/:taskId")]
    public IResponse DeleteTask(IRequest request, Guid serverId, Guid taskId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.DeleteSchedulerTasks, out var error);
        if (server == null)
            return error;
        // Checking the server's own tasks stops a task id that belongs to another server from
        // being removed through this server's route.
        if (!server.ScheduledTasks.ContainsKey(taskId))
            return TaskNotFound(request);

        Servers.RemoveScheduledTask(taskId);
        Servers.SaveInstanceConfig(server);
        return ApiHelperMethodes.Respond(request, ResponseStatus.OK);
    }

    [ResourceMethod(RequestMethod.Post, "servers/:serverId/scheduler/tasks/:taskId")]
    public IResponse RunTask(IRequest request, Guid serverId, Guid taskId)
    {
        var server = FindServer(request, Servers, serverId, ServerPermission.TriggerSchedulerTasks, out var error);
        if (server == null)
            return error;
        if (!server.ScheduledTasks.TryGetValue(taskId, out var task))
            return TaskNotFound(request);

        // Runs at once, outside the task's timing; nothing is saved because the task itself
        // doesn't change.
        Servers.Scheduler.RunTaskNow(task);
        return ApiHelperMethodes.Respond(request, ResponseStatus.OK);
    }

    [ResourceMethod("scheduler/tasks")]
    public IResponse GetAllTasks(IRequest request)
    {
        // A server is skipped, with no error, when the caller lacks ViewSchedulerTasks on it, so
        // the list can be shorter than the set of accessible servers without any error.
        var tasks = ApiHelperMethodes.GetAuthorizedServers(request, Servers)
            .Where(s => ApiHelperMethodes.HasServerPermission(s.Guid, request, ServerPermission.ViewSchedulerTasks))
            .SelectMany(s => s.ScheduledTasks.Values.Select(t => Describe(t, new ScheduledTaskFullDetails(t.TaskId) { ServerId = s.Guid })));
        return ApiHelperMethodes.JsonOkResponse(request, tasks.ToList());
    }

    /// <summary>
    /// Timing and job in the same shape as in request bodies and config files.
    /// </summary>
    internal static T Describe<T>(ScheduledTask task, T details) where T : ScheduledTaskDetails
    {
        // Generic so that ScheduledTaskFullDetails keeps its ServerId and is returned as its own
        // type.
        details.Name = task.Name;
        details.Enabled = task.Enabled;
        details.PlayerRequirement = ConfigConstructor.ConvertPlayerRequirement(task.PlayerRequirement);
        details.Timing = ConfigConstructor.ConvertTiming(task.Timing);
        details.Job = ConfigConstructor.ConvertJob(task.Job);
        return details;
    }

    /// <summary>
    /// Shared 404 answer for the scheduler task routes.
    /// </summary>
    private static IResponse TaskNotFound(IRequest request) => ApiHelperMethodes.Respond(request, ResponseStatus.NotFound, "Task not found");

    #endregion

    #region Users

    [ResourceMethod("users")]
    public IResponse GetUsers(IRequest request)
    {
        if (!ApiHelperMethodes.IsAdmin(request))
            return NotAllowed(request);
        return ApiHelperMethodes.JsonOkResponse(request, Auth.GetUsers().Select(ToUserDetails).ToList());
    }

    [ResourceMethod("users/:userId")]
    public IResponse GetUser(IRequest request, Guid userId)
    {
        // Admins may read any user; other users may read only themselves.
        if (!IsAdminOrUserItself(request, userId))
            return NotAllowed(request);
        var user = Auth.GetUser(userId);
        return user == null ? UserNotFound(request) : ApiHelperMethodes.JsonOkResponse(request, ToUserDetails(user));
    }

    [ResourceMethod(RequestMethod.Post, "users")]
    public IResponse CreateUser(IRequest request)
    {
        if (!ApiHelperMethodes.IsAdmin(request))
            return NotAllowed(request);
        var body = ReadBody<CreateUser>(request);
        // Username must not be blank, the password must not be empty and must match its repeat.
        if (string.IsNullOrWhiteSpace(body?.Username) || string.IsNullOrEmpty(body.Password) || body.Password != body.PasswordRepeat)
            return InvalidBody(request);

        // AddUser returns false for a taken username, which becomes 409; nothing is saved in that
        // case.
        if (!Auth.AddUser(body.Username, body.Password, body.Enabled, body.isAdmin, body.HasAccessToAllServers,
                ConfigTranslator.GetMatchingCustomServerAuthorizationCatalog(body.CustomServerPermissions)))
            return ApiHelperMethodes.Respond(request, ResponseStatus.Conflict, "Username already exists");

        _logic.SaveConfigs();
        // The new user is looked up by name because AddUser reports only success.
        return ApiHelperMethodes.JsonOkResponse(request, ToUserDetails(Auth.GetUserFromUsername(body.Username)));
    }

    [ResourceMethod(RequestMethod.Put, "users/:userId")]
    public IResponse UpdateUser(IRequest request, Guid userId)
    {
        if (!ApiHelperMethodes.IsAdmin(request))
            return NotAllowed(request);
        if (!Auth.DoesUserExist(userId))
            return UserNotFound(request);
        var body = ReadBody<UpdateUser>(request);
        // Two null passwords are equal, so the body may leave the password out.
        if (body == null || body.Password != body.PasswordRepeat)
            return InvalidBody(request);

        Auth.UpdateUserIfNeeded(userId, body.Password, body.Enabled, body.IsAdmin, body.HasAccessToAllServers,
            ConfigTranslator.GetMatchingCustomServerAuthorizationCatalog(body.CustomServerPermissions), out _);
        // SaveUsers is used because this change may disable or demote the last enabled admin.
        SaveUsers();
        return ApiHelperMethodes.JsonOkResponse(request, ToUserDetails(Auth.GetUser(userId)));
    }

    [ResourceMethod(RequestMethod.Delete, "users/:userId")]
    public IResponse DeleteUser(IRequest request, Guid userId)
    {
        if (!ApiHelperMethodes.IsAdmin(request))
            return NotAllowed(request);
        if (!Auth.DoesUserExist(userId))
            return UserNotFound(request);

        Auth.DeleteUser(userId);
        SaveUsers();
        return ApiHelperMethodes.Respond(request, ResponseStatus.OK);
    }

    [ResourceMethod("users/:userId/settings")]
    public IResponse GetUserSettings(IRequest request, Guid userId)
    {
        // Settings belong only to the user themselves, so even an admin gets 403 for another user.
        if (!ApiHelperMethodes.IsUserItself(request, userId))
            return NotAllowed(request);

        var settings = Auth.GetUser(userId).PanelSettings;
        return ApiHelperMethodes.JsonOkResponse(request, new UserPanelSettings
        {
            PanelTheme = ConfigConstructor.ConvertPanelTheme(settings.PanelTheme),
            ServerRefreshRate = settings.ServerRefreshRate,
            ConsoleRefreshRate = settings.ConsoleRefreshRate,
            AmountOfConsoleLines = settings.AmountOfConsoleLines,
            EnableAutomaticConsoleScrolling = settings.EnableAutomaticConsoleScrolling,
            EnableConsoleChatMode = settings.EnableConsoleChatMode,
            EnableDebugging = settings.EnableDebugging,
            LastModifiedAt = settings.LastModifiedAt
        });
    }

    [ResourceMethod(RequestMethod.Put, "users/:userId/settings")]
    public IResponse UpdateUserSettings(IRequest request, Guid userId)
    {
        if (!ApiHelperMethodes.IsUserItself(request, userId))
            return NotAllowed(request);
        var body = ReadBody<UpdateUserPanelSettings>(request);
        if (body == null)
            return InvalidBody(request);

        var settings = Auth.GetUser(userId).PanelSettings;
        if (body.PanelTheme.HasValue)
            settings.PanelTheme = ConfigTranslator.GetMatchingPanelTheme(body.PanelTheme.Value);
        settings.ServerRefreshRate = body.ServerRefreshRate ?? settings.ServerRefreshRate;
        settings.ConsoleRefreshRate = body.ConsoleRefreshRate ?? settings.ConsoleRefreshRate;
        settings.AmountOfConsoleLines = body.AmountOfConsoleLines ?? settings.AmountOfConsoleLines;
        settings.EnableAutomaticConsoleScrolling = body.EnableAutomaticConsoleScrolling ?? settings.EnableAutomaticConsoleScrolling;
        settings.EnableConsoleChatMode = body.EnableConsoleChatMode ?? settings.EnableConsoleChatMode;
        settings.EnableDebugging = body.EnableDebugging ?? settings.EnableDebugging;
        // Stamped on every successful call, even when the body changes no field.
        settings.LastModifiedAt = DateTime.UtcNow;
        _logic.SaveConfigs();
        // The response is built by GetUserSettings, which repeats the self check and reflects the
        // saved values.
        return GetUserSettings(request, userId);
    }

    [ResourceMethod(RequestMethod.Put, "users/:userId/avatar")]
    public IResponse UpdateAvatar(IRequest request, Guid userId)
    {
        if (!IsAdminOrUserItself(request, userId))
            return NotAllowed(request);
        var user = Globals.McssSettings.WebApiUsers.FirstOrDefault(u => u.Identifier == userId);
        if (user == null)
            return UserNotFound(request);
        // A fresh identifier per upload means a new image is saved under a new name.
        var avatarIdentifier = Guid.NewGuid();
        // A missing body passes a null image; whenever the save fails the answer is 400 and the
        // user's avatar is left as it was.
        if (!FileHandler.SaveToAvatarLocation(ReadBody<AvatarBase64>(request)?.Image, avatarIdentifier))
            return InvalidBody(request);

        user.AvatarIdentifier = avatarIdentifier;
        _logic.SaveConfigs();
        return ApiHelperMethodes.JsonOkResponse(request, new UpdatedUserAvatar { AvatarIdentifier = avatarIdentifier });
    }

    [ResourceMethod(RequestMethod.Put, "users/:userId/account")]
    public IResponse UpdateAccount(IRequest request, Guid userId)
    {
        if (!ApiHelperMethodes.IsUserItself(request, userId))
            return NotAllowed(request);
        var body = ReadBody<UpdateUserAccount>(request);
        // The new password must be non-empty and repeated exactly. The current password is checked
        // afterwards, below.
        if (string.IsNullOrEmpty(body?.NewPassword) || body.NewPassword != body.NewPasswordRepeat)
            return InvalidBody(request);
        var user = Globals.McssSettings.WebApiUsers.First(u => u.Identifier == userId);
        // A missing current password is tried as an empty string, which fails unless that really
        // is the password.
        if (!Auth.Authenticate(user.Username, body.Password ?? ""))
            return ApiHelperMethodes.Respond(request, ResponseStatus.Unauthorized, "Wrong password");

        // The nulls leave enabled, admin and all-servers access as they are, and the user's
        // existing catalog is passed back so permissions stay the same.
        Auth.UpdateUserIfNeeded(userId, body.NewPassword, null, null, null, user.CustomServerAuthorizationCatalog, out _);
        _logic.SaveConfigs();
        return ApiHelperMethodes.Respond(request, ResponseStatus.OK);
    }

    [ResourceMethod(RequestMethod.Delete, "users/:userId/account")]
    public IResponse DeleteAccount(IRequest request, Guid userId)
    {
        if (!ApiHelperMethodes.IsUserItself(request, userId))
            return NotAllowed(request);
        var body = ReadBody<DeleteUserAccount>(request);
        // The body must carry Delete set to true, so an empty or accidental request deletes
        // nothing.
        if (body == null || !body.Delete)
            return InvalidBody(request);
        if (!Auth.Authenticate(Auth.GetUser(userId).Username, body.Password ?? ""))
            return ApiHelperMethodes.Respond(request, ResponseStatus.Unauthorized, "Wrong password");

        Auth.DeleteUser(userId);
        // SaveUsers handles the case where the deleted account was the last enabled admin.
        SaveUsers();
        return ApiHelperMethodes.Respond(request, ResponseStatus.OK);
    }

    /// <summary>
    /// True for admins on any user and for any user on their own id.
    /// </summary>
    private static bool IsAdminOrUserItself(IRequest request, Guid userId) => ApiHelperMethodes.IsAdmin(request) || ApiHelperMethodes.IsUserItself(request, userId);

    /// <summary>
    /// Saves the users after a change; when no enabled admin is left, the default admin
    /// (admin / admin) is created first, as UserCredential.IsAdmin says.
    /// </summary>
    private void SaveUsers()
    {
        // The settings list is changed in place, so removals and additions here are what
        // SaveConfigs writes.
        var users = Globals.McssSettings.WebApiUsers;
        if (!users.Any(u => u.IsAdmin && u.IsEnabled))
        {
            // Any user with that name, in any letter case, is removed first; AddUser refuses a
            // taken username, so without this the default admin could not be created.
            users.RemoveAll(u => string.Equals(u.Username, "admin", StringComparison.OrdinalIgnoreCase));
            Auth.AddUser("admin", "admin", true, true, true, new Dictionary<Guid, ServerPermissions>());
        }
        _logic.SaveConfigs();
    }

    /// <summary>
    /// Maps the stored user to the API payload; the permission catalog is converted to its config
    /// form.
    /// </summary>
    private static UserDetails ToUserDetails(Core.WebApi.UserDetails user) => new()
    {
        UserId = user.Identifier,
        Username = user.Username,
        Enabled = user.IsEnabled,
        IsAdmin = user.IsAdmin,
        HasAccessToAllServers = user.HasAccessToAllServers,
        CreatedAt = user.CreatedAt,
        LastModifiedAt = user.LastModifiedAt,
        CustomServerPermissions = ConfigConstructor.ConvertCatalog(user.CustomServerAuthorizationCatalog)
    };

    private static IResponse UserNotFound(IRequest request) => ApiHelperMethodes.Respond(request, ResponseStatus.NotFound, "Unknown User");

    private static IResponse NotAllowed(IRequest request) => ApiHelperMethodes.Respond(request, ResponseStatus.Forbidden, "Not allowed");

    #endregion

    #region Settings

    [ResourceMethod("settings")]
    public IResponse GetSettings(IRequest request, RalnotiaSettingSection section)
    {
        if (!ApiHelperMethodes.IsAdmin(request))
            return NotAllowed(request);
        // Enum.IsDefined rejects numeric sections outside the enum.
        if (section == RalnotiaSettingSection.InvalidOrEmpty || !Enum.IsDefined(typeof(RalnotiaSettingSection), section))
            return ApiHelperMethodes.Respond(request, ResponseStatus.BadRequest, "Invalid section");

        return ApiHelperMethodes.JsonOkResponse(request, new UpdateMcssSettings
        {
            CustomZipFileFormat = Globals.McssSettings.CustomZipFileFormat,
            DeleteOldBackupsThreshold = Globals.McssSettings.DeleteOldBackupsThreshold
        });
    }

    [ResourceMethod(RequestMethod.Put, "settings")]
    public IResponse UpdateSettings(IRequest request)
    {
        if (!ApiHelperMethodes.IsAdmin(request))
            return NotAllowed(request);
        var body = ReadBody<UpdateMcssSettings>(request);
        // A null threshold compares false with 0 and passes, keeping the current value below; only
        // a negative number is rejected.
        if (body == null || body.DeleteOldBackupsThreshold < 0)
            return InvalidBody(request);

        // A blank zip file format keeps the current one.
        Globals.McssSettings.CustomZipFileFormat = string.IsNullOrWhiteSpace(body.CustomZipFileFormat) ? Globals.McssSettings.CustomZipFileFormat : body.CustomZipFileFormat;
        Globals.McssSettings.DeleteOldBackupsThreshold = body.DeleteOldBackupsThreshold ?? Globals.McssSettings.DeleteOldBackupsThreshold;
        _logic.SaveConfigs();
        // Answers with the stored settings after the save, through the same route as a read.
        return GetSettings(request, RalnotiaSettingSection.All);
    }

    #endregion

    #region Shared with the v1 API

    /// <summary>
    /// The server, or null with the answer to give: 404 when it doesn't exist, 403 when the caller
    /// has no access to it or lacks the permission.
    /// </summary>
    internal static IServer? FindServer(IRequest request, ServerManager servers, Guid serverId, ServerPermission? permission, out IResponse error)
    {
        // Order matters: existence is checked first, so an unknown id gives 404 and not 403, then
        // access, then the permission when one is given. A null permission checks only existence
        // and access.
        error = null;
        var server = servers.GetServer(serverId);
        if (server == null)
            error = ApiHelperMethodes.Respond(request, ResponseStatus.NotFound, "Server not found");
        else if (!ApiHelperMethodes.HasServerAccess(serverId, request))
            error = ApiHelperMethodes.Respond(request, ResponseStatus.Forbidden, "No access to this server");
        else if (permission.HasValue && !ApiHelperMethodes.HasServerPermission(serverId, request, permission.Value))
            error = ApiHelperMethodes.Respond(request, ResponseStatus.Forbidden, permission.Value.GetErrorMessage());
        // Returns the server only when every check passed; otherwise error holds the answer and
        // the result is null.
        return error == null ? server : null;
    }

    internal static IResponse ExecuteAction(IRequest request, ServerManager servers, Guid serverId)
    {
        var server = FindServer(request, servers, serverId, ServerPermission.UseServerActions, out var error);
        if (server == null)
            return error;
        var body = ReadBody<ExecuteAction>(request);
        // The body is validated after the permission check, so a caller without UseServerActions
        // sees 403 even with a bad body.
        if (body == null || body.Action == ServerAction.InvalidOrEmpty || !Enum.IsDefined(typeof(ServerAction), body.Action))
            return InvalidBody(request);

        var result = RunAction(servers, server, body.Action);
        // Answers with the status and message from RunAction.
        return ApiHelperMethodes.Respond(request, result.Key, result.Value);
    }

    internal static IResponse ExecuteCommands(IRequest request, ServerManager servers, Guid serverId, IEnumerable<string>? commands)
    {
        var server = FindServer(request, servers, serverId, null, out var error);
        if (server == null)
            return error;
        // Empty commands are dropped first: ["", "say hi"] sends only "say hi", and a list of only
        // empty strings gives 400.
        var list = commands?.Where(c => !string.IsNullOrEmpty(c)).ToList();
        if (list == null || list.Count == 0)
            return InvalidBody(request);
        // Rights are checked against the actual commands, so the whole list is refused with 403 if
        // the caller may not send them.
        if (!ApiHelperMethodes.IsAllowedToUseServerCommand(serverId, request, list))
            return ApiHelperMethodes.Respond(request, ResponseStatus.Forbidden, ServerPermission.UseConsole.GetErrorMessage());

        server.SendCommands(list);
        return ApiHelperMethodes.Respond(request, ResponseStatus.OK);
    }

    private static KeyValuePair<ResponseStatus, string> RunAction(ServerManager servers, IServer server, ServerAction action)
    {
        // Sent as a one-server group. Start, Stop and Kill map directly; any other defined action,
        // as validated by the callers, becomes Restart.
        servers.RunAction(new[] { server.Guid }, action switch
        {
            ServerAction.Start => ServerGroupAction.Start,
            ServerAction.Stop => ServerGroupAction.Stop,
            ServerAction.Kill => ServerGroupAction.Kill,
            _ => ServerGroupAction.Restart
        });
        // The message names the action, for example "Start requested"; OK means the action was
        // handed over, not that it finished.
        return new(ResponseStatus.OK, $"{action} requested");
    }

    /// <summary>
    /// The JSON body as T, or null when it is missing or not valid JSON for T.
    /// </summary>
    internal static T? ReadBody<T>(IRequest request) where T : class
    {
        try
        {
            // Only JsonException becomes null; other exceptions propagate to the caller.
            return JsonConvert.DeserializeObject<T>(ApiHelperMethodes.GetRequestBody(request.Content));
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Shared 400 answer for every missing or unusable body.
    /// </summary>
    internal static IResponse InvalidBody(IRequest request) => ApiHelperMethodes.Respond(request, ResponseStatus.BadRequest, "Missing or invalid body");

    #endregion
}
