/*
 * Guards a GenHTTP handler with API key authentication. For each request, a supplied extractor
 * pulls out a key and a supplied authenticator resolves it to a user. Only then is the request
 * passed to the wrapped content. The static extension methods add such a concern, via the builder
 * returned by Create, to any handler builder.
 */
using GenHTTP.Api.Content;
using GenHTTP.Api.Content.Authentication;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.Authentication;
using QuaveVik.Logic;

namespace QuaveVik.Authentication
{
    /*******************************************************
     * ApiKey authentication
     *******************************************************/

    /// <summary>
    /// A <see cref="IConcern"/> implementation which verifies
    /// the existance of an API key and authorizates the called
    /// path using it.
    /// </summary>
    public sealed class ApiKeyConcern : IConcern
    {

        #region Get-/Setters

        /// <summary>
        /// Resolves an extracted key to a user; a null result is treated as a rejected key.
        /// </summary>
        private Func<IRequest, string, ValueTask<IUser>> Authenticator { get; }

        public IHandler Content { get; }

        private Func<IRequest, string?> KeyExtractor { get; }

        public IHandler Parent { get; }

        #endregion

        #region Initialization

        public ApiKeyConcern(IHandler parent, Func<IHandler, IHandler> contentFactory, Func<IRequest, string?> keyExtractor, Func<IRequest, string, ValueTask<IUser>> authenticator)
        {
            Parent = parent;
            // The content is built with this concern as its parent, so Parent is assigned first in
            // case the factory reads it.
            Content = contentFactory(this);

            KeyExtractor = keyExtractor;
            Authenticator = authenticator;
        }

        #endregion

        #region Functionality

        public async ValueTask<IResponse> HandleAsync(IRequest request)
        {
            var key = KeyExtractor(request);

            if (key != null)
            {
                var user = await Authenticator(request, key).ConfigureAwait(false);

                if (user != null)
                {
                    // The user is attached to the request before the content runs, so downstream
                    // handlers can read it.
                    request.SetUser(user);

                    return await Content.HandleAsync(request);
                }
            }

            // A request with no key, or with a key the authenticator maps to null, ends here with
            // a bare 401 and no body.
            return request.Respond().Status(ResponseStatus.Unauthorized).Build();
        }

        public IEnumerable<ContentElement> GetContent(IRequest request) => Content.GetContent(request);

        public ValueTask PrepareAsync() => Content.PrepareAsync();

        #endregion

    }

    /// <summary>
    /// implementation for creating a <see cref="ApiKeyConcern"/>
    /// for a GenHTTP module
    /// </summary>
    public static class CustomApiKeyAuthentication
    {

        #region Functionality

        public static ApiKeyConcernBuilder Create() => new();

        public static T Authentication<T>(this T builder, ApiKeyConcernBuilder apiKeyAuth) where T : IHandlerBuilder<T>
        {
            builder.Add(apiKeyAuth);
            return builder;
        }

        public static T Authentication<T>(this T builder, Func<IRequest, string, ValueTask<IUser>> authenticator) where T : IHandlerBuilder<T>
        {

            // Shorthand for adding Create().Authenticator(authenticator); like the other overload
            // it returns the same builder for chaining.
            builder.Add(Create().Authenticator(authenticator));
            return builder;
        }

        #endregion

    }
}
