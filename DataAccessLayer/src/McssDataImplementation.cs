/*
 * Reads and writes the program's settings and window-size JSON, fills in missing parts of the
 * settings with defaults, and makes sure an enabled admin web user exists. The other methods act
 * on the program's folders: they apply a staged update zip, unpack embedded DLL and web panel
 * resources, delete unused avatar images, add or remove the per-user Run registry value, and find
 * Java executables. LoadConfig should run before SaveAppConfig, because it stores the loaded
 * server-type list that SaveAppConfig falls back to. Every JSON read goes through
 * ReadJsonOrDefault, which logs the error and returns null on failure.
 */
using AppGlobals;
using Core;
using Core.Configuration;
using Core.Security;
using DataAccessLayer.Configuration.Program;
using DataAccessLayer.Utils;
using Logging;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using System.Windows.Forms;

namespace DataAccessLayer
{
    /// <summary>
    /// The program's own files: settings, window size, web panel files, start with the system.
    /// </summary>
    public class McssDataImplementation
    {
        /// <summary>
        /// The per-user Run key; a value stored under it starts a program when the user signs in.
        /// </summary>
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// UpdateRunOnStartup writes and deletes only this value name, so changing it would leave
        /// an entry under the old name behind.
        /// </summary>
        private const string RunValueName = "ServerManager";

        /// <summary>
        /// The added server types as loaded; they are saved back unchanged.
        /// </summary>
        private List<DataAccessLayer.Configuration.Server.ServerTypeConfig> _loadedServerTypes = new();

        public WindowPropertiesConfig LoadFormSizeConfig()
        {
            // ReadJsonOrDefault returns null both for a missing file and for one that can't be
            // read, and either case gives the default size.
            return ReadJsonOrDefault<WindowPropertiesConfig>(Globals.FileWindowSizeConfig) ?? new WindowPropertiesConfig();
        }

        /// <summary>
        /// Reads the settings file, or gives the defaults (and marks the file missing) when there is
        /// none. When no enabled admin user exists, the default admin (admin / admin) is added.
        /// </summary>
        public AppConfig LoadConfig()
        {
            // A file that fails to parse also returns null, so it is treated as missing and
            // replaced by defaults.
            var config = ReadJsonOrDefault<AppConfig>(Globals.FileMcssConfig);
            if (config == null)
            {
                Globals.ConfigFileWasMissing = true;
                config = new AppConfig();
            }

            // Each null section is replaced here, so later code can use these members without
            // checking for null.
            config.McssConfig ??= new McssConfig();
            config.SavedCommands ??= new();
            config.ServerTypes ??= new();
            // Keeps a reference to this list; SaveAppConfig falls back to it when the config it is
            // given has an empty list.
            _loadedServerTypes = config.ServerTypes;
            config.McssConfig.WebUsers ??= new();
            config.McssConfig.ApiKey ??= new();

            // For example, if the only admin is disabled, every user named "admin" in any case,
            // such as "Admin", is removed first so the new one isn't a duplicate.
            if (!config.McssConfig.WebUsers.Any(u => u.IsAdmin && u.IsEnabled))
            {
                config.McssConfig.WebUsers.RemoveAll(u => string.Equals(u.Username, "admin", StringComparison.OrdinalIgnoreCase));
                config.McssConfig.WebUsers.Add(new WebUserConfig
                {
                    Username = "admin",
                    Password = Hashing.CreateBCryptHash("admin"),
                    IsEnabled = true,
                    IsAdmin = true,
                    HasAccessToAllServers = true
                });
                // The config is written here only when the file already existed; a missing file
                // isn't created by this step.
                if (!Globals.ConfigFileWasMissing)
                    SaveAppConfig(config);
            }

            return config;
        }

        /// <summary>
        /// Applies a build that the updater staged: its files replace the program's own, then the
        /// staging folder is removed. True when a build was applied.
        /// </summary>
        public bool CleanupAfterUpdate()
        {
            if (!File.Exists(UpdaterDataImplementation.FileStagedBuild))
                return false;

            try
            {
                using (var build = ZipFile.OpenRead(UpdaterDataImplementation.FileStagedBuild))
                {
                    // Folder entries have an empty Name because their full name ends in a
                    // separator; only file entries are extracted.
                    foreach (var entry in build.Entries.Where(e => e.Name != ""))
                    {
                        string target = Path.Combine(Globals.PathMcss, entry.FullName);
                        FileSystemHelper.CreateDirectoryIfMissing(Path.GetDirectoryName(target));
                        // A new file in place of the old one, so a running copy keeps its own.
                        File.Delete(target);
                        // ExtractToFile without the overwrite flag throws if the target exists,
                        // which is why the old file is deleted first.
                        entry.ExtractToFile(target);
                    }
                }

                // This runs only after every entry has been extracted. The zip goes with the
                // folder, so the next call returns false at the File.Exists check. If any entry
                // fails, the catch leaves the zip in place, and the next start tries again.
                Directory.Delete(UpdaterDataImplementation.PathUpdate, true);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to apply the downloaded build.", nameof(McssDataImplementation));
                return false;
            }
        }

        /// <summary>
        /// Copies the editor DLLs embedded in this assembly into PathScintillaDllFiles when missing.
        /// </summary>
        public void UnpackScintillaDlls()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Each resource name is used unchanged as the file name inside PathScintillaDllFiles.
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)))
            {
                string target = Path.Combine(Globals.PathScintillaDllFiles, name);
                // An existing DLL is kept, never refreshed from the embedded copy.
                if (File.Exists(target))
                    continue;

                CopyResource(assembly, name, target);
            }
        }

        /// <summary>
        /// Deletes avatar files that no web user points to any more.
        /// </summary>
        public void RoutinePanelCleanup()
        {
            if (!Directory.Exists(Globals.PathPanelAvatars))
                return;

            // Avatars are stored as AvatarIdentifier + ".png", and matching ignores case, so a
            // user with identifier "abc" keeps "ABC.png".
            var inUse = new HashSet<string>(Globals.McssSettings.WebApiUsers.Select(u => u.AvatarIdentifier + ".png"), StringComparer.OrdinalIgnoreCase);
            foreach (var avatar in Directory.GetFiles(Globals.PathPanelAvatars, "*.png").Where(a => !inUse.Contains(Path.GetFileName(a))))
                File.Delete(avatar);
        }

        public bool IsLocatedInWindowsTempFolder()
        {
            // For example, if the temp path is "C:\Users\x\AppData\Local\Temp\", then a PathMcss
            // below it returns true.
            return Globals.PathMcss.StartsWith(Path.GetTempPath(), StringComparison.OrdinalIgnoreCase);
        }

        public void SaveAppConfig(AppConfig appConfig)
        {
            // An empty list is taken to mean the server types were not loaded, so the list kept by
            // LoadConfig is written instead.
            if (appConfig.ServerTypes.Count == 0)
                appConfig.ServerTypes = _loadedServerTypes;
            FileSystemHelper.WriteJson(Globals.FileMcssConfig, appConfig);
        }

        public void SaveFormSizeConfig()
        {
            FileSystemHelper.WriteJson(Globals.FileWindowSizeConfig, Globals.WindowProperties);
        }

        /// <summary>
        /// Registers the program to start with the user's session, silently when set, or removes it.
        /// </summary>
        public void UpdateRunOnStartup()
        {
            try
            {
                // CreateSubKey opens the key, or creates it if missing, and DeleteValue with false
                // doesn't throw when the value is absent.
                using var key = Registry.CurrentUser.CreateSubKey(RunKey);
                if (!Globals.McssSettings.RunOnStartup)
                {
                    key.DeleteValue(RunValueName, false);
                    return;
                }

                // Falls back to Program.exe in PathMcss when there is no entry assembly.
                string exe = Assembly.GetEntryAssembly()?.Location ?? Path.Combine(Globals.PathMcss, "Program.exe");
                // The path is quoted so that spaces survive. A silent start gives, for example,
                // "\"C:\App\Program.exe\" --cold-start --no-ui".
                key.SetValue(RunValueName, $"\"{exe}\" --cold-start" + (Globals.McssSettings.RunSilentlyOnStartup ? " --no-ui" : ""));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to update the start with the system.", nameof(McssDataImplementation));
            }
        }

        /// <summary>
        /// Writes the web panel shipped with the program into PathPanelFiles, unless the keep file
        /// there asks to keep the files in place.
        /// </summary>
        public void UpdatePanelFiles()
        {
            if (File.Exists(Globals.PathPanelKeepFile))
                return;

            var assembly = Assembly.GetExecutingAssembly();
            // Only resources whose names begin with "Panel/" are copied, with the prefix removed:
            // "Panel/index.html" becomes index.html in PathPanelFiles. Existing files are
            // overwritten.
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.StartsWith("Panel/")))
            {
                string target = Path.Combine(Globals.PathPanelFiles, name.Substring("Panel/".Length));
                CopyResource(assembly, name, target);
            }
        }

        /// <summary>
        /// The Java executables found on the PATH and under the potential install locations, each
        /// with the version it reports.
        /// </summary>
        public Dictionary<string, string> FindJavaInstallations()
        {
            // Each potential location is tried both as given and with "bin" appended: "C:\Java"
            // yields "C:\Java" and "C:\Java\bin".
            var folders = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)
                .Concat(Globals.McssSettings.PotentialInstalledJavaLocations.SelectMany(l => new[] { l, Path.Combine(l, "bin") }));
            var found = new Dictionary<string, string>();
            foreach (var folder in folders.Where(f => !string.IsNullOrWhiteSpace(f)))
            {
                // Both names are tried, so a file is found whether or not it has the .exe
                // extension.
                foreach (var name in new[] { "java", "java.exe" })
                {
                    string path = Path.Combine(folder, name);
                    // The key is the full path, so a folder listed twice is probed only once.
                    if (File.Exists(path) && !found.ContainsKey(path))
                        found.Add(path, ReadJavaVersion(path));
                }
            }

            return found;
        }

        public TreeNode CreateDirectoryNode(string path) => FileSystemHelper.CreateDirectoryNode(path);

        /// <summary>
        /// CombineRelative strips leading separators, so "\plugins" is resolved inside path.
        /// </summary>
        public bool IsDirectory(string path, string fileOrFolder) => Directory.Exists(FileSystemHelper.CombineRelative(path, fileOrFolder));

        public bool DoesFileExists(string filePath) => File.Exists(filePath);

        /// <summary>
        /// A missing folder counts as empty. Files are counted in all subfolders, so a folder that
        /// holds only empty subfolders is also empty.
        /// </summary>
        public bool IsFolderEmpty(string folderPath) => !Directory.Exists(folderPath) || CountFiles(folderPath) == 0;

        public int CountFiles(string pathToFolder)
        {
            return Directory.Exists(pathToFolder) ? Directory.GetFiles(pathToFolder, "*", SearchOption.AllDirectories).Length : 0;
        }

        public bool IsValidFileName(string fileName)
        {
            return !string.IsNullOrWhiteSpace(fileName) && fileName.IndexOfAny(Path.GetInvalidFileNameChars().Concat(new[] { '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray()) < 0;
        }

        private static void CopyResource(Assembly assembly, string name, string target)
        {
            FileSystemHelper.CreateDirectoryIfMissing(Path.GetDirectoryName(target));
            using var resource = assembly.GetManifestResourceStream(name);
            // File.Create truncates an existing file, so callers decide whether to overwrite.
            using var file = File.Create(target);
            resource.CopyTo(file);
        }

        private static T ReadJsonOrDefault<T>(string path) where T : class
        {
            try
            {
                return FileSystemHelper.ReadJson<T>(path);
            }
            catch (Exception ex)
            {
                // The error is logged, and the null return lets each caller choose its own
                // default.
                Logger.Error(ex, "Failed to read " + path, nameof(McssDataImplementation));
                return null;
            }
        }

        private static string ReadJavaVersion(string pathToJava)
        {
            try
            {
                // Java prints its version to standard error, so only that stream is redirected.
                // Only its first line is handed to JavaVersion.
                using var process = Process.Start(new ProcessStartInfo(pathToJava, "-version")
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                });
                string version = new JavaVersion(process.StandardError.ReadLine()).Version;
                // Waits at most five seconds after the first line has been read; the process is
                // not killed if it runs longer.
                process.WaitForExit(5000);
                return version;
            }
            catch (Exception)
            {
                // Any failure, whether starting the process or parsing its output, reports
                // "Unknown" instead of dropping the executable from the results.
                return "Unknown";
            }
        }
    }
}
