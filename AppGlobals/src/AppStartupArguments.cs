/*
 * Turns command-line flags into read-only booleans that are set only in the constructor, while the
 * parameterless constructor leaves every flag false. Matching is exact and case-sensitive, unknown
 * arguments are ignored, and repeating a flag changes nothing.
 */
namespace AppGlobals
{
    public class AppStartupArguments
    {
        public bool WasStartedOnSystemStart { get; }

        public bool HideSplashScreen { get; }

        public bool HideUserInterface { get; }

        public bool RebuildPerformanceCounters { get; }

        public bool SetProcessNameFormat { get; }

        public bool UnsetProcessNameFormat { get; }

        public bool DryRun { get; }

        public bool FakeIp { get; }

        /// <summary>Builds an instance with no arguments set.</summary>
        public AppStartupArguments()
        {
        }

        /// <summary>Builds an instance from the given arguments.</summary>
        /// <param name="args">Arguments</param>
        public AppStartupArguments(string[] args)
        {
            // A null array throws here, while null entries match no flag and are skipped.
            foreach (var argument in args)
                if (argument == "--cold-start")
                    WasStartedOnSystemStart = true;
                else if (argument == "--no-splash")
                    HideSplashScreen = true;
                else if (argument == "--no-ui")
                {
                    // --no-ui also hides the splash screen, so args {"--no-ui"} alone yields
                    // HideUserInterface and HideSplashScreen both true.
                    HideUserInterface = true;
                    HideSplashScreen = true;
                }
                else if (argument == "--rebuild-perfcounters")
                    RebuildPerformanceCounters = true;
                else if (argument == "--set-processname-format")
                    SetProcessNameFormat = true;
                else if (argument == "--unset-processname-format")
                    UnsetProcessNameFormat = true;
                else if (argument == "--dry-run")
                    DryRun = true;
                else if (argument == "--fake-ip")
                    FakeIp = true;
        }
    }
}
