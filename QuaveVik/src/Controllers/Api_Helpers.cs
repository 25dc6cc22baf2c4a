/*
 * Static helpers used by the controllers to check the caller's server access, resolve panel users
 * from temporary API keys, and build responses with camel-cased JSON. GetAuthorizedServers keeps
 * only the servers whose Guid is a key in the user's AuthorizedServers. GetServersDetails projects
 * those servers into one of three payload shapes chosen by DetailsFilter, and GetServerPermissions
 * adds permission strings to each shape except Status. Identity helpers match the request's key
 * against Core.Globals.McssSettings.TempApiKeys to find the owning user. ApiHelperMethodesV1
 * repeats the projections with V1 payload types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Core.Security;
using Core.Servers;
using Core.WebApi;
using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.Authentication;
using GenHTTP.Modules.Basics;
using GenHTTP.Modules.Conversion.Providers.Json;
using LogicLayer;
using QuaveVik.Authentication;
using QuaveVik.Logic;
using QuaveVik.Params;
using QuaveVik.Payloads;
using QuaveVik.Payloads.Server.Details;
using ServerDetails = QuaveVik.Payloads.Server.Details.ServerDetails;

namespace QuaveVik.Controllers;

/// <summary>
/// Request helpers shared by the controllers; all access checks read the RalnotiaApiKeyUser
/// attached to the request.
/// </summary>
public static class ApiHelperMethodes
{
    /// <summary>
    /// Start, stop and restart command words, with and without a leading slash.
    /// IsAllowedToUseServerCommand compares normalized commands against this list, ignoring case.
    /// </summary>
    private static readonly List<string> CONSOLE_ACTION_COMMANDS = new List<string>()
    {
        "start", "stop", "restart", "/start", "/stop", "/restart"
    };
    #region Server access

    /// <summary>
    /// True for any server present in the user's AuthorizedServers, whatever permissions it holds
    /// there.
    /// </summary>
    public static bool HasServerAccess(Guid guid, IRequest request)
    {
        // Guid.Empty is rejected up front, so it can never count as an authorized server.
        if (guid == Guid.Empty)
        {
            return false;
        }

        // The null-forgiving operator means this requires a user attached to the request; unlike
        // the other helpers, there is no null fallback.
        var user = request.GetUser<RalnotiaApiKeyUser>()!;
        return user.AuthorizedServers.ContainsKey(guid);
    }

    public static bool HasServerPermission(Guid guid, IRequest request, ServerPermission permission)
    {
        if (guid == Guid.Empty)
        {
            return false;
        }

        var user = request.GetUser<RalnotiaApiKeyUser>();
        // FirstOrDefault on a dictionary yields a nullable KeyValuePair here because of the ?.
        // chain, so authorizedServer is null only when there is no user.
        var authorizedServer = user?.AuthorizedServers.Where(s => s.Key == guid).FirstOrDefault();
        // Returns false both when there is no user and when the lookup gives a default pair whose
        // Value is null.
        if (authorizedServer?.Value is null)
        {
            return false;
        }

        // The first Value unwraps the nullable KeyValuePair; the second is the ServerPermissions
        // stored for the server.
        return authorizedServer.Value.Value.HasPermission(permission);
    }

    /// <summary>
    /// With UseConsole every command passes. Without it, a command list passes only if none of its
    /// entries is a start, stop or restart action, so the user must still be authorized for the
    /// server.
    /// </summary>
    public static bool IsAllowedToUseServerCommand(Guid guid, IRequest request, IEnumerable<string> commands)
    {
        if (guid == Guid.Empty)
        {
            return false;
        }

        var user = request.GetUser<RalnotiaApiKeyUser>();
        var authorizedServer = user?.AuthorizedServers.Where(s => s.Key == guid).FirstOrDefault();
        if (authorizedServer?.Value is null)
        {
            return false;
        }

        // Full console permission skips the command filtering below.
        if (authorizedServer.Value.Value.HasPermission(ServerPermission.UseConsole))
        {
            return true;
        }

        // Contains any command that the user is not supposed to have access to.
        return !CONSOLE_ACTION_COMMANDS.Intersect(
            commands.Select(c => new string((c ?? string.Empty)
                    .Where(ch => !char.IsWhiteSpace(ch))
                    .ToArray())
                .TrimStart('/')
            ),
            StringComparer.OrdinalIgnoreCase
        ).Any();
    }
    #endregion

    #region Get user information

    /// <summary>
    /// False when no user is attached to the request.
    /// </summary>
    public static bool IsAdmin(IRequest request)
    {
        var user = request.GetUser<RalnotiaApiKeyUser>();
        return user?.IsAdmin ?? false;
    }

    /// <summary>
    /// userId is the owner of the temporary key matching the request key, or Guid.Empty. The return
    /// value says whether any temporary key matched, and TempApiKeys is scanned twice for this.
    /// </summary>
    public static bool IsPanelUser(IRequest request, out Guid userId)
    {
        string? requestKey = request.GetUser<RalnotiaApiKeyUser>()?.Key;
        userId = Core.Globals.McssSettings.TempApiKeys.FirstOrDefault(u => u.Key == requestKey)?.BelongsToUserId ??
                 Guid.Empty;

        return Core.Globals.McssSettings.TempApiKeys.Any(u => u.Key == requestKey);
    }

    /// <summary>
    /// Guid.Empty is refused because an unmatched request key also resolves to Guid.Empty, and
    /// would otherwise count as a match.
    /// </summary>
    public static bool IsUserItself(IRequest request, Guid userId)
    {
        if (userId == Guid.Empty)
        {
            return false;
        }

        string? requestKey = request.GetUser<RalnotiaApiKeyUser>()?.Key;

        var userIdFromKey = Core.Globals.McssSettings.TempApiKeys.FirstOrDefault(u => u.Key == requestKey)?.BelongsToUserId ?? Guid.Empty;
        return userIdFromKey.Equals(userId);
    }

    /// <summary>
    /// The lookup uses DisplayName as the key value and returns "" when no user, or no username,
    /// is found for it.
    /// </summary>
    public static string GetUsername(IRequest request)
    {
        string? requestKey = request.GetUser<RalnotiaApiKeyUser>()?.DisplayName;
        var userId = Core.Globals.McssSettings.TempApiKeys.FirstOrDefault(u => u.Key == requestKey)?.BelongsToUserId ?? Guid.Empty;

        return Core.Globals.McssSettings.WebApiUsers.Where(u => u.Identifier == userId).FirstOrDefault()?.Username ?? "";
    }

    /// <summary>
    /// The stream is rewound to the start before reading, so the full body is returned even if it
    /// was read before. Seek throws NotSupportedException on a non-seekable stream. The reader is
    /// not disposed, so the stream stays open.
    /// </summary>
    public static string GetRequestBody(Stream stream)
    {
        var reader = new StreamReader(stream);
        reader.BaseStream.Seek(0, SeekOrigin.Begin);
        return reader.ReadToEnd();
    }

    #endregion

    #region Respond

    /// <summary>
    /// Sends the numeric status with the given message as a custom reason phrase and no body.
    /// </summary>
    public static IResponse Respond(IRequest request, ResponseStatus status, string message)
    {
        return request.Respond().Status((int)status, message).Build();
    }

    /// <summary>
    /// Sends the status with its default reason phrase and no body.
    /// </summary>
    public static IResponse Respond(IRequest request, ResponseStatus status)
    {
        return request.Respond().Status(status).Build();
    }

    /// <summary>
    /// Serializes content with camel-case property names and always answers 200 OK.
    /// </summary>
    public static IResponse JsonOkResponse(IRequest request, object content)
    {
        return request.Respond()
            .Content(new JsonContent(content, new()
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            }))
            .Type("application/json")
            .Status(ResponseStatus.OK)
            .Build();
    }

    /// <summary>
    /// Same JSON body as CustomRawResponse, built immediately with the chosen status.
    /// </summary>
    public static IResponse CustomJsonResponse(IRequest request, ResponseStatus status, object content)
    {
        return CustomRawResponse(request, status, content).Build();
    }

    /// <summary>
    /// Returns the builder unbuilt, so callers can add to it before Build. The content is always
    /// serialized as JSON; type only changes the Content-Type header.
    /// </summary>
    public static IResponseBuilder CustomRawResponse(IRequest request, ResponseStatus status, object content,
        string type = "application/json")
    {
        return request.Respond()
            .Content(new JsonContent(content, new()
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            }))
            .Type(type)
            .Status(status);
    }

    /// <summary>
    /// Returns an unbuilt builder carrying just the status and a custom reason phrase.
    /// </summary>
    public static IResponseBuilder CustomRawStatusResponse(IRequest request, ResponseStatus status, string message)
    {
        return request.Respond()
            .Status((int)status, message);
    }

    /// <summary>
    /// Each server Guid and its own status and message become one MultiStatusMessage, wrapped in a
    /// DataResponse. The status argument applies to the whole HTTP response, independent of the
    /// per-entry statuses.
    /// </summary>
    public static IResponse JsonMultiResponse(IRequest request, ResponseStatus status,
        Dictionary<Guid, KeyValuePair<ResponseStatus, string>> responses)
    {
        var list = new List<MultiStatusMessage>();

        foreach (var (guid, value) in responses)
        {
            list.Add(new(new KeyValuePair<Guid, KeyValuePair<ResponseStatus, string>>(guid, value)));
        }

        var response = new DataResponse<List<MultiStatusMessage>>(list);

        return request.Respond()
            .Content(new JsonContent(response, new()
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            }))
            .Type("application/json")
            .Status(status)
            .Build();
    }

    #endregion

    #region Get Servers

    /// <summary>
    /// The filter is deferred and runs when the result is enumerated. With no user, the empty
    /// dictionary yields no servers.
    /// </summary>
    public static IEnumerable<IServer> GetAuthorizedServers(IRequest request, ServerManager serverManager)
    {
        var user = request.GetUser<RalnotiaApiKeyUser>();

        var authorizedServers = user?.AuthorizedServers ?? new Dictionary<Guid, ServerPermissions>();

        return serverManager.Servers.Where(p => authorizedServers.ContainsKey(p.Guid));
    }

    /// <summary>
    /// Returns the permissions stored for the server, or a new ServerPermissions when there is no
    /// user or the lookup gives null.
    /// </summary>
    public static ServerPermissions GetServerPermissionsObject(IRequest request, Guid serverId)
    {
        var user = request.GetUser<RalnotiaApiKeyUser>();

        var authorizedServer = user?.AuthorizedServers.Where(a => a.Key == serverId).FirstOrDefault();

        return authorizedServer?.Value ?? new ServerPermissions();
    }

    public static IEnumerable<string> GetServerPermissions(IRequest request, Guid serverId)
    {
        return GetServerPermissionsObject(request, serverId).ToListOfString();
    }

    /// <summary>
    /// Searches every server in the manager by guid, not only the authorized ones. Returns null
    /// when no server has that guid or the filter is unrecognized.
    /// </summary>
    public static IServerDetails? GetServerDetails(IRequest request, Guid guid, ServerManager serverManager,
        DetailsFilter filter)
    {
        switch (filter)
        {
            case DetailsFilter.None:
            {
                // Full details, including path, startup line and memory, plus the caller's
                // permission strings for this server.
                return serverManager.Servers.Where(s => s.Guid == guid).Select(s => new ServerDetails
                {
                    ServerId = s.Guid.ToString(),
                    Status = s.Status,
                    Name = s.Name,
                    Description = s.Description,
                    PathToFolder = s.Path,
                    FolderName = s.FolderName,
                    Type = s.ServerType.DisplayName,
                    CreationDate = s.CreationDate,
                    IsSetToAutoStart = s.AutoStartWithMcss,
                    ForceSaveOnStop = s.ForceSaveOnStop,
                    KeepOnline = s.KeepOnline,
                    JavaAllocatedMemory = s.AllocatedMemoryInMegabytes,
                    JavaStartupLine = s.StartupLineTemplate,
                    ServerPermissions = GetServerPermissions(request, guid)
                }).FirstOrDefault();
            }
            // Identity, status and description fields plus permissions, without filesystem or Java
            // settings.
            case DetailsFilter.Minimal:
            {
                return serverManager.Servers.Where(s => s.Guid == guid).Select(s =>
                    new ServerMinimalDetails
                    {
                        ServerId = s.Guid.ToString(),
                        Status = s.Status,
                        Name = s.Name,
                        Description = s.Description,
                        CreationDate = s.CreationDate,
                        ServerPermissions = GetServerPermissions(request, guid)
                    }).FirstOrDefault();
            }
            // Only the id and status; no permissions are attached.
            case DetailsFilter.Status:
            {
                return serverManager.Servers.Where(s => s.Guid == guid).Select(s =>
                    new ServerStatusDetails
                    {
                        ServerId = s.Guid.ToString(),
                        Status = s.Status,
                    }).FirstOrDefault();
            }
            default:
                return null;
        }
    }

    /// <summary>
    /// Same three shapes as GetServerDetails, but over the caller's authorized servers only. The
    /// sequence is lazy, so permissions are computed per server during enumeration. Null is
    /// returned only for an unrecognized filter.
    /// </summary>
    public static IEnumerable<IServerDetails?>? GetServersDetails(IRequest request, ServerManager serverManager,
        DetailsFilter filter)
    {
        switch (filter)
        {
            case DetailsFilter.None:
            {
                return GetAuthorizedServers(request, serverManager).Select(s => new ServerDetails
                {
                    ServerId = s.Guid.ToString(),
                    Status = s.Status,
                    Name = s.Name,
                    Description = s.Description,
                    PathToFolder = s.Path,
                    FolderName = s.FolderName,
                    Type = s.ServerType.DisplayName,
                    CreationDate = s.CreationDate,
                    IsSetToAutoStart = s.AutoStartWithMcss,
                    ForceSaveOnStop = s.ForceSaveOnStop,
                    KeepOnline = s.KeepOnline,
                    JavaAllocatedMemory = s.AllocatedMemoryInMegabytes,
                    JavaStartupLine = s.StartupLineTemplate,
                    ServerPermissions = GetServerPermissions(request, s.Guid)
                });
            }
            case DetailsFilter.Minimal:
            {
                return GetAuthorizedServers(request, serverManager)
                    .Select(s => new ServerMinimalDetails
                    {
                        ServerId = s.Guid.ToString(),
                        Status = s.Status,
                        Name = s.Name,
                        Description = s.Description,
                        CreationDate = s.CreationDate,
                        ServerPermissions = GetServerPermissions(request, s.Guid)
                    });
            }
            case DetailsFilter.Status:
            {
                return GetAuthorizedServers(request, serverManager)
                    .Select(s => new ServerStatusDetails
                    {
                        ServerId = s.Guid.ToString(),
                        Status = s.Status,
                    });
            }
            default:
                return null;
        }
    }

    #endregion
}

/// <summary>
/// V1 variants of the server projections. The payloads name the id property Guid instead of
/// ServerId, and they reuse ApiHelperMethodes for authorization and permissions.
/// </summary>
public static class ApiHelperMethodesV1
{
    #region Get Servers

    /// <summary>
    /// Looks up any server in the manager by guid; returns null for an unknown guid or an
    /// unrecognized filter.
    /// </summary>
    public static IServerDetailsV1? GetServerDetails(IRequest request, Guid guid, ServerManager serverManager,
        DetailsFilter filter)
    {
        switch (filter)
        {
            case DetailsFilter.None:
            {
                return serverManager.Servers.Where(s => s.Guid == guid).Select(s => new ServerDetailsV1
                {
                    Guid = s.Guid.ToString(),
                    Status = s.Status,
                    Name = s.Name,
                    Description = s.Description,
                    PathToFolder = s.Path,
                    FolderName = s.FolderName,
                    Type = s.ServerType.DisplayName,
                    CreationDate = s.CreationDate,
                    IsSetToAutoStart = s.AutoStartWithMcss,
                    ForceSaveOnStop = s.ForceSaveOnStop,
                    KeepOnline = s.KeepOnline,
                    JavaAllocatedMemory = s.AllocatedMemoryInMegabytes,
                    JavaStartupLine = s.StartupLineTemplate,
                    ServerPermissions = ApiHelperMethodes.GetServerPermissions(request, guid)
                }).FirstOrDefault();
            }
            case DetailsFilter.Minimal:
            {
                return serverManager.Servers.Where(s => s.Guid == guid).Select(s =>
                    new ServerMinimalDetailsV1
                    {
                        Guid = s.Guid.ToString(),
                        Status = s.Status,
                        Name = s.Name,
                        Description = s.Description,
                        CreationDate = s.CreationDate,
                        ServerPermissions = ApiHelperMethodes.GetServerPermissions(request, guid)
                    }).FirstOrDefault();
            }
            case DetailsFilter.Status:
            {
                return serverManager.Servers.Where(s => s.Guid == guid).Select(s =>
                    new ServerStatusDetailsV1
                    {
                        Guid = s.Guid.ToString(),
                        Status = s.Status,
                    }).FirstOrDefault();
            }
            default:
                return null;
        }
    }

    /// <summary>
    /// Lazy projection over the caller's authorized servers; null only for an unrecognized filter.
    /// </summary>
    public static IEnumerable<IServerDetailsV1?>? GetServersDetails(IRequest request, ServerManager serverManager,
        DetailsFilter filter)
    {
        switch (filter)
        {
            case DetailsFilter.None:
            {
                return ApiHelperMethodes.GetAuthorizedServers(request, serverManager).Select(s => new ServerDetailsV1
                {
                    Guid = s.Guid.ToString(),
                    Status = s.Status,
                    Name = s.Name,
                    Description = s.Description,
                    PathToFolder = s.Path,
                    FolderName = s.FolderName,
                    Type = s.ServerType.DisplayName,
                    CreationDate = s.CreationDate,
                    IsSetToAutoStart = s.AutoStartWithMcss,
                    ForceSaveOnStop = s.ForceSaveOnStop,
                    KeepOnline = s.KeepOnline,
                    JavaAllocatedMemory = s.AllocatedMemoryInMegabytes,
                    JavaStartupLine = s.StartupLineTemplate,
                    ServerPermissions = ApiHelperMethodes.GetServerPermissions(request, s.Guid)
                });
            }
            case DetailsFilter.Minimal:
            {
                return ApiHelperMethodes.GetAuthorizedServers(request, serverManager)
                    .Select(s => new ServerMinimalDetailsV1
                    {
                        Guid = s.Guid.ToString(),
                        Status = s.Status,
                        Name = s.Name,
                        Description = s.Description,
                        CreationDate = s.CreationDate,
                        ServerPermissions = ApiHelperMethodes.GetServerPermissions(request, s.Guid)
                    });
            }
            case DetailsFilter.Status:
            {
                return ApiHelperMethodes.GetAuthorizedServers(request, serverManager)
                    .Select(s => new ServerStatusDetailsV1
                    {
                        Guid = s.Guid.ToString(),
                        Status = s.Status,
                    });
            }
            default:
                return null;
        }
    }

    #endregion
}
