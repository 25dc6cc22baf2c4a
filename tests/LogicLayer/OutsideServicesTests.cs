/*
 * Exercises the program's outbound HTTP calls against a local HttpListener that serves files from
 * a temporary data folder. Those calls are the public IP lookup, player profile and head
 * downloads, update checks and downloads, and telemetry. The constructor fills that folder, starts
 * the listener, and points UrlLibrary's static backend and telemetry addresses at it. Dispose
 * stops the listener and deletes the changelog an applied update leaves behind. The calls finish
 * in the background, so the tests poll with GameServerFolder.WaitFor.
 */
using AppGlobals;
using Core;
using Core.ServerAssets.ServerObjects;
using Core.Servers;
using Core.Update;
using LogicLayer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Tests;

/// <summary>
/// The program's calls to the outside services, answered by the backend stand-in.
/// </summary>
[Collection("Globals")]
public sealed class OutsideServicesTests : IDisposable
{
    /// <summary>
    /// The only player the backend knows; players.json and the head file name both use this id, so
    /// profile and head lookups agree.
    /// </summary>
    private const string SteveUuid = "8667ba71-b85a-4004-af54-457a9734eed7";
    private readonly string _data = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));
    private readonly int _port = GameServerFolder.FreePort();
    private readonly HttpListener _backend;

    public OutsideServicesTests()
    {
        ProgramFolder.Reset();
        Directory.CreateDirectory(Path.Combine(_data, "heads"));
        Directory.CreateDirectory(Path.Combine(_data, "builds"));
        File.WriteAllText(Path.Combine(_data, "players.json"), $"[{{\"uuid\":\"{SteveUuid}\",\"username\":\"Steve\"}}]");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avatar.png"), Path.Combine(_data, "heads", SteveUuid + ".png"));
        // next.zip holds one entry, CHANGELOG-next.txt containing "next", which the update test
        // expects in Globals.PathMcss after the next start.
        using (var build = ZipFile.Open(Path.Combine(_data, "builds", "next.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(build.CreateEntry("CHANGELOG-next.txt").Open()))
                writer.Write("next");
        // Advertising 999.0.0 makes the served build newer than the running one, so a fresh
        // Updater reports Outdated.
        SetLatestVersion("999.0.0");
        _backend = Backend.BackendStandIn.Start(_port, _data);
        UrlLibrary.BackendApi = $"http://127.0.0.1:{_port}";
        UrlLibrary.TelemetryApi = $"http://127.0.0.1:{_port}/telemetry";
    }

    public void Dispose()
    {
        _backend.Stop();
        File.Delete(Path.Combine(Globals.PathMcss, "CHANGELOG-next.txt"));
    }

    /// <summary>
    /// Rewriting latest.json changes the version the backend advertises for build "next" without
    /// touching the zip.
    /// </summary>
    private void SetLatestVersion(string version) =>
        File.WriteAllText(Path.Combine(_data, "builds", "latest.json"), $"{{\"identifier\":\"next\",\"version\":\"{version}\",\"rev\":1}}");

    [Fact]
    public void ThePublicIpIsTheOneTheBackendSawAndAFailedLookupSaysSo()
    {
        var mcss = new Mcss();
        GameServerFolder.WaitFor(() => mcss.GetPublicIp() == "127.0.0.1");
        Assert.Equal("127.0.0.1:25565", mcss.GetIpOfServer(Guid.Empty, 25565));

        // With the backend URL moved off the listener, RebuildIpCache's lookup fails and
        // GetPublicIp returns the fixed text "<failed to fetch ip>".
        UrlLibrary.BackendApi = "http://127.0.0.1:9";
        mcss.Cache.RebuildIpCache();
        GameServerFolder.WaitFor(() => mcss.GetPublicIp() == "<failed to fetch ip>");
    }

    [Fact]
    public void PlayerProfilesAndHeadsAreDownloadedAndCachedAndUnknownNamesFail()
    {
        var cache = new CacheHandler();
        Player downloaded = null;
        PlayerHeadInfo head = null;
        string failed = null;
        cache.DownloadPlayerInfoCompleted += (player, _) => downloaded = player;
        cache.DownloadPlayerHeadCompleted += (info, _) => head = info;
        cache.DownloadPlayerInfoFailed += (message, name, _) => failed = name;

        // A lowercase "steve" still resolves to the stored profile, and the result is cached so
        // GetPlayer("Steve") later finds it.
        cache.DownloadPlayerInfo("steve", Guid.NewGuid());
        GameServerFolder.WaitFor(() => downloaded != null);
        Assert.Equal(SteveUuid, downloaded.Uuid);
        GameServerFolder.WaitFor(() => cache.GetPlayer("Steve").Uuid == SteveUuid);

        cache.DownloadPlayerHead(downloaded, Guid.NewGuid());
        GameServerFolder.WaitFor(() => head != null);
        Assert.StartsWith(Globals.PathPlayerHeadsCache, head.ImagePath);
        Assert.Equal(File.ReadAllBytes(Path.Combine(_data, "heads", SteveUuid + ".png")), File.ReadAllBytes(head.ImagePath));
        Assert.Equal(head.ImagePath, cache.GetPathToPlayerAvatar(downloaded));

        // A name missing from players.json raises DownloadPlayerInfoFailed carrying that name.
        cache.DownloadPlayerInfo("Nobody", Guid.NewGuid());
        GameServerFolder.WaitFor(() => failed == "Nobody");
    }

    [Fact]
    public void ANewerBuildIsReportedDownloadedAndAppliedOnTheNextStart()
    {
        var updater = new Updater();
        GameServerFolder.WaitFor(() => updater.GetComponentStatus() == ComponentStatus.Outdated);
        string completed = null;
        updater.DownloadCompleted += version => completed = version;
        updater.DownloadLatestVersion();
        GameServerFolder.WaitFor(() => completed == "999.0.0");
        // A finished download leaves the updater at RestartRequired; the next Mcss applies the
        // staged build, sets WasPreviouslyUpdated and extracts the changelog.
        Assert.Equal(ComponentStatus.RestartRequired, updater.IsUpToDate());

        Assert.True(new Mcss().WasPreviouslyUpdated);
        Assert.Equal("next", File.ReadAllText(Path.Combine(Globals.PathMcss, "CHANGELOG-next.txt")));

        // Advertising the running base version and deleting the cached update info forces a fresh
        // check that finds nothing newer.
        SetLatestVersion(Globals.GetBaseVersion());
        File.Delete(Globals.FileCacheUpdates);
        var current = new Updater();
        GameServerFolder.WaitFor(() => current.GetComponentStatus() == ComponentStatus.UpToDate);
    }

    [Fact]
    public void ABuildWithoutItsChecksumIsNotStaged()
    {
        long size = new FileInfo(Path.Combine(_data, "builds", "next.zip")).Length;
        Directory.CreateDirectory(Globals.PathCache);
        // The cached BuildInfo has the real zip size but a checksum that does not belong to
        // next.zip, so the download raises DownloadFailed and nothing is staged for the next
        // start.
        File.WriteAllText(Globals.FileCacheUpdates, JsonConvert.SerializeObject(new BuildInfo("next", "999.0.0", 1, (int)size, "00", DateTimeOffset.UtcNow.ToUnixTimeSeconds())));
        var updater = new Updater();
        string failure = null;
        updater.DownloadFailed += message => failure = message;

        updater.DownloadLatestVersion();
        GameServerFolder.WaitFor(() => failure != null);
        Assert.NotEqual(ComponentStatus.RestartRequired, updater.GetComponentStatus());
        Assert.False(new Mcss().WasPreviouslyUpdated);
    }

    [Fact]
    public void ServerCountAndStatusReportsReachTheTelemetryService()
    {
        var mcss = new Mcss();
        var server = ProgramFolder.CreateServer(mcss.ServerManager, "alpha", GameServerFolder.FreePort());
        server.Start();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Online);

        using var client = new HttpClient();
        GameServerFolder.WaitFor(() =>
        {
            var reports = JArray.Parse(client.GetStringAsync($"http://127.0.0.1:{_port}/telemetry").Result);
            // Both reports must arrive: serverAdded with a server count of 1, and serverStatus
            // with 1 online server.
            return reports.Any(r => (string)r["reason"] == "serverAdded" && (int)r["servers"] == 1)
                   && reports.Any(r => (string)r["reason"] == "serverStatus" && (int)r["onlineServers"] == 1);
        });
        server.Kill();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Offline);
    }
}
