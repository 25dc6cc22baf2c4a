/*
 * Holds the program's settings for the running session as plain get/set properties, with no logic
 * or validation; the property initializers give the fresh-install defaults. McssConfig in
 * DataAccessLayer has fields with the same setting names, apart from the user and key lists, and
 * TempApiKeys has no counterpart there. Every list starts empty rather than null, so callers can
 * add to it at once.
 */
using Core.Servers;
using Core.Servers.Console;
using Core.WebApi;
using System;
using System.Collections.Generic;

namespace Core.Configuration
{
    /// <summary>
    /// The program's settings, users and API keys while it runs. The defaults are those of a fresh
    /// install: the web API enabled on its port, startup help shown, a stop that kills after 30
    /// seconds.
    /// </summary>
    public class McssSettings
    {
        public bool AutoResetConsole { get; set; }
        public bool AutoScrollConsole { get; set; } = true;
        public bool ChatMode { get; set; }
        public bool DownloadPlayerHeads { get; set; } = true;
        public bool CollapseMainNavigation { get; set; }
        public bool DynamicGraphScaling { get; set; } = true;
        public bool EnableAutoUpdates { get; set; }
        public bool DisplayIpAsIPv6 { get; set; }
        public bool EnableWebApi { get; set; } = true;
        public bool EnableWebPanel { get; set; }
        public bool EnableWebSsl { get; set; }
        public bool ShowWebPanelOnStartup { get; set; }
        public bool HideWebApiIntroPage { get; set; }
        public bool HideDuplicateLines { get; set; }
        public bool HideIp { get; set; }
        public bool LoadPreviousConsole { get; set; } = true;
        /// <summary>
        /// It has no initializer, so it stays DateTime.MinValue until something assigns it.
        /// </summary>
        public DateTime LastUpdateCheck { get; set; }
        public bool QueryPlayerHeadsByUsername { get; set; }
        public bool RunOnStartup { get; set; }
        public bool RunSilentlyOnStartup { get; set; }
        public bool ServerTabDisplayIcon { get; set; } = true;
        public bool ServerTabDisplayOnlinePlayerCount { get; set; } = true;
        public bool ServerTabDisplayVersion { get; set; } = true;
        public bool ServerTabDisplayStatus { get; set; } = true;
        public bool ShowConsoleStartupHelp { get; set; } = true;
        public bool SuppresPingLogs { get; set; }
        public bool SwitchToConsole { get; set; } = true;
        public bool Telemetry { get; set; } = true;
        public bool UsePlayerHelmHeads { get; set; } = true;
        public bool WrapConsole { get; set; }

        /// <summary>
        /// Seconds a stopping server may take before it is killed; -1 never kills.
        /// </summary>
        public int ServerInactivityKillCounter { get; set; } = 30;
        public int MaxTrackedConsoleLines { get; set; } = 500;
        public string ConsoleFont { get; set; } = "Consolas";
        public string ConsoleFontColor { get; set; } = "#ffffff";
        public List<int> CustomColors { get; set; } = new();
        public string PreviousBackupLocation { get; set; } = "";
        public int DeleteOldBackupsThreshold { get; set; } = 5;
        public string PreviousSelectServerFileLocation { get; set; } = "";
        /// <summary>
        /// Being a ushort, the port is limited to 0 through 65535; the default is 25560.
        /// </summary>
        public ushort RemoteAccessPort { get; set; } = 25560;
        public string CustomZipFileFormat { get; set; } = "[backupname]_[unix]";
        public string GlobalJavaPathOverride { get; set; } = "";
        public string CertificateSecret { get; set; } = "";
        /// <summary>
        /// Guid.NewGuid runs for every new instance, so each construction yields a different id
        /// until a stored one is assigned over it.
        /// </summary>
        public Guid ServerTelemetryGuid { get; set; } = Guid.NewGuid();
        public List<Guid> CustomServerTabsOrder { get; set; } = new();
        public List<string> PotentialInstalledJavaLocations { get; set; } = new();

        /// <summary>
        /// This is the Core enum; GetEncoding in ConsoleTextEncodingExtensions turns this UTF8
        /// default into a UTF-8 encoding that writes no byte-order mark.
        /// </summary>
        public ConsoleTextEncoding ConsoleTextEncoding { get; set; } = ConsoleTextEncoding.UTF8;
        public GraphDisplayDuration GraphDisplayDuration { get; set; } = GraphDisplayDuration.FiveMinutes;
        public McssClosePreference McssClosePreference { get; set; } = McssClosePreference.ShuddownAllServers;
        public ServerTabOrder ServerTabsOrder { get; set; } = ServerTabOrder.NameAscending;

        /// <summary>
        /// Users and keys for the web API; both lists start empty, so a fresh install has no user
        /// and no key.
        /// </summary>
        public List<UserCredential> WebApiUsers { get; set; } = new();
        public List<ApiKey> ApiKeys { get; set; } = new();
        public List<TempApiKey> TempApiKeys { get; set; } = new();
    }
}
