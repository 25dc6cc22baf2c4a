// Stand-in for the outside services the program calls (public IP lookup, player profiles and
// heads, the latest build and its download, usage data). One small HTTP server that answers from
// the files in its data folder and from what it is sent:
//   GET  /ip                     the caller's address as this server sees it
//   GET  /players/<name or uuid> the profile from players.json ({"uuid","username"}), else 404
//   GET  /heads/<name or uuid>   heads/<uuid>.png of that player, else 404
//   GET  /builds/latest          builds/latest.json with the size and SHA-256 of its build file
//   GET  /builds/<identifier>    builds/<identifier>.zip
//   POST /telemetry              stores the JSON body in telemetry.jsonl
//   GET  /telemetry              the stored bodies as a JSON array
// Start: mono Backend.exe [port] [data folder]   (defaults: 8780 and the data folder beside it)
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Backend;

public static class BackendStandIn
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8780;
        string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        Start(port, data);
        Console.WriteLine($"Backend stand-in on http://127.0.0.1:{port}/ with data in {data}");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Serves on 127.0.0.1 until the listener is stopped.
    /// </summary>
    public static HttpListener Start(int port, string dataFolder)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Task.Run(() =>
        {
            while (listener.IsListening)
            {
                try
                {
                    var context = listener.GetContext();
                    Task.Run(() => Answer(context, dataFolder));
                }
                catch (Exception)
                {
                    return; // stopped
                }
            }
        });
        return listener;
    }

    private static void Answer(HttpListenerContext context, string data)
    {
        var request = context.Request;
        var segments = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        try
        {
            switch (segments[0])
            {
                case "ip" when segments.Length == 1:
                    Send(context, "text/plain", Encoding.UTF8.GetBytes(request.RemoteEndPoint.Address.ToString()));
                    break;
                case "players" when segments.Length == 2 && FindPlayer(data, segments[1]) is { } player:
                    Send(context, "application/json", Encoding.UTF8.GetBytes(player.ToString()));
                    break;
                case "heads" when segments.Length == 2 && FindPlayer(data, segments[1]) is { } player
                                                       && File.Exists(Path.Combine(data, "heads", player["uuid"] + ".png")):
                    Send(context, "image/png", File.ReadAllBytes(Path.Combine(data, "heads", player["uuid"] + ".png")));
                    break;
                case "builds" when segments.Length == 2 && segments[1] == "latest":
                    var build = JObject.Parse(File.ReadAllText(Path.Combine(data, "builds", "latest.json")));
                    byte[] file = File.ReadAllBytes(Path.Combine(data, "builds", build["identifier"] + ".zip"));
                    using (var sha = SHA256.Create())
                        build["checksum"] = BitConverter.ToString(sha.ComputeHash(file)).Replace("-", "").ToLowerInvariant();
                    build["size"] = file.Length;
                    Send(context, "application/json", Encoding.UTF8.GetBytes(build.ToString()));
                    break;
                case "builds" when segments.Length == 2 && File.Exists(Path.Combine(data, "builds", Path.GetFileName(segments[1]) + ".zip")):
                    Send(context, "application/zip", File.ReadAllBytes(Path.Combine(data, "builds", Path.GetFileName(segments[1]) + ".zip")));
                    break;
                case "telemetry" when request.HttpMethod == "POST":
                    string body = new StreamReader(request.InputStream).ReadToEnd();
                    string line = JToken.Parse(body).ToString(Formatting.None) + "\n";
                    lock (typeof(BackendStandIn))
                        File.AppendAllText(Path.Combine(data, "telemetry.jsonl"), line);
                    Send(context, "text/plain", new byte[0], 204);
                    break;
                case "telemetry":
                    string stored = Path.Combine(data, "telemetry.jsonl");
                    var reports = File.Exists(stored) ? File.ReadAllLines(stored).Select(JToken.Parse) : Enumerable.Empty<JToken>();
                    Send(context, "application/json", Encoding.UTF8.GetBytes(new JArray(reports).ToString()));
                    break;
                default:
                    Send(context, "text/plain", Encoding.UTF8.GetBytes("Not found"), 404);
                    break;
            }
        }
        catch (Exception ex)
        {
            Send(context, "text/plain", Encoding.UTF8.GetBytes(ex.Message), 500);
        }
    }

    private static JObject FindPlayer(string data, string nameOrUuid)
    {
        return JArray.Parse(File.ReadAllText(Path.Combine(data, "players.json"))).OfType<JObject>()
            .FirstOrDefault(p => string.Equals((string)p["username"], nameOrUuid, StringComparison.OrdinalIgnoreCase)
                                 || string.Equals((string)p["uuid"], nameOrUuid, StringComparison.OrdinalIgnoreCase));
    }

    private static void Send(HttpListenerContext context, string type, byte[] body, int status = 200)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = type;
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }
}
