// Stand-in for the GenHTTP web framework (see Api.cs). This file: the engine, one TcpListener per
// binding, HTTP/1.1 read and written by hand, inside an SslStream when the binding has a
// certificate. One request per connection.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Engine
{
    public static class Host
    {
        public static IServerHost Create() => new ServerHost();
    }

    internal class ServerHost : IServerHost, IHandler
    {
        private readonly List<IConcernBuilder> _concerns = new();
        private readonly List<(IPAddress Address, ushort Port, X509Certificate2 Certificate)> _bindings = new();
        private readonly List<TcpListener> _listeners = new();
        private IHandlerBuilder _handlerBuilder;
        private IHandler _root;

        public object Instance { get; private set; }

        public SecureUpgrade SecureUpgradeMode { get; set; }

        public IHandler Parent => null;

        public IServerHost Handler(IHandlerBuilder handler)
        {
            _handlerBuilder = handler;
            return this;
        }

        public IServerHost Add(IConcernBuilder concern)
        {
            _concerns.Add(concern);
            return this;
        }

        public IServerHost Bind(IPAddress address, ushort port) => Bind(address, port, null);

        public IServerHost Bind(IPAddress address, ushort port, X509Certificate2 certificate)
        {
            _bindings.Add((address, port, certificate));
            return this;
        }

        public IServerHost Start()
        {
            _root = Concerns.Chain(this, _concerns, p => _handlerBuilder.Build(p));
            try
            {
                foreach (var binding in _bindings)
                {
                    var listener = new TcpListener(binding.Address, binding.Port);
                    listener.Start();
                    _listeners.Add(listener);
                    Task.Run(() => AcceptAsync(listener, binding.Certificate, binding.Port));
                }
            }
            catch (Exception)
            {
                Stop();
                throw;
            }

            Instance = this;
            return this;
        }

        /// <summary>
        /// Closes every listener, which frees the ports.
        /// </summary>
        public IServerHost Stop()
        {
            _listeners.ForEach(l => l.Stop());
            _listeners.Clear();
            Instance = null;
            return this;
        }

        public ValueTask PrepareAsync() => default;

        public IEnumerable<ContentElement> GetContent(IRequest request) => Enumerable.Empty<ContentElement>();

        public ValueTask<IResponse> HandleAsync(IRequest request) => _root.HandleAsync(request);

        private async Task AcceptAsync(TcpListener listener, X509Certificate2 certificate, ushort port)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return; // stopped
                }

                _ = Task.Run(() => ServeAsync(client, certificate, port));
            }
        }

        /// <summary>
        /// Each connection serves exactly one request and is closed after the response, which is
        /// sent with Connection: close. GenHTTP itself keeps HTTP/1.1 connections alive for further
        /// requests.
        /// </summary>
        private async Task ServeAsync(TcpClient client, X509Certificate2 certificate, ushort port)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (certificate != null)
                    {
                        var ssl = new SslStream(stream, false);
                        await ssl.AuthenticateAsServerAsync(certificate).ConfigureAwait(false);
                        stream = ssl;
                    }

                    var request = await HttpRequest.ReadAsync(stream, certificate != null).ConfigureAwait(false);
                    if (request == null)
                        return;

                    IResponse response;
                    try
                    {
                        response = SecureUpgradeFor(request)
                                   ?? await HandleAsync(request).ConfigureAwait(false)
                                   ?? request.Respond().Status(ResponseStatus.NotFound).Build();
                    }
                    catch (ProviderException e)
                    {
                        response = request.Respond().Status((int)e.Status, e.Message).Build();
                    }
                    catch (Exception)
                    {
                        response = request.Respond().Status(ResponseStatus.InternalServerError).Build();
                    }

                    await WriteAsync(stream, response, request.Method == RequestMethod.Head).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // The client went away or spoke something other than HTTP.
                }
            }
        }

        private IResponse SecureUpgradeFor(HttpRequest request)
        {
            var secure = _bindings.FirstOrDefault(b => b.Certificate != null);
            // Only Allow mode, and only with an Upgrade-Insecure-Requests: 1 header, redirects
            // here, so Force behaves like None in this stub. In GenHTTP, Force redirects every
            // plain request to the secure endpoint.
            if (SecureUpgradeMode != SecureUpgrade.Allow || request.IsSecure || secure.Certificate == null
                || !request.Headers.TryGetValue("Upgrade-Insecure-Requests", out var upgrade) || upgrade != "1")
                return null;

            string host = request.Headers.TryGetValue("Host", out var h) ? h.Split(':')[0] : "localhost";
            return request.Respond().Status(ResponseStatus.MovedPermanently)
                .Header("Location", $"https://{host}:{secure.Port}{request.RawTarget}").Build();
        }

        /// <summary>
        /// The whole body is buffered into memory so that a Content-Length can be sent. GenHTTP
        /// instead streams content of unknown length with chunked transfer encoding.
        /// </summary>
        private static async Task WriteAsync(Stream stream, IResponse response, bool headOnly)
        {
            var body = new MemoryStream();
            if (response.Content != null)
                await response.Content.WriteAsync(body, 8192).ConfigureAwait(false);

            var head = new StringBuilder();
            head.Append($"HTTP/1.1 {response.Status} {response.Reason}\r\n");
            if (response.ContentType != null)
                head.Append($"Content-Type: {response.ContentType}\r\n");
            foreach (var header in response.Headers)
                head.Append($"{header.Key}: {header.Value}\r\n");
            head.Append($"Content-Length: {body.Length}\r\nConnection: close\r\n\r\n");

            byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
            await stream.WriteAsync(headBytes, 0, headBytes.Length).ConfigureAwait(false);
            if (!headOnly)
                await stream.WriteAsync(body.GetBuffer(), 0, (int)body.Length).ConfigureAwait(false);
            await stream.FlushAsync().ConfigureAwait(false);
        }
    }

    internal class HttpRequest : IRequest
    {
        public RequestMethod Method { get; private set; }
        public string Path { get; private set; }
        public string RawTarget { get; private set; }
        public IReadOnlyDictionary<string, string> Query { get; private set; }
        public IReadOnlyDictionary<string, string> Headers { get; private set; }
        public Stream Content { get; private set; }
        public bool IsSecure { get; private set; }
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IResponseBuilder Respond() => new ResponseBuilder();

        /// <summary>
        /// Reads the request line, the headers and a body of Content-Length bytes; null when the
        /// connection closed first.
        /// </summary>
        public static async Task<HttpRequest> ReadAsync(Stream stream, bool isSecure)
        {
            string requestLine = await ReadLineAsync(stream).ConfigureAwait(false);
            if (string.IsNullOrEmpty(requestLine))
                return null;

            var parts = requestLine.Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string line;
            while (!string.IsNullOrEmpty(line = await ReadLineAsync(stream).ConfigureAwait(false)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }

            var body = new MemoryStream();
            if (headers.TryGetValue("Content-Length", out var length) && long.TryParse(length, out long remaining))
            {
                var buffer = new byte[8192];
                while (remaining > 0)
                {
                    int read = await stream.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, remaining)).ConfigureAwait(false);
                    if (read == 0)
                        break;
                    body.Write(buffer, 0, read);
                    remaining -= read;
                }
            }
            body.Position = 0;

            string target = parts.Length > 1 ? parts[1] : "/";
            int queryStart = target.IndexOf('?');
            return new HttpRequest
            {
                Method = (RequestMethod)Enum.Parse(typeof(RequestMethod), parts[0], true),
                RawTarget = target,
                Path = Uri.UnescapeDataString(queryStart < 0 ? target : target.Substring(0, queryStart)),
                Query = ParseQuery(queryStart < 0 ? "" : target.Substring(queryStart + 1)),
                Headers = headers,
                Content = body,
                IsSecure = isSecure
            };
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = Unescape(equals < 0 ? pair : pair.Substring(0, equals));
                values[key] = equals < 0 ? "" : Unescape(pair.Substring(equals + 1));
            }
            return values;
        }

        private static string Unescape(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));

        private static async Task<string> ReadLineAsync(Stream stream)
        {
            var line = new List<byte>();
            var one = new byte[1];
            while (await stream.ReadAsync(one, 0, 1).ConfigureAwait(false) == 1)
            {
                if (one[0] == '\n')
                    return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
                line.Add(one[0]);
            }
            return line.Count == 0 ? null : Encoding.UTF8.GetString(line.ToArray());
        }
    }

    internal class ResponseBuilder : IResponseBuilder, IResponse
    {
        private static readonly Dictionary<int, string> Reasons = new()
        {
            [200] = "OK", [201] = "Created", [204] = "No Content", [301] = "Moved Permanently", [400] = "Bad Request",
            [401] = "Unauthorized", [403] = "Forbidden", [404] = "Not Found", [405] = "Method Not Allowed",
            [409] = "Conflict", [500] = "Internal Server Error"
        };

        int IResponse.Status => _status;
        public string Reason { get; private set; } = "OK";
        public string ContentType { get; private set; }
        public IResponseContent Content { get; private set; }
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private int _status = 200;

        public IResponseBuilder Status(ResponseStatus status) => Status((int)status, Reasons.TryGetValue((int)status, out var r) ? r : status.ToString());

        public IResponseBuilder Status(int code, string reason)
        {
            _status = code;
            // A reason phrase is one line.
            Reason = (reason ?? "").Replace("\r", " ").Replace("\n", " ");
            return this;
        }

        IResponseBuilder IResponseBuilder.Content(IResponseContent content)
        {
            Content = content;
            return this;
        }

        public IResponseBuilder Type(FlexibleContentType contentType)
        {
            ContentType = contentType.RawType;
            return this;
        }

        public IResponseBuilder Header(string name, string value)
        {
            Headers[name] = value;
            return this;
        }

        public IResponse Build() => this;
    }
}
