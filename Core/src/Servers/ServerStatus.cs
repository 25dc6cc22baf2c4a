/*
 * Lists a server's lifecycle states and maps each to an RGB display color, with Starting sharing
 * the Online green and Stopping sharing the Offline red.
 */
using System.Drawing;

namespace Core.Servers;

public enum ServerStatus
{
    Online,
    Offline,
    Restarting,
    Starting,
    Stopping
}

public static class ServerStatusExtensions
{
    public static Color GetColor(this ServerStatus tis)
    {
        switch (tis)
        {
            // Any value outside the named members, such as an out-of-range cast, falls through to
            // the Offline red.
            default:
            case ServerStatus.Offline:
                return Color.FromArgb(214, 85, 84); // #d65554
            case ServerStatus.Online:
                return Color.FromArgb(151, 200, 00); // #97c800
            case ServerStatus.Restarting:
                return Color.FromArgb(245, 156, 26); // #f59c1a
            case ServerStatus.Starting:
                return Color.FromArgb(151, 200, 00); // #97c800
            case ServerStatus.Stopping:
                return Color.FromArgb(214, 85, 84); // #d65554
        }
    }
}
