/*
 * Checks that the first Mcss built on an empty program folder writes its config file and a default
 * admin login. It also checks that settings, an API key and the window-size file saved by
 * SaveConfigs are read back by a later Mcss. The class joins the "Globals" collection because it
 * changes static Globals and Auth state.
 */
using Core;
using Core.Configuration;
using Core.Security;
using Core.WebApi;
using Core.Servers;
using LogicLayer;
using Xunit;

namespace Tests;

[Collection("Globals")]
public class McssTests
{
    public McssTests()
    {
        // Reset runs before every test, because xUnit builds a new instance per test, so each test
        // starts from an empty program folder.
        ProgramFolder.Reset();
    }

    [Fact]
    public void AFreshInstallWritesItsConfigWithAnAdminAndLoadsSavedSettingsBack()
    {
        var mcss = new Mcss();
        Assert.True(File.Exists(Globals.FileMcssConfig));
        Assert.True(Auth.Authenticate("admin", "admin"));

        Globals.McssSettings.CustomZipFileFormat = "[servername]_[unix]";
        Globals.McssSettings.ServerTabsOrder = ServerTabOrder.NameDescending;
        Auth.AddApiKey("ci", "plain-key", false, true, new Dictionary<Guid, ServerPermissions>());
        mcss.SaveConfigs();
        Assert.True(File.Exists(Globals.FileWindowSizeConfig));

        // Swapping in a blank settings object first means the values asserted below can only have
        // come from the saved file, not from memory.
        Globals.McssSettings = new McssSettings();
        new Mcss();
        Assert.Equal("[servername]_[unix]", Globals.McssSettings.CustomZipFileFormat);
        Assert.Equal(ServerTabOrder.NameDescending, Globals.McssSettings.ServerTabsOrder);
        // The key was added with its fourth argument true, and that is the allServers value it
        // must authenticate with after the reload.
        Assert.True(Auth.Authenticate("plain-key", out _, out bool allServers, out _));
        Assert.True(allServers);
        Assert.Single(Globals.McssSettings.WebApiUsers);
    }
}
