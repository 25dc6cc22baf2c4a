/*
 * Turns ServerAction values into text for display. Unrecognized values get a fallback string
 * instead of an exception.
 */
namespace Core
{
    public static class ServerActionExtensions
    {
        public static string GetDescription(this ServerAction @this)
        {
            // Stop and Kill share the text "Stopping". Any other unlisted value gives an empty
            // string.
            return @this switch
            {
                ServerAction.Start => "Starting",
                ServerAction.Stop or ServerAction.Kill => "Stopping",
                ServerAction.Restart => "Restarting",
                _ => "",
            };
        }

        public static string GetDisplayName(this ServerAction @this)
        {
            // Each listed action has its own label. Unlisted values show "Unknown Action".
            return @this switch
            {
                ServerAction.Start => "Server Start",
                ServerAction.Stop => "Server Stop",
                ServerAction.Kill => "Server Kill",
                ServerAction.Restart => "Server Restart",
                _ => "Unknown Action",
            };
        }
    }
}
