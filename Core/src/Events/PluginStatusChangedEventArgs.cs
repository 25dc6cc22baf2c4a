/*
 * Event arguments for a plugin status change; the optional toggle result is set after
 * construction.
 */
using Core.ServerAssets.Plugin;

namespace Core.Events
{
    public class PluginStatusChangedEventArgs : BaseEventArgs
    {
        public PluginToggleResult? PluginToggleResult { get; set; }

        public PluginStatusChangedEventArgs(System.Guid eventId) : base(eventId)
        {
        }
    }
}
