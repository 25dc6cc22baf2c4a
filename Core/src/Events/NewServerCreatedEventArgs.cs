/*
 * Event arguments announcing a created server, holding its details and created file name. They are
 * built either directly or from a NewServerCreatedProgress, and that object's Server reference is
 * not carried over.
 */
using Core.Servers;

namespace Core.Events
{
    public class NewServerCreatedEventArgs : BaseEventArgs
    {
        public ServerDetails ServerDetails { get; set; }

        public string CreatedServerFileName { get; set; }

        /// <summary>
        /// Neither constructor passes an event id, so EventId stays Guid.Empty unless it is set
        /// afterwards.
        /// </summary>
        public NewServerCreatedEventArgs(ServerDetails serverDetails, string createdServerFileName)
        {
            this.ServerDetails = serverDetails;
            this.CreatedServerFileName = createdServerFileName;
        }

        public NewServerCreatedEventArgs(NewServerCreatedProgress createdProgress)
        {
            this.ServerDetails = createdProgress.ServerDetails;
            this.CreatedServerFileName = createdProgress.CreatedServerFileName;
        }
    }
}
