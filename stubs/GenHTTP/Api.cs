// Stand-in for the GenHTTP web framework, which NuGet here does not serve: only the namespaces,
// types and members that the web part (QuaveVik) calls, written from those callers.
// This file: the framework's API (handlers, concerns, requests, responses, host).
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Api.Content.Authentication
{
    public interface IUser
    {
        string DisplayName { get; }
    }
}

namespace GenHTTP.Api.Protocol
{
    public enum RequestMethod
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Options
    }

    /// <summary>
    /// HTTP status codes; each value is its code.
    /// </summary>
    public enum ResponseStatus
    {
        OK = 200,
        Created = 201,
        NoContent = 204,
        MovedPermanently = 301,
        BadRequest = 400,
        Unauthorized = 401,
        Forbidden = 403,
        NotFound = 404,
        MethodNotAllowed = 405,
        Conflict = 409,
        InternalServerError = 500
    }

    public enum ContentType
    {
        TextPlain,
        TextHtml
    }

    public class FlexibleContentType
    {
        public string RawType { get; }

        public FlexibleContentType(ContentType type) : this(type == ContentType.TextHtml ? "text/html" : "text/plain")
        {
        }

        public FlexibleContentType(string rawType)
        {
            RawType = rawType;
        }
    }

    public interface IRequest
    {
        RequestMethod Method { get; }

        /// <summary>
        /// The path without the query, as sent ("/api/v2/servers").
        /// </summary>
        string Path { get; }

        IReadOnlyDictionary<string, string> Query { get; }

        /// <summary>
        /// Header names compare without regard to case.
        /// </summary>
        IReadOnlyDictionary<string, string> Headers { get; }

        /// <summary>
        /// The body, seekable; empty when there is none.
        /// </summary>
        Stream Content { get; }

        bool IsSecure { get; }

        /// <summary>
        /// Values that handlers attach to the request, such as the signed-in user.
        /// </summary>
        IDictionary<string, object> Properties { get; }

        IResponseBuilder Respond();
    }

    public interface IResponse
    {
        int Status { get; }
        string Reason { get; }
        string ContentType { get; }
        IResponseContent Content { get; }
        IDictionary<string, string> Headers { get; }
    }

    public interface IResponseBuilder
    {
        IResponseBuilder Status(ResponseStatus status);

        /// <summary>
        /// A status with its own reason phrase.
        /// </summary>
        IResponseBuilder Status(int code, string reason);

        IResponseBuilder Content(IResponseContent content);

        IResponseBuilder Type(FlexibleContentType contentType);

        IResponseBuilder Header(string name, string value);

        IResponse Build();
    }

    public interface IResponseContent
    {
        ulong? Length { get; }

        ValueTask<ulong?> CalculateChecksumAsync();

        ValueTask WriteAsync(Stream target, uint bufferSize);
    }
}

namespace GenHTTP.Api.Content
{
    public interface IHandler
    {
        IHandler Parent { get; }

        ValueTask PrepareAsync();

        IEnumerable<ContentElement> GetContent(IRequest request);

        /// <summary>
        /// The response, or null when this handler has nothing for the request.
        /// </summary>
        ValueTask<IResponse> HandleAsync(IRequest request);
    }

    public interface IConcern : IHandler
    {
        IHandler Content { get; }
    }

    public interface IConcernBuilder
    {
        IConcern Build(IHandler parent, Func<IHandler, IHandler> contentFactory);
    }

    public interface IHandlerBuilder
    {
        IHandler Build(IHandler parent);
    }

    public interface IHandlerBuilder<out T> : IHandlerBuilder where T : IHandlerBuilder<T>
    {
        T Add(IConcernBuilder concern);
    }

    /// <summary>
    /// An entry of a content listing.
    /// </summary>
    public class ContentElement
    {
    }

    public static class Concerns
    {
        /// <summary>
        /// Wraps the handler made by the factory in the concerns; the first one is the outermost.
        /// </summary>
        public static IHandler Chain(IHandler parent, IEnumerable<IConcernBuilder> concerns, Func<IHandler, IHandler> factory)
        {
            var remaining = concerns.ToList();
            if (remaining.Count == 0)
                return factory(parent);

            return remaining[0].Build(parent, p => Chain(p, remaining.Skip(1), factory));
        }
    }

    /// <summary>
    /// Thrown by content to answer with the given status and message.
    /// </summary>
    public class ProviderException : Exception
    {
        public ResponseStatus Status { get; }

        public ProviderException(ResponseStatus status, string message) : base(message)
        {
            Status = status;
        }
    }
}

namespace GenHTTP.Api.Infrastructure
{
    using GenHTTP.Api.Content;

    public enum Priority
    {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// Allow redirects a plain request to HTTPS when the client asks for it
    /// (Upgrade-Insecure-Requests) and the host has a secure binding.
    /// </summary>
    public enum SecureUpgrade
    {
        None,
        Allow
    }

    public interface ICompressionAlgorithm
    {
        string Name { get; }

        Priority Priority { get; }

        IResponseContent Compress(IResponseContent content, CompressionLevel level);
    }

    public interface IServerHost
    {
        /// <summary>
        /// Set while the host runs, null otherwise.
        /// </summary>
        object Instance { get; }

        SecureUpgrade SecureUpgradeMode { get; set; }

        IServerHost Handler(IHandlerBuilder handler);

        IServerHost Add(IConcernBuilder concern);

        IServerHost Bind(IPAddress address, ushort port);

        IServerHost Bind(IPAddress address, ushort port, X509Certificate2 certificate);

        IServerHost Start();

        IServerHost Stop();
    }
}
