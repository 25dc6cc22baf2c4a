/*
 * Exposes an empty index response and a POST login. The login reads JSON credentials, checks them
 * through Auth, issues a temporary API key carrying the user's admin and server authorizations,
 * and returns an AuthSuccess payload. Failures become ProviderException with status 400, 401 or
 * 500.
 */
using System;
using Core.Security;
using GenHTTP.Api.Content;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.Webservices;
using QuaveVik.Authentication;
using QuaveVik.Logic;
using QuaveVik.Payloads;
using Newtonsoft.Json;
using QuaveVik.Requests;

namespace QuaveVik.Controllers;

public class AuthController
{
    [ResourceMethod]
    public IResponseBuilder Index(IRequest request)
    {
        return request.Respond();
    }

    [ResourceMethod(RequestMethod.Post)]
    public IAuthResponse Authenticate(IRequest request)
    {
        // DateTime.MinValue maps to 0 instead of a negative number. Other dates convert using
        // their Kind, so an Unspecified date is treated as local time.
        long ToUnixTimestamp(DateTime date)
        {
            return date == DateTime.MinValue
                ? 0
                : new DateTimeOffset(date).ToUnixTimeSeconds();
        }

        // GetRequestBody rewinds the stream first, so this requires a seekable request body.
        var content = ApiHelperMethodes.GetRequestBody(request.Content);
        var data = JsonConvert.DeserializeObject<LoginDetails>(content);

        // Shape checks run before credential checks, so malformed input gets 400 rather than 401.
        if (data is null || data.IsInvalid())
            throw new ProviderException(ResponseStatus.BadRequest, "Missing arguments");

        if (!Auth.Authenticate(data.Username, data.Password))
            throw new ProviderException(ResponseStatus.Unauthorized, "User not authorized");

        var user = Auth.GetUserFromUsername(data.Username);

        // The key records the user's admin flag and server authorizations, which later requests
        // read back through RalnotiaApiKeyUser.
        var key = Auth.AddTempApiKey(user.Identifier, user.IsAdmin, user.HasAccessToAllServers, user.CustomServerAuthorizationCatalog);

        if(key == null)
            throw new ProviderException(ResponseStatus.InternalServerError, "Failed to generate auth key");

        return new AuthSuccess
        {
            // Username and password correct, return success.
            Success = true,
            // Users Identifier
            UserId = user.Identifier,
            SharedAccessSignature = Core.Globals.RemoteSettings.SharedAccessSignature,
            Username = user.Username,
            // Unix Timestamp (seconds)
            UserJoinDate = ToUnixTimestamp(user.CreatedAt),
            // Is user an administrator
            IsAdmin = user.IsAdmin,
            ApiKey = key
        };
    }
}
