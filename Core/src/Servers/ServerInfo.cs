/*
 * Pairs a server's Guid with its status, both set only by the constructor.
 */
using System;

namespace Core.Servers;

public struct ServerInfo
{
    public Guid Guid { get; private set; }
    public ServerStatus Status { get; private set; }

    public ServerInfo(Guid guid, ServerStatus status)
    {
        Guid = guid;
        Status = status;
    }
}
