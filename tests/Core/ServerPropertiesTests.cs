/*
 * Round-trips a server.properties style file through ServerProperties: parse it, read typed
 * values, change two of them, write it back with ToString and parse it again.
 */
using Core.Servers;
using Xunit;

namespace Tests;

public class ServerPropertiesTests
{
    [Fact]
    public void ReadsChangesAndWritesAFile()
    {
        string file = Path.GetTempFileName();
        // The motd value a=b shows that only the first '=' splits key from value.
        File.WriteAllLines(file, new[] { "#Minecraft server properties", "server-port=25570", "max-players=12", "motd=a=b", "online-mode=false" });

        var properties = new ServerProperties(File.ReadAllLines(file));
        Assert.Equal(25570, properties.GetServerPort());
        Assert.Equal(12, properties.GetMaxPlayers());
        Assert.Equal("a=b", properties.GetMotd());
        Assert.False(properties.GetOnlineMode());

        properties.SetServerPort("25580");
        properties.SetMaxPlayers("30");
        File.WriteAllText(file, properties.ToString());

        var reread = new ServerProperties(File.ReadAllLines(file));
        Assert.Equal(25580, reread.GetServerPort());
        Assert.Equal(30, reread.GetMaxPlayers());
        Assert.Equal("a=b", reread.GetMotd());
        // The leading comment line survives the rewrite.
        Assert.StartsWith("#Minecraft server properties", File.ReadAllText(file));
        File.Delete(file);
    }
}
