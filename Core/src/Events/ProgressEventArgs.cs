/*
 * Event arguments carrying a progress message, with EventId left as Guid.Empty.
 */
namespace Core.Events
{
    public class ProgressEventArgs : BaseEventArgs
    {
        public string Message { get; set; }

        public ProgressEventArgs(string message)
        {
            this.Message = message;
        }
    }
}
