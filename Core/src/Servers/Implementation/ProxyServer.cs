using Core.Servers.Console;
using System;
using System.Collections.Generic;

namespace Core.Servers.Implementation;

/// <summary>
/// A proxy without players of its own that forwards to the servers in SubServerGuids.
/// </summary>
public class ProxyServer : Server, IProxyServer
{
    public List<Guid> SubServerGuids { get; set; } = new();

    /// <summary>
    /// The filled-in template without the "nogui" flag, which proxies don't take; the executable
    /// is passed separately, so a leading "java " is dropped.
    /// </summary>
    public new string StartupLine
    {
        get
        {
            string line = (StartupLineTemplate ?? "")
                .Replace("[RAM]", AllocatedMemoryInMegabytes.ToString())
                .Replace("[SERVERTYPE.NAME]", ServerType.Name);
            return line.StartsWith("java ") ? line.Remove(0, 5) : line;
        }
    }

    public ProxyServer(string path, ServerType serverType) : base(path, serverType, new ServerConsole())
    {
    }
}
