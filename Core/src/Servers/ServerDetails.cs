/*
 * Carries a read-only snapshot of one server's identity, status, port, version, memory and path.
 * It is filled either from separate values or by copying an IServer at construction time. Later
 * changes on the server don't reach a snapshot that already exists.
 */
using System;

namespace Core.Servers;

public struct ServerDetails
{
    public Guid Guid { get; }

    public ServerType ServerType { get; }

    public ServerStatus Status { get; }

    public string Name { get; }

    /// <summary>
    /// The port is kept as text: both constructors turn the number into its decimal string, so
    /// 25565 becomes "25565".
    /// </summary>
    public string Port { get; }

    public string Version { get; }

    public string Description { get; }

    public int AllocatedMemoryInMegabytes { get; }

    /// <summary>
    /// The path to the server
    /// </summary>
    public string Path { get; }
    
    public DateTime CreationDate { get; }

    public ServerDetails(Guid guid, ServerType serverType, ServerStatus status, string name, int port, string version,
        string description, int allocatedMemoryInMegabytes, string path, DateTime creationDate)
    {
        Guid = guid;
        ServerType = serverType;
        Status = status;
        Name = name;
        Port = port.ToString();
        Version = version;
        Description = description;
        AllocatedMemoryInMegabytes = allocatedMemoryInMegabytes;
        Path = path;
        CreationDate = creationDate;
    }

    public ServerDetails(IServer server)
    {
        Guid = server.Guid;
        ServerType = server.ServerType;
        Status = server.Status;
        Name = server.Name;
        Port = server.ServerPort.ToString();
        Version = server.ServerFileVersion;
        Description = server.Description;
        AllocatedMemoryInMegabytes = server.AllocatedMemoryInMegabytes;
        Path = server.Path;
        CreationDate = server.CreationDate;
    }
}
