/*
 * Progress report for server creation that pairs the IServer instance with its details and created
 * file name. NewServerCreatedEventArgs copies the last two from it. EventId stays Guid.Empty
 * unless set.
 */
using Core.Servers;

namespace Core.Events
{
    public class NewServerCreatedProgress : BaseEventArgs
    {
        public IServer Server { get; set; }

        public ServerDetails ServerDetails { get; set; }

        public string CreatedServerFileName { get; set; }

        public NewServerCreatedProgress(IServer server, ServerDetails serverDetails, string createdServerFileName)
        {
            this.Server = server;
            this.ServerDetails = serverDetails;
            this.CreatedServerFileName = createdServerFileName;
        }
    }
}
