/*
 * Describes a server's details by a string Guid property and its current status.
 */
using Core.Security;
using Core.Servers;
using System;

namespace QuaveVik.Payloads.Server.Details
{
    public interface IServerDetailsV1
    {
        public string Guid { get; set; }
        public ServerStatus Status { get; set; }

    }
}
