namespace AppGlobals
{
    using System;

    /// <summary>
    /// Platform and Version are either both parsed or both "Unknown".
    /// </summary>
    public struct JavaVersion
    {
        /// <summary>Platform name.</summary>
        public string Platform { get; private set; }

        /// <summary>Version string.</summary>
        public string Version { get; private set; }

        /// <summary>Builds an instance by parsing an unformatted version line.</summary>
        /// <param name="unformattedVersion">Unformatted version string.</param>
        public JavaVersion(string unformattedVersion)
        {
            // Expects the first line of "java -version", e.g. java version "17.0.2" gives Version
            // 17.0.2 and Platform "Java 17.0".
            try
            {
                Version = unformattedVersion.Split(' ')[2].Replace("\"", "");
                Platform = string.Format("Java {0}.{1}", Version.Split('.')[0], Version.Split('.')[1]);
            }
            catch (Exception)
            {
                // Null input, fewer than three words or a version without a dot all land here
                // instead of throwing.
                Platform = "Unknown";
                Version = "Unknown";
            }
        }

        /// <summary>Creates a new instance.</summary>
        /// <param name="platform">Platform</param>
        /// <param name="version">Version string</param>
        public JavaVersion(string platform, string version)
        {
            Platform = platform;
            Version = version;
        }
    }
}
