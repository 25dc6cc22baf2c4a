/*
 * Describes a server's details by a string id and its current status.
 */
using Core.Security;
using Core.Servers;

namespace QuaveVik.Payloads.Server.Details
{
    public interface IServerDetails
    {
        public string ServerId { get; set; }
        public ServerStatus Status { get; set; }

    }
}
