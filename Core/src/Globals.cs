/*
 * Provides process-wide settings and well-known file locations for the program. The folder and
 * file paths are built once, when the type is first used, and all of them sit under the
 * application's base directory. The settings objects and flags are plain mutable statics that any
 * code can read or replace. Version text comes either from the entry assembly or, for dev builds,
 * from a fixed string. FileDetails is a small value type that pairs a name with a path.
 */
using Core.Configuration;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using AppGlobals;

namespace Core
{
    /// <summary>
    /// Value type that pairs a display name with a path. Copies are independent of one another.
    /// </summary>
    public struct FileDetails
    {
        public string Name { get; set; }
        public string Path { get; set; }

        public FileDetails(string name, string path)
        {
            Name = name;
            Path = path;
        }
    }
    
    public static class Globals
    {
        /// <summary>
        /// The counters are not set here and stay null until something assigns them.
        /// </summary>
        public static PerformanceCounter ProcessorPerformanceCounter;
        
        public static PerformanceCounter MemoryPerformanceCounter;

        public static string GetBaseVersion()
        {
            Version version = Assembly.GetEntryAssembly()?.GetName().Version ?? new(0, 0, 0, 0);
            return $"{version.Major}.{version.Minor}.{version.Build}";
        }

        /// <summary>
        /// Dev builds return DevBuildVersion exactly as stored, without the assembly version.
        /// </summary>
        public static string GetVersion()
        {
            if (!IsDevBuild)
            {
                return GetBaseVersion();
            }

            return DevBuildVersion;
        }
        
        
        public static bool IsDevBuild { get; set; } = false;

        public static string DevBuildVersion { get; set; } = "13.8.0 dev-100124.0";
        
        /// <summary>
        /// Static initializers run in the order they appear in the text. Each path that combines
        /// another, such as PathCache combined into PathPlayerHeadsCache, must be declared after
        /// it. Otherwise it reads null, and Path.Combine throws.
        /// </summary>
        public static string PathMcss { get; } = AppDomain.CurrentDomain.BaseDirectory;
        public static string PathBackups { get; } = Path.Combine(PathMcss, "backups");
        public static string PathInstances { get; } = Path.Combine(PathMcss, "servers");
        public static string PathResources { get; } = Path.Combine(PathMcss, "resources");
        public static string PathServerTypeResources { get; } = Path.Combine(PathMcss, "resources", "servertypes");
        public static string PathCache { get; } = Path.Combine(PathMcss, "resources", "cache");
        public static string PathLogs { get; } = Path.Combine(PathMcss, "logs");
        public static string PathPanelFiles { get; } = Path.Combine(PathResources, "panel");
        public static string PathScintillaDllFiles { get; } = Path.Combine(PathResources, "scintilla");
        public static string PathPanelKeepFile { get; } = Path.Combine(PathResources, "panel", ".save");
        public static string PathPanelAvatars { get; } = Path.Combine(PathResources, "panel_avatars");
        public static string PathCertificateFile { get; } = Path.Combine(PathResources, "certificate.pfx");
        
        public static string PathPlayerHeadsCache { get; } = Path.Combine(PathCache, "playerheads");
        
        public static string FileMcssConfig { get; } = Path.Combine(PathMcss, "resources", "mcss_config.json");

        public static string FileWindowSizeConfig { get; } = Path.Combine(PathMcss, "resources", "window_size_config.json");

        public static string FileCacheUpdates { get; } = Path.Combine(PathMcss, "resources", "cache", "updates.json");

        /// <summary>
        /// Starts false and changes only when something assigns it.
        /// </summary>
        public static bool ConfigFileWasMissing { get; set; } = false;

        /// <summary>
        /// Captured when the type is initialized, which is its first use, not necessarily when the
        /// process starts.
        /// </summary>
        public static DateTime StartTime { get; set; } = DateTime.Now;

        public static AppStartupArguments StartupArgs { get; set; } = new();
        
        public static McssSettings McssSettings { get; set; } = new();

        public static RemoteSettings RemoteSettings { get; set; } = new();

        public static WindowPropertiesConfig WindowProperties { get; set; } = new();
    }
}
