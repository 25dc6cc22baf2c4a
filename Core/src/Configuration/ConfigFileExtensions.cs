/*
 * Builds the server console command that adds or removes a parameter for each ConfigFile kind,
 * with a single space between the command and the parameter. The two methods pair up case by case:
 * op and deop, ban and pardon, ban-ip and pardon-ip, whitelist add and whitelist remove.
 */
namespace Core.Configuration
{
    public static class ConfigFileExtensions
    {
        public static string GetAddCommand(this ConfigFile @this, string parameter)
        {
            switch (@this)
            {
                case ConfigFile.Ops:
                    return "op " + parameter;
                case ConfigFile.BannedPlayers:
                    return "ban " + parameter;
                case ConfigFile.BannedIps:
                    return "ban-ip " + parameter;
                case ConfigFile.WhitelistedPlayers:
                    return "whitelist add " + parameter;
                // Any other value gives an empty string rather than a command, and the parameter
                // is dropped.
                default:
                    return "";
            }
        }

        public static string GetRemoveCommand(this ConfigFile @this, string parameter)
        {
            switch (@this)
            {
                case ConfigFile.Ops:
                    return "deop " + parameter;
                case ConfigFile.BannedPlayers:
                    return "pardon " + parameter;
                case ConfigFile.BannedIps:
                    return "pardon-ip " + parameter;
                case ConfigFile.WhitelistedPlayers:
                    return "whitelist remove " + parameter;
                default:
                    return "";
            }
        }
    }


}
