// Stand-in for the GenHTTP web framework (see Api.cs). This file: the modules the web part uses
// (layouts, webservices, static files, authentication, CORS, compression, content types).
using System.IO.Compression;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.Json;
using GenHTTP.Api.Content;
using GenHTTP.Api.Content.Authentication;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Modules.Layouting
{
    using GenHTTP.Modules.Layouting.Provider;

    public static class Layout
    {
        public static LayoutBuilder Create() => new();
    }

    /// <summary>
    /// The path segments a request has left after the layouts above consumed theirs.
    /// </summary>
    internal static class Routing
    {
        private const string OffsetKey = "routing.offset";

        public static string[] Remaining(IRequest request)
        {
            var segments = request.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return segments.Skip(Offset(request)).ToArray();
        }

        public static int Offset(IRequest request) => request.Properties.TryGetValue(OffsetKey, out var offset) ? (int)offset : 0;

        public static void SetOffset(IRequest request, int offset) => request.Properties[OffsetKey] = offset;
    }
}

namespace GenHTTP.Modules.Layouting.Provider
{
    public class LayoutBuilder : IHandlerBuilder<LayoutBuilder>
    {
        private readonly Dictionary<string, IHandlerBuilder> _children = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<IConcernBuilder> _concerns = new();
        private IHandlerBuilder _index;
        private IHandlerBuilder _fallback;

        public LayoutBuilder Index(IHandlerBuilder handler)
        {
            _index = handler;
            return this;
        }

        public LayoutBuilder Add(string segment, IHandlerBuilder handler)
        {
            _children[segment.Trim('/')] = handler;
            return this;
        }

        public LayoutBuilder Fallback(IHandlerBuilder handler)
        {
            _fallback = handler;
            return this;
        }

        public LayoutBuilder Add(IConcernBuilder concern)
        {
            _concerns.Add(concern);
            return this;
        }

        public IHandler Build(IHandler parent) => Concerns.Chain(parent, _concerns, p => new LayoutHandler(p, _index, _children, _fallback));
    }

    /// <summary>
    /// Hands a request to the child named by its next path segment, to the index when no segment
    /// is left, and otherwise to the fallback.
    /// </summary>
    internal class LayoutHandler : IHandler
    {
        private readonly IHandler _index;
        private readonly Dictionary<string, IHandler> _children;
        private readonly IHandler _fallback;

        public IHandler Parent { get; }

        public LayoutHandler(IHandler parent, IHandlerBuilder index, Dictionary<string, IHandlerBuilder> children, IHandlerBuilder fallback)
        {
            Parent = parent;
            _index = index?.Build(this);
            _children = children.ToDictionary(c => c.Key, c => c.Value.Build(this), StringComparer.OrdinalIgnoreCase);
            _fallback = fallback?.Build(this);
        }

        public async ValueTask<IResponse> HandleAsync(IRequest request)
        {
            var remaining = Layouting.Routing.Remaining(request);
            if (remaining.Length == 0 && _index != null)
                return await _index.HandleAsync(request);

            if (remaining.Length > 0 && _children.TryGetValue(remaining[0], out var child))
            {
                int offset = Layouting.Routing.Offset(request);
                Layouting.Routing.SetOffset(request, offset + 1);
                var response = await child.HandleAsync(request);
                Layouting.Routing.SetOffset(request, offset);
                if (response != null)
                    return response;
            }

            return _fallback == null ? null : await _fallback.HandleAsync(request);
        }

        public ValueTask PrepareAsync() => default;

        public IEnumerable<ContentElement> GetContent(IRequest request) => Enumerable.Empty<ContentElement>();
    }
}

namespace GenHTTP.Modules.Webservices
{
    using GenHTTP.Modules.Conversion.Serializers.Json;
    using GenHTTP.Modules.Layouting.Provider;

    /// <summary>
    /// Marks a method of a service as answering a request method on a path relative to the
    /// service ("" is its index); ":name" segments bind to the parameter of that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ResourceMethodAttribute : Attribute
    {
        public RequestMethod Method { get; }
        public string Path { get; }

        public ResourceMethodAttribute() : this(RequestMethod.Get, "")
        {
        }

        public ResourceMethodAttribute(RequestMethod method) : this(method, "")
        {
        }

        public ResourceMethodAttribute(string path) : this(RequestMethod.Get, path)
        {
        }

        public ResourceMethodAttribute(RequestMethod method, string path)
        {
            Method = method;
            Path = path ?? "";
        }
    }

    public static class ServiceResource
    {
        public static IHandlerBuilder From(object instance) => new ServiceBuilder(instance);
    }

    public static class LayoutServiceExtensions
    {
        public static LayoutBuilder AddService<T>(this LayoutBuilder layout, string path) where T : new()
        {
            return layout.Add(path, ServiceResource.From(new T()));
        }
    }

    internal class ServiceBuilder : IHandlerBuilder
    {
        private readonly object _instance;

        public ServiceBuilder(object instance) => _instance = instance;

        public IHandler Build(IHandler parent) => new ServiceHandler(parent, _instance);
    }

    /// <summary>
    /// Calls the service method whose method and path fit the request. Parameters come from the
    /// path, then the query string, else their default; an IRequest parameter gets the request.
    /// An IResponse is sent as it is, a builder is built, null is 204 and anything else is sent as
    /// camelCase JSON of its runtime type.
    /// </summary>
    internal class ServiceHandler : IHandler
    {
        private readonly object _instance;
        private readonly List<(ResourceMethodAttribute Route, string[] Segments, MethodInfo Method)> _routes;

        public IHandler Parent { get; }

        public ServiceHandler(IHandler parent, object instance)
        {
            Parent = parent;
            _instance = instance;
            _routes = instance.GetType().GetMethods()
                .Select(m => (Route: m.GetCustomAttribute<ResourceMethodAttribute>(), Method: m))
                .Where(r => r.Route != null)
                .Select(r => (r.Route, r.Route.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries), r.Method))
                // Literal segments win over ":name" ones, so "servers/count" comes before "servers/:id".
                .OrderByDescending(r => r.Item2.Count(s => !s.StartsWith(":")))
                .ToList();
        }

        public async ValueTask<IResponse> HandleAsync(IRequest request)
        {
            var remaining = Layouting.Routing.Remaining(request);
            var matching = _routes.Where(r => r.Segments.Length == remaining.Length
                                              && r.Segments.Zip(remaining, (t, s) => t.StartsWith(":") || string.Equals(t, s, StringComparison.OrdinalIgnoreCase)).All(x => x))
                .ToList();
            if (matching.Count == 0)
                return null;

            var method = request.Method == RequestMethod.Head ? RequestMethod.Get : request.Method;
            var route = matching.FirstOrDefault(r => r.Route.Method == method);
            if (route.Method == null)
                return request.Respond().Status(ResponseStatus.MethodNotAllowed).Build();

            var pathValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < remaining.Length; i++)
                if (route.Segments[i].StartsWith(":"))
                    pathValues[route.Segments[i].Substring(1)] = remaining[i];

            var arguments = route.Method.GetParameters().Select(p => Bind(p, request, pathValues)).ToArray();
            object result;
            try
            {
                result = route.Method.Invoke(_instance, arguments);
                if (result is Task task)
                {
                    await task;
                    result = task.GetType().GetProperty("Result")?.GetValue(task);
                }
                else if (result != null && result.GetType().IsGenericType && result.GetType().GetGenericTypeDefinition() == typeof(ValueTask<>))
                {
                    var asTask = (Task)result.GetType().GetMethod("AsTask").Invoke(result, null);
                    await asTask;
                    result = asTask.GetType().GetProperty("Result").GetValue(asTask);
                }
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            return result switch
            {
                IResponse response => response,
                IResponseBuilder builder => builder.Build(),
                null => request.Respond().Status(ResponseStatus.NoContent).Build(),
                _ => request.Respond().Content(JsonFormat.ToContent(result)).Type(new FlexibleContentType("application/json")).Build()
            };
        }

        /// <summary>
        /// Only the request object, path values and query strings are bound here. A complex
        /// parameter type gets no body deserialization: it goes through Convert, which turns a
        /// failure into 400 when a query value of that name exists, or becomes null when no such
        /// value exists. GenHTTP webservices read such parameters from the request body.
        /// </summary>
        private static object Bind(ParameterInfo parameter, IRequest request, Dictionary<string, string> pathValues)
        {
            if (typeof(IRequest).IsAssignableFrom(parameter.ParameterType))
                return request;

            if (pathValues.TryGetValue(parameter.Name, out var value) || request.Query.TryGetValue(parameter.Name, out value))
                return Convert(value, parameter);

            if (parameter.HasDefaultValue)
                return parameter.DefaultValue;
            return parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
        }

        private static object Convert(string value, ParameterInfo parameter)
        {
            var type = Nullable.GetUnderlyingType(parameter.ParameterType) ?? parameter.ParameterType;
            try
            {
                if (type == typeof(string))
                    return value;
                if (type == typeof(Guid))
                    return Guid.Parse(value);
                if (type.IsEnum)
                    return Enum.Parse(type, value, true);
                return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                throw new ProviderException(ResponseStatus.BadRequest, $"Invalid {parameter.Name}");
            }
        }

        public ValueTask PrepareAsync() => default;

        public IEnumerable<ContentElement> GetContent(IRequest request) => Enumerable.Empty<ContentElement>();
    }
}

namespace GenHTTP.Modules.Conversion.Serializers.Json
{
    using GenHTTP.Modules.Conversion.Providers.Json;

    /// <summary>
    /// How webservices write their results: camelCase JSON of the runtime type.
    /// </summary>
    public static class JsonFormat
    {
        public static IResponseContent ToContent(object value) => new JsonContent(value, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
    }
}

namespace GenHTTP.Modules.Conversion.Providers.Json
{
    public class JsonContent : IResponseContent
    {
        private readonly object _value;
        private readonly JsonSerializerOptions _options;

        public JsonContent(object value, JsonSerializerOptions options)
        {
            _value = value;
            _options = options;
        }

        public ulong? Length => null;

        public ValueTask<ulong?> CalculateChecksumAsync() => new((ulong?)null);

        public async ValueTask WriteAsync(Stream target, uint bufferSize)
        {
            await JsonSerializer.SerializeAsync(target, _value, _value?.GetType() ?? typeof(object), _options);
        }
    }
}

namespace GenHTTP.Modules.Authentication
{
    public static class RequestUserExtensions
    {
        private const string UserKey = "authentication.user";

        public static void SetUser(this IRequest request, IUser user) => request.Properties[UserKey] = user;

        /// <summary>
        /// The request's user, or null when there is none or it is not a T.
        /// </summary>
        public static T GetUser<T>(this IRequest request) where T : class, IUser
        {
            return request.Properties.TryGetValue(UserKey, out var user) ? user as T : null;
        }
    }
}

namespace GenHTTP.Modules.Basics
{
    public static class ResponseBuilderExtensions
    {
        public static IResponseBuilder Type(this IResponseBuilder builder, string contentType) => builder.Type(new FlexibleContentType(contentType));
    }
}

namespace GenHTTP.Modules.IO
{
    public static class ResponseBuilderContentExtensions
    {
        /// <summary>
        /// UTF-8 text, sent as text/plain unless a type is set after it.
        /// </summary>
        public static IResponseBuilder Content(this IResponseBuilder builder, string text)
        {
            return builder.Content(new Streaming.StreamContent(new MemoryStream(Encoding.UTF8.GetBytes(text ?? "")), null, null))
                .Type(new FlexibleContentType("text/plain; charset=utf-8"));
        }
    }

    /// <summary>
    /// A folder of files to serve.
    /// </summary>
    public class DirectoryTree
    {
        public string Root { get; }

        public DirectoryTree(string root) => Root = root;
    }

    public static class ResourceTree
    {
        public static DirectoryTree FromDirectory(string path) => new(path);
    }
}

namespace GenHTTP.Modules.IO.Streaming
{
    public class StreamContent : IResponseContent
    {
        private readonly Stream _content;
        private readonly Func<ValueTask<ulong?>> _checksum;

        public StreamContent(Stream content, ulong? length, Func<ValueTask<ulong?>> checksum)
        {
            _content = content;
            Length = length;
            _checksum = checksum;
        }

        public ulong? Length { get; }

        public ValueTask<ulong?> CalculateChecksumAsync() => _checksum?.Invoke() ?? new ValueTask<ulong?>((ulong?)null);

        /// <summary>
        /// A seekable stream is written from its start.
        /// </summary>
        public async ValueTask WriteAsync(Stream target, uint bufferSize)
        {
            if (_content.CanSeek)
                _content.Position = 0;
            await _content.CopyToAsync(target, (int)bufferSize);
        }
    }
}

namespace GenHTTP.Modules.StaticWebsites
{
    using GenHTTP.Modules.IO;

    public static class StaticWebsite
    {
        public static IHandlerBuilder From(DirectoryTree tree) => new StaticWebsiteBuilder(tree);
    }

    internal class StaticWebsiteBuilder : IHandlerBuilder
    {
        private readonly DirectoryTree _tree;

        public StaticWebsiteBuilder(DirectoryTree tree) => _tree = tree;

        public IHandler Build(IHandler parent) => new StaticWebsiteHandler(parent, _tree);
    }

    /// <summary>
    /// Serves the files of the tree by their remaining path; a folder serves its index.html.
    /// </summary>
    internal class StaticWebsiteHandler : IHandler
    {
        private static readonly Dictionary<string, string> Types = new(StringComparer.OrdinalIgnoreCase)
        {
            [".html"] = "text/html", [".htm"] = "text/html", [".css"] = "text/css", [".js"] = "text/javascript",
            [".json"] = "application/json", [".png"] = "image/png", [".jpg"] = "image/jpeg", [".svg"] = "image/svg+xml",
            [".ico"] = "image/x-icon", [".txt"] = "text/plain", [".woff2"] = "font/woff2"
        };

        private readonly DirectoryTree _tree;

        public IHandler Parent { get; }

        public StaticWebsiteHandler(IHandler parent, DirectoryTree tree)
        {
            Parent = parent;
            _tree = tree;
        }

        public ValueTask<IResponse> HandleAsync(IRequest request)
        {
            var remaining = Layouting.Routing.Remaining(request);
            if (remaining.Any(s => s == ".." || s.Contains('\\')))
                return new((IResponse)null);

            string path = Path.Combine(new[] { _tree.Root }.Concat(remaining).ToArray());
            if (Directory.Exists(path))
                path = Path.Combine(path, "index.html");
            if (!File.Exists(path))
                return new((IResponse)null);

            var response = request.Respond()
                .Content(new IO.Streaming.StreamContent(new MemoryStream(File.ReadAllBytes(path)), null, null))
                .Type(new FlexibleContentType(Types.TryGetValue(Path.GetExtension(path), out var type) ? type : "application/octet-stream"))
                .Build();
            return new(response);
        }

        public ValueTask PrepareAsync() => default;

        public IEnumerable<ContentElement> GetContent(IRequest request) => Enumerable.Empty<ContentElement>();
    }
}

namespace GenHTTP.Modules.Security
{
    public static class CorsPolicy
    {
        /// <summary>
        /// Any origin, method and header; preflight requests are answered here.
        /// </summary>
        public static IConcernBuilder Permissive() => new CorsConcernBuilder();
    }

    public static class SecureUpgradeExtensions
    {
        public static IServerHost SecureUpgrade(this IServerHost host, Api.Infrastructure.SecureUpgrade mode)
        {
            host.SecureUpgradeMode = mode;
            return host;
        }
    }

    internal class CorsConcernBuilder : IConcernBuilder
    {
        public IConcern Build(IHandler parent, Func<IHandler, IHandler> contentFactory) => new CorsConcern(parent, contentFactory);
    }

    internal class CorsConcern : IConcern
    {
        public IHandler Parent { get; }
        public IHandler Content { get; }

        public CorsConcern(IHandler parent, Func<IHandler, IHandler> contentFactory)
        {
            Parent = parent;
            Content = contentFactory(this);
        }

        public async ValueTask<IResponse> HandleAsync(IRequest request)
        {
            if (request.Method == RequestMethod.Options)
            {
                return request.Respond().Status(ResponseStatus.NoContent)
                    .Header("Access-Control-Allow-Origin", "*")
                    .Header("Access-Control-Allow-Methods", "GET, HEAD, POST, PUT, DELETE, OPTIONS")
                    .Header("Access-Control-Allow-Headers", request.Headers.TryGetValue("Access-Control-Request-Headers", out var headers) ? headers : "*")
                    .Header("Access-Control-Max-Age", "86400")
                    .Build();
            }

            var response = await Content.HandleAsync(request);
            if (response != null)
                response.Headers["Access-Control-Allow-Origin"] = "*";
            return response;
        }

        public ValueTask PrepareAsync() => Content.PrepareAsync();

        public IEnumerable<ContentElement> GetContent(IRequest request) => Content.GetContent(request);
    }
}

namespace GenHTTP.Modules.Compression
{
    using GenHTTP.Modules.Compression.Providers;

    public static class CompressedContent
    {
        /// <summary>
        /// This starts with no algorithms, so nothing is compressed until one is added. GenHTTP's
        /// Default() comes with gzip and Brotli already registered.
        /// </summary>
        public static CompressionConcernBuilder Default() => new();
    }

    public static class CompressionHostExtensions
    {
        public static IServerHost Compression(this IServerHost host, CompressionConcernBuilder compression) => host.Add(compression);
    }

    public class CompressionConcernBuilder : IConcernBuilder
    {
        private readonly List<ICompressionAlgorithm> _algorithms = new();

        public CompressionConcernBuilder Add(ICompressionAlgorithm algorithm)
        {
            _algorithms.Add(algorithm);
            return this;
        }

        public IConcern Build(IHandler parent, Func<IHandler, IHandler> contentFactory) => new CompressionConcern(parent, contentFactory, _algorithms);
    }

    /// <summary>
    /// Compresses a response's content with the highest-priority algorithm the client accepts.
    /// </summary>
    internal class CompressionConcern : IConcern
    {
        private readonly List<ICompressionAlgorithm> _algorithms;

        public IHandler Parent { get; }
        public IHandler Content { get; }

        public CompressionConcern(IHandler parent, Func<IHandler, IHandler> contentFactory, List<ICompressionAlgorithm> algorithms)
        {
            Parent = parent;
            Content = contentFactory(this);
            _algorithms = algorithms.OrderByDescending(a => a.Priority).ToList();
        }

        public async ValueTask<IResponse> HandleAsync(IRequest request)
        {
            var response = await Content.HandleAsync(request);
            if (response?.Content == null || response.Headers.ContainsKey("Content-Encoding")
                || !request.Headers.TryGetValue("Accept-Encoding", out var accepted))
                return response;

            var acceptedNames = accepted.Split(',').Select(a => a.Split(';')[0].Trim());
            var algorithm = _algorithms.FirstOrDefault(a => acceptedNames.Contains(a.Name, StringComparer.OrdinalIgnoreCase));
            if (algorithm != null && response is IResponseBuilder builder)
                builder.Content(algorithm.Compress(response.Content, CompressionLevel.Fastest)).Header("Content-Encoding", algorithm.Name);
            return response;
        }

        public ValueTask PrepareAsync() => Content.PrepareAsync();

        public IEnumerable<ContentElement> GetContent(IRequest request) => Content.GetContent(request);
    }
}

namespace GenHTTP.Modules.Compression.Providers
{
    /// <summary>
    /// Content compressed while it is written, through the stream the wrapper makes.
    /// </summary>
    public class CompressedResponseContent : IResponseContent
    {
        private readonly IResponseContent _content;
        private readonly Func<Stream, Stream> _wrap;

        public CompressedResponseContent(IResponseContent content, Func<Stream, Stream> wrap)
        {
            _content = content;
            _wrap = wrap;
        }

        public ulong? Length => null;

        public ValueTask<ulong?> CalculateChecksumAsync() => _content.CalculateChecksumAsync();

        public async ValueTask WriteAsync(Stream target, uint bufferSize)
        {
            using var compressed = _wrap(new KeepOpenStream(target));
            await _content.WriteAsync(compressed, bufferSize);
        }

        /// <summary>
        /// Passes writes on and leaves the target open when the compressing stream is closed.
        /// </summary>
        private class KeepOpenStream : Stream
        {
            private readonly Stream _target;

            public KeepOpenStream(Stream target) => _target = target;

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() => _target.Flush();
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => _target.Write(buffer, offset, count);
        }
    }
}
