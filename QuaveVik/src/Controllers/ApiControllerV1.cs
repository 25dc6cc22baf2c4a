/*
 * Each handler checks its input first and returns the error response at once. GetServer and
 * GetTasks look the server up through ApiController.FindServer, which gives back null together
 * with a ready error response when the lookup fails. The server routes then reject an invalid
 * DetailsFilter with 400 Bad Request. Action and command routes go straight to the shared
 * ApiController helpers, while the v1 response shapes come from ApiHelperMethodesV1 and
 * ScheduledTaskDetailsV1.
 */
using Core.WebApi;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.Webservices;
using LogicLayer;
using LogicLayer.Config;
using QuaveVik.Params;
using QuaveVik.Payloads;
using QuaveVik.Payloads.Scheduler;
using QuaveVik.Requests;

namespace QuaveVik.Controllers;

/// <summary>
/// The legacy v1 web API under /api/v1: servers with their v1 payloads, actions, commands and
/// tasks, checked and answered as in v2.
/// </summary>
public class ApiControllerV1
{
    private readonly ServerManager _serverManager;

    public ApiControllerV1(ServerManager serverManager)
    {
        _serverManager = serverManager;
    }

    [ResourceMethod]
    public IResponse Index(IRequest request) => ApiHelperMethodes.JsonOkResponse(request, new ApiVersion("v1"));

    [ResourceMethod("servers")]
    public IResponse GetServers(IRequest request, DetailsFilter filter)
    {
        if (!filter.IsValid())
            return ApiHelperMethodes.Respond(request, ResponseStatus.BadRequest, "Invalid filter");
        // Cast<object>() makes the element type object, so System.Text.Json writes each element by
        // its runtime type rather than only the members of a declared element type.
        return ApiHelperMethodes.JsonOkResponse(request, ApiHelperMethodesV1.GetServersDetails(request, _serverManager, filter).Cast<object>().ToList());
    }

    [ResourceMethod("servers/:guid")]
    public IResponse GetServer(IRequest request, Guid guid, DetailsFilter filter)
    {
        // A null permission only requires that the server exist. The lookup runs before the filter
        // check, so an unknown GUID gets the lookup error even when the filter is also invalid.
        if (ApiController.FindServer(request, _serverManager, guid, null, out var error) == null)
            return error;
        if (!filter.IsValid())
            return ApiHelperMethodes.Respond(request, ResponseStatus.BadRequest, "Invalid filter");
        return ApiHelperMethodes.JsonOkResponse(request, ApiHelperMethodesV1.GetServerDetails(request, guid, _serverManager, filter));
    }

    [ResourceMethod(RequestMethod.Post, "servers/:guid/execute/action")]
    public IResponse ExecuteAction(IRequest request, Guid guid) => ApiController.ExecuteAction(request, _serverManager, guid);

    [ResourceMethod(RequestMethod.Post, "servers/:guid/execute/command")]
    public IResponse ExecuteCommand(IRequest request, Guid guid) =>
        ApiController.ExecuteCommands(request, _serverManager, guid, ApiController.ReadBody<ExecuteCommand>(request)?.Command is { } command ? new[] { command } : null);

    [ResourceMethod(RequestMethod.Post, "servers/:guid/execute/commands")]
    public IResponse ExecuteCommands(IRequest request, Guid guid) =>
        ApiController.ExecuteCommands(request, _serverManager, guid, ApiController.ReadBody<ExecuteCommands>(request)?.Commands);

    [ResourceMethod("servers/:guid/scheduler/tasks")]
    public IResponse GetTasks(IRequest request, Guid guid)
    {
        // Unlike GetServer, this lookup also requires the ViewSchedulerTasks permission.
        var server = ApiController.FindServer(request, _serverManager, guid, ServerPermission.ViewSchedulerTasks, out var error);
        if (server == null)
            return error;

        // ConfigConstructor turns each task's player requirement, timing and job into their v1
        // forms; the list follows the enumeration order of ScheduledTasks.Values.
        return ApiHelperMethodes.JsonOkResponse(request, server.ScheduledTasks.Values.Select(t => new ScheduledTaskDetailsV1(t.TaskId)
        {
            GuidOfServer = guid,
            Name = t.Name,
            Enabled = t.Enabled,
            PlayerRequirement = ConfigConstructor.ConvertPlayerRequirement(t.PlayerRequirement),
            Timing = ConfigConstructor.ConvertTiming(t.Timing),
            Job = ConfigConstructor.ConvertJob(t.Job)
        }).ToList());
    }
}
