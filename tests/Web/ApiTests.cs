/*
 * xUnit builds a new ApiTests for every test, so each test gets its own WebHost in a fresh program
 * folder, a server "alpha" on a free port and an admin API key from signing in. Tests drive the v1
 * and v2 routes through Call, which sends the admin key unless another is given, asserts the
 * status code and parses the JSON reply. They then check the effect on the live server object, its
 * console or the saved config files. Dispose kills the server and waits for Offline before it
 * shuts the host down.
 */
using Core;
using Core.Security;
using Core.Servers;
using Core.WebApi;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Tests;

[Collection("Globals")]
public sealed class ApiTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so the host and its program folder exist
    /// before the server is created in it.
    /// </summary>
    private readonly WebHost _host = new();
    private readonly IServer _server;
    private readonly string _admin;

    public ApiTests()
    {
        _server = ProgramFolder.CreateServer(_host.Logic.ServerManager, "alpha", GameServerFolder.FreePort());
        _admin = (string)_host.SignIn()["apiKey"];
    }

    public void Dispose()
    {
        // The server is killed and seen Offline before the host is disposed, so the game process
        // does not outlive the test.
        _server.Kill();
        GameServerFolder.WaitFor(() => _server.Status == ServerStatus.Offline);
        _host.Dispose();
    }

    private string Server => $"api/v2/servers/{_server.Guid}";

    /// <summary>
    /// Every request carries the admin key unless key is set; expected defaults to 200 OK.
    /// </summary>
    private JToken Call(HttpMethod method, string path, object body = null, HttpStatusCode expected = HttpStatusCode.OK, string key = null)
    {
        var response = _host.Send(method, path, key ?? _admin, body);
        // The failure message names the method, path, numeric code and reason phrase, so a failed
        // assert shows which call went wrong.
        Assert.True(expected == response.StatusCode, $"{method} {path}: {(int)response.StatusCode} {response.ReasonPhrase}");
        string content = response.Content.ReadAsStringAsync().Result;
        // An empty body yields null instead of a parse error; callers index the result only on
        // routes that answer with JSON.
        return content.Length == 0 ? null : JToken.Parse(content);
    }

    /// <summary>
    /// The Start action only starts the server; polling Status until Online keeps later commands
    /// from reaching a server that is still booting.
    /// </summary>
    private void StartServer()
    {
        Call(HttpMethod.Post, $"{Server}/execute/action", new { action = "Start" });
        GameServerFolder.WaitFor(() => _server.Status == ServerStatus.Online);
    }

    [Fact]
    public void ServerRoutesListCountShowEditAndReportStats()
    {
        Assert.Equal("v2", (string)Call(HttpMethod.Get, "api/v2")["mcssApiVersion"]);
        var list = Call(HttpMethod.Get, "api/v2/servers");
        Assert.Equal("alpha", (string)list.Single()["name"]);
        // With filter=2 the single entry comes back without a name, while the count route with the
        // same filter still counts the server.
        Assert.Null(Call(HttpMethod.Get, "api/v2/servers?filter=2").Single()["name"]);
        Assert.Equal(1, (int)Call(HttpMethod.Get, "api/v2/servers/count?filter=2")["count"]);
        Assert.Equal(1, (int)Call(HttpMethod.Get, $"api/v2/servers/count?filter=3&serverTypeId={ServerType.DefaultServerType.ServerTypeGuid}")["count"]);
        // filter=3 needs a serverTypeId; without one the count route answers 400.
        Call(HttpMethod.Get, "api/v2/servers/count?filter=3", expected: HttpStatusCode.BadRequest);

        // keepOnline=1 arrives as a number and is read back as ServerKeepOnlineSetting.Aggressive;
        // the new name must also reach the server's config file on disk.
        var edited = Call(HttpMethod.Put, Server, new { name = "renamed", javaAllocatedMemory = 512, keepOnline = 1 });
        Assert.Equal(("renamed", 512), ((string)edited["name"], (int)edited["javaAllocatedMemory"]));
        Assert.Equal(ServerKeepOnlineSetting.Aggressive, _server.KeepOnline);
        Assert.Contains("\"renamed\"", File.ReadAllText(_server.PathConfig));
        Assert.Equal(_server.Guid.ToString(), (string)Call(HttpMethod.Get, Server)["serverId"]);

        StartServer();
        // Memory statistics fill in only after the server has been running a while, so the stats
        // route is read once MemoryUsed is set.
        GameServerFolder.WaitFor(() => _server.Statistics.MemoryUsed != null);
        var stats = Call(HttpMethod.Get, $"{Server}/stats")["latest"];
        Assert.True((int)stats["memoryUsed"] > 0);
        Assert.Equal(20, (int)stats["playerLimit"]);
        // Keep-online is set back to None before Dispose kills the server and waits for it to go
        // Offline.
        _server.KeepOnline = ServerKeepOnlineSetting.None;
    }

    [Fact]
    public void ActionsCommandsAndConsoleReachTheRunningServer()
    {
        // The action 0 is refused with 400 even though the string "Start" is accepted by the same
        // route.
        Call(HttpMethod.Post, $"{Server}/execute/action", new { action = 0 }, HttpStatusCode.BadRequest);
        StartServer();
        Call(HttpMethod.Post, $"{Server}/execute/command", new { command = "list" });
        Call(HttpMethod.Post, $"{Server}/execute/commands", new { commands = new[] { "first", "second" } });
        // Both commands are sent as typed; the server's "Unknown or incomplete command: second"
        // line shows the batch ran through to its last entry.
        GameServerFolder.WaitFor(() => _server.Console.Contains("Unknown or incomplete command: second", false));

        // reversed=true puts the newest line first, so console[0] ends with "second" and
        // console[1] is the line before it.
        var console = Call(HttpMethod.Get, $"{Server}/console?amountOfLines=2&reversed=true").Select(l => (string)l).ToList();
        Assert.Equal(2, console.Count);
        Assert.EndsWith("second", console[0]);
        // Passing the current last two lines reports the console as up to date, while a last line
        // the console does not end with reports it as outdated.
        Assert.False((bool)Call(HttpMethod.Get, $"{Server}/console/outdated?secondLastLine={Uri.EscapeDataString(console[1])}&lastLine={Uri.EscapeDataString(console[0])}")["isOutdated"]);
        Assert.True((bool)Call(HttpMethod.Get, $"{Server}/console/outdated?lastLine=old")["isOutdated"]);

        var unknown = Guid.NewGuid();
        // The bulk route answers per server inside "data": 200 for the known server and 404 for
        // the random Guid, without failing the whole request.
        var results = Call(HttpMethod.Post, "api/v2/servers/execute/action", new { action = "Stop", serverIds = new[] { _server.Guid, unknown } })["data"];
        Assert.Equal(200, (int)results.Single(r => (Guid)r["serverId"] == _server.Guid)["status"]);
        Assert.Equal(404, (int)results.Single(r => (Guid)r["serverId"] == unknown)["status"]);
        GameServerFolder.WaitFor(() => _server.Status == ServerStatus.Offline);
        // The bulk commands route still answers 200 while the server is Offline.
        Call(HttpMethod.Post, "api/v2/servers/execute/commands", new { commands = new[] { "list" }, serverIds = new[] { _server.Guid } });
    }

    [Fact]
    public void BackupRoutesCreateRunListAndDeleteBackups()
    {
        // runBackupAfterCreation starts a first run at once; the folder blacklist keeps "logs" out
        // of the zip and is read back unchanged further down.
        var created = Call(HttpMethod.Post, $"{Server}/backups", new { name = "web", destination = Path.Combine(Globals.PathBackups, "web"), runBackupAfterCreation = true, compression = 1, folderBlacklist = new[] { "logs" } });
        string backup = $"{Server}/backups/{(Guid)created["backupId"]}";
        // The backup runs in the background, so the history is polled until its single entry
        // appears.
        GameServerFolder.WaitFor(() => Call(HttpMethod.Get, $"{Server}/backups/history").Count() == 1);
        Assert.Single(Directory.GetFiles(Path.Combine(Globals.PathBackups, "web"), "web_*.zip"));
        Assert.Equal("web", (string)Call(HttpMethod.Get, $"{Server}/backups").Single()["name"]);
        Assert.Empty(Call(HttpMethod.Get, $"{Server}/backups?filter=1"));

        Assert.Equal("nightly", (string)Call(HttpMethod.Put, backup, new { name = "nightly" })["name"]);
        Assert.Equal(new[] { "logs" }, Call(HttpMethod.Get, backup)["folderBlacklist"].Select(f => (string)f));
        // The default zip format shown in the settings test is "[backupname]_[unix]", stamped with
        // a time in seconds; the pause puts the second run in a later second.
        Thread.Sleep(1100);
        Call(HttpMethod.Post, backup);
        // The stats count both runs: the one started on creation and the one started by this POST.
        GameServerFolder.WaitFor(() => (int)Call(HttpMethod.Get, $"{Server}/backups/stats")["completed"] == 2);

        Call(HttpMethod.Delete, $"{Server}/backups/history");
        Assert.Empty(Call(HttpMethod.Get, $"{Server}/backups/history"));
        Call(HttpMethod.Delete, backup);
        Call(HttpMethod.Get, backup, expected: HttpStatusCode.NotFound);
        // Deleting the backup also removes it from the server's saved config.
        Assert.DoesNotContain("nightly", File.ReadAllText(_server.PathConfig));
    }

    [Fact]
    public void SchedulerRoutesCreateRunEditAndDeleteTasks()
    {
        // The server is started first, since the task's commands are sent to its console.
        StartServer();
        var created = Call(HttpMethod.Post, $"{Server}/scheduler/tasks", new { name = "say", enabled = true, playerRequirement = 0, timing = new { repeat = true, interval = 600 }, job = new { commands = new[] { "hello" } } });
        string task = $"{Server}/scheduler/tasks/{(Guid)created["taskId"]}";
        Assert.Equal(600, (int)created["timing"]["interval"]);
        // A task with no job is rejected with 400.
        Call(HttpMethod.Post, $"{Server}/scheduler/tasks", new { name = "no job" }, HttpStatusCode.BadRequest);

        Assert.Equal(1, (int)Call(HttpMethod.Get, $"{Server}/scheduler")["interval"]);
        Assert.Single(Call(HttpMethod.Get, $"{Server}/scheduler/tasks?filter=2"));
        Assert.Empty(Call(HttpMethod.Get, $"{Server}/scheduler/tasks?filter=1"));

        // The update swaps the repeating interval timing for a fixed time of day, 04:00:00, and
        // the job for a new command.
        var updated = Call(HttpMethod.Put, task, new { name = "greet", timing = new { repeat = false, timeSpan = "04:00:00" }, job = new { commands = new[] { "greetings" } } });
        Assert.Equal("04:00:00", (string)updated["timing"]["timeSpan"]);
        // A POST on the task runs it now, regardless of its timing; the server answers "greetings"
        // with an unknown-command line.
        Call(HttpMethod.Post, task);
        GameServerFolder.WaitFor(() => _server.Console.Contains("command: greetings", false));
        // The route without a server Guid lists tasks across servers and shows the renamed task.
        Assert.Equal("greet", (string)Call(HttpMethod.Get, "api/v2/scheduler/tasks").Single()["name"]);

        Call(HttpMethod.Delete, task);
        Call(HttpMethod.Get, task, expected: HttpStatusCode.NotFound);
    }

    [Fact]
    public void UserRoutesCreateEditAndDeleteUsersAndAccounts()
    {
        var bob = Call(HttpMethod.Post, "api/v2/users", new { username = "bob", password = "pw1", passwordRepeat = "pw1", enabled = true });
        string user = $"api/v2/users/{(Guid)bob["userId"]}";
        // "BOB" collides with "bob", so usernames are compared without regard to case.
        Call(HttpMethod.Post, "api/v2/users", new { username = "BOB", password = "x", passwordRepeat = "x" }, HttpStatusCode.Conflict);
        Call(HttpMethod.Post, "api/v2/users", new { username = "eve", password = "a", passwordRepeat = "b" }, HttpStatusCode.BadRequest);
        // The two users are the default admin and bob.
        Assert.Equal(2, Call(HttpMethod.Get, "api/v2/users").Count());

        string bobKey = (string)_host.SignIn("bob", "pw1")["apiKey"];
        // bob is not an admin, so listing users is forbidden, yet reading his own user works.
        Call(HttpMethod.Get, "api/v2/users", expected: HttpStatusCode.Forbidden, key: bobKey);
        Assert.Equal("bob", (string)Call(HttpMethod.Get, user, key: bobKey)["username"]);
        Assert.Equal(1, (int)Call(HttpMethod.Put, $"{user}/settings", new { panelTheme = 1, amountOfConsoleLines = 80 }, key: bobKey)["panelTheme"]);
        Assert.Equal(80, (int)Call(HttpMethod.Get, $"{user}/settings", key: bobKey)["amountOfConsoleLines"]);
        // Even the admin key may not read another user's settings; only bob's own key may.
        Call(HttpMethod.Get, $"{user}/settings", expected: HttpStatusCode.Forbidden);

        // The avatar is sent as a data URL built from avatar.png in the test output folder.
        string avatar = "data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avatar.png")));
        Guid avatarId = (Guid)Call(HttpMethod.Put, $"{user}/avatar", new { image = avatar }, key: bobKey)["avatarIdentifier"];
        Assert.True(File.Exists(FileHandlerPath(avatarId)));

        // Changing the password needs the current one; a wrong one gives 401 and leaves the old
        // password in place.
        Call(HttpMethod.Put, $"{user}/account", new { password = "wrong", newPassword = "pw2", newPasswordRepeat = "pw2" }, HttpStatusCode.Unauthorized, bobKey);
        Call(HttpMethod.Put, $"{user}/account", new { password = "pw1", newPassword = "pw2", newPasswordRepeat = "pw2" }, key: bobKey);
        Assert.True(Auth.Authenticate("bob", "pw2"));

        Call(HttpMethod.Put, user, new { enabled = false });
        // The raw client is used because SignIn asserts 200 and a disabled user must be refused
        // with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, _host.Client.PostAsync("auth", WebHost.Json(new { username = "bob", password = "pw2" })).Result.StatusCode);
        Call(HttpMethod.Delete, user);
        Call(HttpMethod.Get, user, expected: HttpStatusCode.NotFound);
        // Deleting the user also removes him from the saved config.
        Assert.DoesNotContain("\"bob\"", File.ReadAllText(Globals.FileMcssConfig));
    }

    [Fact]
    public void TheLastAdminDeletingItsAccountBringsBackTheDefaultAdmin()
    {
        // root is made admin first, so deleting the default admin still leaves an admin to sign
        // in.
        Call(HttpMethod.Post, "api/v2/users", new { username = "root", password = "pw", passwordRepeat = "pw", enabled = true, isAdmin = true });
        var admin = Globals.McssSettings.WebApiUsers.Single(u => u.Username == "admin");
        Call(HttpMethod.Delete, $"api/v2/users/{admin.Identifier}");
        string rootKey = (string)_host.SignIn("root", "pw")["apiKey"];
        var root = Globals.McssSettings.WebApiUsers.Single(u => u.Username == "root");

        // root deletes its own account with its password and delete=true, leaving no users;
        // afterwards admin/admin signs in again.
        Call(HttpMethod.Delete, $"api/v2/users/{root.Identifier}/account", new { password = "pw", delete = true }, key: rootKey);
        Assert.True(Auth.Authenticate("admin", "admin"));
    }

    [Fact]
    public void SettingsRoutesShowAndSaveTheBackupSettings()
    {
        // The settings route needs a section; section=1 holds the backup settings, and leaving it
        // out gives 400.
        Assert.Equal("[backupname]_[unix]", (string)Call(HttpMethod.Get, "api/v2/settings?section=1")["customZipFileFormat"]);
        Call(HttpMethod.Get, "api/v2/settings", expected: HttpStatusCode.BadRequest);
        Assert.Equal(9, (int)Call(HttpMethod.Put, "api/v2/settings", new { deleteOldBackupsThreshold = 9 })["deleteOldBackupsThreshold"]);
        // The saved config is expected to hold the property name and value exactly as written
        // here.
        Assert.Contains("\"DeleteOldBackupsThreshold\": 9", File.ReadAllText(Globals.FileMcssConfig));
    }

    [Fact]
    public void TheV1ApiListsShowsActsAndListsTasks()
    {
        Assert.Equal("v1", (string)Call(HttpMethod.Get, "api/v1")["mcssApiVersion"]);
        // v1 names the server id "guid", where v2 uses "serverId".
        Assert.Equal(_server.Guid.ToString(), (string)Call(HttpMethod.Get, "api/v1/servers").Single()["guid"]);
        Assert.Equal("alpha", (string)Call(HttpMethod.Get, $"api/v1/servers/{_server.Guid}")["name"]);
        // The task is created directly through ServerManager with no timing and an empty command
        // job, so only the v1 listing is under test.
        _host.Logic.ServerManager.CreateScheduledTask("t", _server.Guid, true, Core.Scheduling.TaskPlayerRequirement.Any, new Core.Scheduling.Timings.NoTiming(), new Core.Scheduling.Scheduling.CommandJob());
        Assert.Equal(_server.Guid, (Guid)Call(HttpMethod.Get, $"api/v1/servers/{_server.Guid}/scheduler/tasks").Single()["guidOfServer"]);

        Call(HttpMethod.Post, $"api/v1/servers/{_server.Guid}/execute/action", new { action = "Start" });
        GameServerFolder.WaitFor(() => _server.Status == ServerStatus.Online);
        Call(HttpMethod.Post, $"api/v1/servers/{_server.Guid}/execute/command", new { command = "v1 says hi" });
        GameServerFolder.WaitFor(() => _server.Console.Contains("v1 says hi", false));
    }

    [Fact]
    public void ALimitedUserSeesOnlyItsServerAndOnlyWhatItsPermissionsAllow()
    {
        var other = ProgramFolder.CreateServer(_host.Logic.ServerManager, "beta", GameServerFolder.FreePort());
        // lim has permissions on _server only, with console viewing, console use and editing
        // turned off.
        Auth.AddUser("lim", "pw", true, false, false, new Dictionary<Guid, ServerPermissions>
        {
            [_server.Guid] = new() { ViewConsole = false, UseConsole = false, EditServer = false }
        });
        string key = (string)_host.SignIn("lim", "pw")["apiKey"];

        Assert.Equal(_server.Guid.ToString(), (string)Call(HttpMethod.Get, "api/v2/servers", key: key).Single()["serverId"]);
        // A server that exists but is not granted gives 403, while an unknown Guid gives 404.
        Call(HttpMethod.Get, $"api/v2/servers/{other.Guid}", expected: HttpStatusCode.Forbidden, key: key);
        Call(HttpMethod.Get, $"api/v2/servers/{Guid.NewGuid()}", expected: HttpStatusCode.NotFound, key: key);
        // Send is used directly so that the reason phrase can be checked along with the status.
        var denied = _host.Send(HttpMethod.Get, $"{Server}/console", key);
        Assert.Equal((HttpStatusCode.Forbidden, "No Permission to view console"), (denied.StatusCode, denied.ReasonPhrase));
        Call(HttpMethod.Put, Server, new { name = "x" }, HttpStatusCode.Forbidden, key);

        // StartServer uses the admin key; lim is refused "/Stop " even with a leading slash and a
        // trailing space, yet may send "list".
        StartServer();
        Call(HttpMethod.Post, $"{Server}/execute/command", new { command = "/Stop " }, HttpStatusCode.Forbidden, key);
        Call(HttpMethod.Post, $"{Server}/execute/command", new { command = "list" }, key: key);
        // A body that is not JSON is refused with 400.
        Call(HttpMethod.Post, $"{Server}/execute/action", "not json", HttpStatusCode.BadRequest, key);
        // A filter out of range gives 400 and settings give 403 to a user without admin rights.
        Call(HttpMethod.Get, $"api/v2/servers?filter=9", expected: HttpStatusCode.BadRequest, key: key);
        Call(HttpMethod.Get, "api/v2/settings?section=1", expected: HttpStatusCode.Forbidden, key: key);
    }

    /// <summary>
    /// Asks FileHandler where the avatar for this identifier is stored, so the test can check the
    /// file.
    /// </summary>
    private static string FileHandlerPath(Guid avatarId) => QuaveVik.Logic.FileHandler.GeneratePathToAvatarFile(avatarId);
}
