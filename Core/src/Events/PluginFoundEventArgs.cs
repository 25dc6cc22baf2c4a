/*
 * Event arguments for a found plugin; PluginInfo is set after construction, not by the
 * constructor.
 */
using Core.ServerAssets.Plugin;

namespace Core.Events
{
    public class PluginFoundEventArgs : BaseEventArgs
    {
        public PluginInfo PluginInfo { get; set; }

        public PluginFoundEventArgs(System.Guid eventId) : base(eventId)
        {
        }
    }
}
