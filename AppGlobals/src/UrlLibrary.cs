namespace AppGlobals
{
    /// <summary>Contains all URLs to external resources used for referencing.</summary>
    public static class UrlLibrary
    {
        /// <summary>URL to website.</summary>
        public static string Website { get; } = "https://www.serverhost.example";

        /// <summary>URL to changelogs.</summary>
        public static string Changelogs { get; } = "https://www.serverhost.example/changelogs";

        /// <summary>URL to donate page.</summary>
        public static string Donate { get; } = "https://www.serverhost.example/donate";

        /// <summary>URL to sub-domain provider.</summary>
        public static string CustomSubDomain { get; } = "https://subdomains.example";

        /// <summary>URL to legal.</summary>
        public static string Legal { get; } = "https://www.serverhost.example/legal";

        /// <summary>URL to legal privacy policy.</summary>
        public static string PrivacyPolicy { get; } = "https://www.serverhost.example/legal#privacy_policy";

        /// <summary>URL to Twitter account.</summary>
        public static string Twitter { get; } = "https://twitter.com/examplehandle";

        /// <summary>URL to Discord invite.</summary>
        public static string DiscordInvite { get; } = "https://discord.gg/EXAMPLE";

        /// <summary>URL to Patreon account.</summary>
        public static string Patreon { get; } = "https://www.patreon.com/examplehandle";

        /// <summary>URL to SpigotMC page.</summary>
        public static string SpigotMc { get; } = "https://www.spigotmc.org/resources/example-manager.00000/";

        /// <summary>URL to bStats page.</summary>
        public static string Bstats { get; } = "https://bstats.org/plugin/other/ExampleManager";

        /// <summary>URL to documentation.</summary>
        public static string Documentation { get; } = "https://serverhost.example/documentation";
        
        /// <summary>URL to Frequently Asked Questions (FAQ).</summary>
        public static string Faq { get; } = "https://url.serverhost.example/Faq";
        
        /// <summary>URL to FAQ#003 - Minecraft server does not show up special characters correctly.</summary>
        public static string FaqUtf8 { get; set; } = "https://url.serverhost.example/FaqUtf8Docs";

        /// <summary>URL to documentation for managing admin permissions.</summary>
        public static string DocumentationAdminPermissions { get; } = "https://url.serverhost.example/AdminPermissionsDocs";

        /// <summary>URL to documentation about port forwarding.</summary>
        public static string DocumentationPortForwarding { get; } = "https://url.serverhost.example/PortForwardingDocs";

        /// <summary>URL to documentation about network troubleshooting.</summary>
        public static string DocumentationNetworkTroubleshooting { get; } = "https://url.serverhost.example/NetworkTroubleshootingDocs";

        /// <summary>URL to documentation about CreateServerUploadFile feature.</summary>
        public static string DocumentationCreateServerUploadFile { get; } = "https://url.serverhost.example/CreateServerUploadFileDocs";

        /// <summary>URL to documentation about supported ImportServer formats.</summary>
        public static string DocumentationImportServerSupportedFiles { get; } = "https://url.serverhost.example/ImportServerSupportedFilesDocs";

        /// <summary>URL to documentation about custom ZIP formats and variables.</summary>
        public static string DocumentationBackupCustomZipFormat { get; } = "https://url.serverhost.example/BackupCustomZipFormatDocs";

        /// <summary>URL to documentation about custom Java path detection.</summary>
        public static string DocumentationTweakJavaPathDetection { get; } = "https://url.serverhost.example/TweakJavaPathDetectionDocs";

        /// <summary>URL to documentation about supported Java versions.</summary>
        public static string DocumentationSupportedJavaVersions { get; } = "https://url.serverhost.example/SupportedJavaVersionsDocs";

        /// <summary>URL to documentation about the web API.</summary>
        public static string DocumentationWebApi { get; } = "https://url.serverhost.example/WebApiDocs";
        
        /// <summary>URL to documentation about the web panel.</summary>
        public static string DocumentationWebPanel { get; } = "https://url.serverhost.example/WebPanelDocs";

        /// <summary>URL to Minecraft EULA.</summary>
        public static string ExternalMojangEula { get; } = "https://account.mojang.com/documents/minecraft_eula";

        /// <summary>Query to search with Google.</summary>
        public static string GoogleSearchQuery { get; } = "https://www.google.com/search?q={0}";

        /// <summary>Base URL of the backend service: public IP, player profiles and heads, builds.</summary>
        public static string BackendApi { get; set; } = "https://api.serverhost.example";

        /// <summary>URL that usage data is posted to.</summary>
        public static string TelemetryApi { get; set; } = "https://bstats.org/api/v2/data/other";

        /// <summary>mailto-link that will open the default mail client.</summary>
        public static string MailBugReport { get; } = "mailto:bug@serverhost.example?subject=Automatic%20Bug%20Report&body={0}";
    }
}
