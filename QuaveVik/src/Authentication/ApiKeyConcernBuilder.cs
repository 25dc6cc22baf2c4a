/*
 * Configures where the API key is read from and how it is turned into a user, then hands both to
 * ApiKeyConcern. Both key sources are optional, and the With methods can be called in any order
 * before Build.
 */
using GenHTTP.Api.Content;
using GenHTTP.Api.Content.Authentication;
using GenHTTP.Api.Protocol;

namespace QuaveVik.Authentication
{
    /// <summary>
    /// Builds an <see cref="ApiKeyConcern"/> that reads the key from the query parameter, else
    /// from the header, and checks it with the authenticator.
    /// </summary>
    public sealed class ApiKeyConcernBuilder : IConcernBuilder
    {
        private string? _queryParameter;
        private string? _header;
        private Func<IRequest, string, ValueTask<IUser>>? _authenticator;

        public ApiKeyConcernBuilder WithQueryParameter(string name)
        {
            _queryParameter = name;
            return this;
        }

        public ApiKeyConcernBuilder WithHeader(string name)
        {
            _header = name;
            return this;
        }

        public ApiKeyConcernBuilder Authenticator(Func<IRequest, string, ValueTask<IUser>> authenticator)
        {
            _authenticator = authenticator;
            return this;
        }

        public IConcern Build(IHandler parent, Func<IHandler, IHandler> contentFactory)
        {
            // With no authenticator set, every key resolves to a null user.
            return new ApiKeyConcern(parent, contentFactory, ExtractKey, _authenticator ?? ((_, _) => new ValueTask<IUser>((IUser)null)));
        }

        private string? ExtractKey(IRequest request)
        {
            // The query parameter wins. An empty query value falls through to the header, and when
            // neither source is configured or filled the key is null.
            if (_queryParameter != null && request.Query.TryGetValue(_queryParameter, out var key) && !string.IsNullOrEmpty(key))
                return key;

            return _header != null && request.Headers.TryGetValue(_header, out key) && !string.IsNullOrEmpty(key) ? key : null;
        }
    }
}
