/*
 * Names the two ways a server can be launched and maps each one to a display label, with a
 * fallback label for any value outside the enum.
 */
namespace Core.Servers;

public enum ServerStartupMethode
{
    JavaStartupLine,
    BatFile,

}

public static class ServerStartupMethodeExtensions
{
    public static string GetDescription(this ServerStartupMethode tis)
    {
        switch (tis)
        {
            case ServerStartupMethode.JavaStartupLine:
                return "Java Startup Line";
            case ServerStartupMethode.BatFile:
                return "Bat";
            default:
                return "Undescribed StartupMethode";
        }
    }
}
