/*
 * Exercises the static Auth store end to end: users are added and checked by password, API keys
 * are generated, registered and checked together with the grants they carry, and a temp key is
 * tied to its user. Auth and Globals are static and shared, so the class sits in the "Globals"
 * collection and xUnit never runs it alongside the other classes there.
 */
using Core;
using Core.Configuration;
using Core.Security;
using Core.WebApi;
using Xunit;

namespace Tests;

[Collection("Globals")]
public class AuthTests
{
    public AuthTests()
    {
        // Each test starts from fresh default settings, whatever an earlier test left behind.
        Globals.McssSettings = new McssSettings();
    }

    [Fact]
    public void AddedUserAndApiKeyAuthenticateAndAWrongPasswordIsRefused()
    {
        var catalog = new Dictionary<Guid, ServerPermissions> { [Guid.NewGuid()] = new() { ViewConsole = false } };
        Assert.True(Auth.AddUser("Alice", "secret", true, false, false, catalog));
        // A name that differs only in case is refused as a duplicate, and the upper-case login
        // below shows that lookup ignores case too.
        Assert.False(Auth.AddUser("alice", "other", true, false, false, catalog));

        Assert.True(Auth.Authenticate("ALICE", "secret"));
        Assert.False(Auth.Authenticate("Alice", "wrong"));

        string plainKey = Auth.GenerateApiKey();
        Assert.True(Auth.AddApiKey("ci", plainKey, false, false, catalog));
        Assert.True(Auth.Authenticate(plainKey, out bool isAdmin, out bool allServers, out var servers));
        Assert.False(isAdmin || allServers);
        // The single catalog entry denies ViewConsole, and the key reports exactly that.
        Assert.False(servers.Single().Value.HasPermission(ServerPermission.ViewConsole));
        // A freshly generated key that was never added is refused.
        Assert.False(Auth.Authenticate(Auth.GenerateApiKey(), out _, out _, out _));
    }

    [Fact]
    public void TempKeyAuthenticatesUntilItsUserIsDisabled()
    {
        Auth.AddUser("bob", "pw", true, true, true, new Dictionary<Guid, ServerPermissions>());
        Guid userId = Auth.GetUserFromUsername("bob").Identifier;
        string tempKey = Auth.AddTempApiKey(userId, true, true, new Dictionary<Guid, ServerPermissions>());

        Assert.True(Auth.Authenticate(tempKey, out bool isAdmin, out _, out _));
        Assert.True(isAdmin);

        // After this update with false, both the temp key and the user's own password are refused,
        // so the temp key follows its user's state at each check.
        Auth.UpdateUserIfNeeded(userId, null, false, null, null, new Dictionary<Guid, ServerPermissions>(), out _);
        Assert.False(Auth.Authenticate(tempKey, out _, out _, out _));
        Assert.False(Auth.Authenticate("bob", "pw"));
    }
}
