/*
 * Keeps a live table of tracked servers and posts an aggregate usage report to
 * UrlLibrary.TelemetryApi after every add, remove or status change. The three public methods
 * update a shared concurrent dictionary, then all call Send, which snapshots the dictionary and
 * posts the report without waiting for the result. Calls can arrive in any order.
 */
using AppGlobals;
using Core;
using Core.Servers;
using Logging;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text;

namespace Telemetry
{
    /// <summary>
    /// Sends usage data (how many servers of which type, how many online) to UrlLibrary.TelemetryApi
    /// each time it changes. Sending happens in the background and never throws into the caller.
    /// </summary>
    public class BStats
    {
        /// <summary>
        /// Shared by all instances and reused for every post. The 15-second timeout turns a hanging
        /// endpoint into a faulted task, which the continuation below logs.
        /// </summary>
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// Keyed by server Guid, so adding a Guid that is already tracked replaces its entry
        /// instead of counting it twice.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TrackedServer> _servers = new();

        public void IncrementServerCount(ServerDetails serverDetails, long sizeInMegabytes)
        {
            // A server without a type is grouped under "unknown" in serverTypes.
            _servers[serverDetails.Guid] = new TrackedServer(serverDetails.ServerType?.Name ?? "unknown", sizeInMegabytes, serverDetails.Status);
            Send("serverAdded");
        }

        public void DecreaseServerCount(Guid guid)
        {
            // Removing a Guid that isn't tracked changes nothing, but a report is still sent.
            _servers.TryRemove(guid, out _);
            Send("serverRemoved");
        }

        public void ReportServerStatus(ServerInfo info)
        {
            // A status for an untracked server is dropped; the report still goes out with the
            // unchanged table.
            if (_servers.TryGetValue(info.Guid, out var server))
                server.Status = info.Status;
            Send("serverStatus");
        }

        private void Send(string reason)
        {
            try
            {
                // One snapshot feeds every aggregate, so the total, online count, type groups and
                // disk sum describe the same set even while other threads change the table. For
                // types A, A, B the report holds servers 3 and serverTypes {A: 2, B: 1}.
                var servers = _servers.Values.ToList();
                var report = new
                {
                    serverUuid = Globals.McssSettings.ServerTelemetryGuid,
                    reason,
                    version = Globals.GetVersion(),
                    servers = servers.Count,
                    onlineServers = servers.Count(s => s.Status == ServerStatus.Online),
                    serverTypes = servers.GroupBy(s => s.Type).ToDictionary(g => g.Key, g => g.Count()),
                    diskUsageInMegabytes = servers.Sum(s => s.SizeInMegabytes)
                };
                var content = new StringContent(JsonConvert.SerializeObject(report), Encoding.UTF8, "application/json");
                // The post is not awaited, so the caller returns at once. Errors in the request
                // are logged by the continuation, and errors while building the report are logged
                // by the catch below.
                Http.PostAsync(UrlLibrary.TelemetryApi, content).ContinueWith(t =>
                {
                    if (t.IsFaulted)
                        Logger.Warn("Failed to send telemetry: " + t.Exception?.GetBaseException().Message, nameof(BStats));
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to send telemetry.", nameof(BStats));
            }
        }

        private class TrackedServer
        {
            public string Type { get; }
            public long SizeInMegabytes { get; }
            public ServerStatus Status { get; set; }

            public TrackedServer(string type, long sizeInMegabytes, ServerStatus status)
            {
                Type = type;
                SizeInMegabytes = sizeInMegabytes;
                Status = status;
            }
        }
    }
}
