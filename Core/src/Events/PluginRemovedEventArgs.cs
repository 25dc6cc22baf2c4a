/*
 * Event arguments for a plugin removal, reporting the deleted path and whether the removal
 * succeeded.
 */
namespace Core.Events
{
    public class PluginRemovedEventArgs : BaseEventArgs
    {
        public string? PathToDeletedPlugin { get; set; }
        public bool WasSuccess { get; set; }

        public PluginRemovedEventArgs(System.Guid eventId) : base(eventId)
        {
        }
    }
}
