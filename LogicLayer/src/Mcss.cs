using System.Diagnostics;
using AppGlobals;
using Core;
using DataAccessLayer;
using DataAccessLayer.Configuration;
using LogicLayer.Config;
using Logging;
using System.Windows.Forms;
using Core.Configuration;
using Core.Servers;
using Core.ServerAssets.ServerObjects;
using Newtonsoft.Json;

namespace LogicLayer
{
    /// <summary>
    /// The Mcss core
    /// </summary>
    public class Mcss
    {
        /// <summary>
        /// Loads settings and builds the server manager in the constructor, and forwards
        /// file-system, config and system calls to the data layer.
        /// </summary>
        private McssDataImplementation _data;
        public ServerManager ServerManager { get; set; }
        public Updater Updater { get; }
        public bool WasPreviouslyUpdated { get; set; }
        public CacheHandler Cache { get; }
        public List<SavedCommand> SavedCommands { get; set; }

        public event Action RequestServerRestart;

        public Mcss()
        {
            _data = new McssDataImplementation();
            Updater = new Updater();
            Cache = new CacheHandler();
            SavedCommands = new List<SavedCommand>();

            // Settings must be loaded before ServerManager is built, since later steps read them
            // through Globals.
            Globals.WindowProperties = _data.LoadFormSizeConfig();
            AppConfig conf = _data.LoadConfig();
            SavedCommands = ConfigTranslator.TranslateSavedCommandConfig(conf.SavedCommands);
            Globals.McssSettings = ConfigTranslator.TranslateSettingsConfig(conf.McssConfig);
            List<ServerType> serverTypes = ConfigTranslator.TranslateServerTypeConfig(conf.ServerTypes);

            // A missing config file is written out at once using the defaults that were just
            // loaded.
            if (Globals.ConfigFileWasMissing)
                SaveConfigs();

            ServerManager = new ServerManager(serverTypes);
            // Must run before the panel-file check below, which uses its result.
            WasPreviouslyUpdated = _data.CleanupAfterUpdate();
            _data.UnpackScintillaDlls();
            _data.RoutinePanelCleanup();

            // Panel files are refreshed after an update, when the folder is empty or missing, or
            // on dev builds.
            if (WasPreviouslyUpdated || IsFolderEmpty(Globals.PathPanelFiles) || Globals.IsDevBuild)
            {
                UpdatePanelFiles();
            }
        }

        #region Minecraft Server Information
        /// <summary>
        /// The guid is unused; every server reports the same cached public IP.
        /// </summary>
        public string GetIpOfServer(Guid guid)
        {
            return Cache.CachedIp;
        }

        public string GetIpOfServer(Guid guid, int serverPort)
        {
            return $"{Cache.CachedIp}:{serverPort}";
        }
        #endregion

        #region File Operations
        public bool IsLocatedInWindowsTempFolder()
        {
            return _data.IsLocatedInWindowsTempFolder();
        }
        
        /// <summary>
        /// Save all Mcss related config files to the system. Configurations not saved exclusively to the mcss config file will not be updated (such as: settings stored in forms like backup settings, server settings etc), as those are handled by their respective classes
        /// </summary>
        public void SaveConfigs()
        {
            AppConfig appConfig = ConfigConstructor.ConvertToAppConfig(Globals.McssSettings, SavedCommands);
            _data.SaveAppConfig(appConfig);
            _data.SaveFormSizeConfig();
        }

        public void UpdateRunOnStartup()
        {
            _data.UpdateRunOnStartup();
        }

        public void UpdatePanelFiles()
        {
            _data.UpdatePanelFiles();
        }
        #endregion

        #region System
        public Dictionary<string, string> FindJavaInstallations()
        {
            return _data.FindJavaInstallations();
        }

        /// <summary>
        /// Creates a dynamic directory based on the specified folder structure.
        /// </summary>
        /// <returns>Returns the directory (excluding the specified directory).</returns>
        public TreeNode CreateDirectoryNodeStructure(string path)
        {
            return _data.CreateDirectoryNode(path);
        }

        /// <summary>
        /// Determine if a path is a file or directory
        /// </summary>
        /// <param name="path">Full path to check</param>
        /// <param name="fileOrFolder">String to check validity of</param>
        /// <returns>True if path points to a directory; false otherwise</returns>
        public bool IsDirectory(string path, string fileOrFolder)
        {
            return _data.IsDirectory(path, fileOrFolder);
        }

        public bool DoesFileExists(string filePath)
        {
            return _data.DoesFileExists(filePath);
        }

        /// <summary>
        /// Determines whether a folder is empty or not
        /// </summary>
        /// <param name="folderPath">Folder to check</param>
        /// <returns>True if folder doesnt exists or has 0 files; false otherwise</returns>
        public bool IsFolderEmpty(string folderPath)
        {
            return _data.IsFolderEmpty(folderPath);
        }

        public int CountFiles(string pathToFolder)
        {
            return _data.CountFiles(pathToFolder);
        }

        public string GetLocalIp()
        {
            return SystemInfo.GetLocalIp();
        }

        public string GetPublicIp()
        {
            return Cache.CachedIp;
        }

        public void ApplyApiServerChanges()
        {
            RequestServerRestart?.Invoke();
        }

        /// <summary>
        /// Ends every java.exe on the machine, including processes this panel did not start.
        /// </summary>
        public void KillAllJavaProcesses()
        {
            try
            {
                RunCmd("taskkill /im java.exe /f");
            }
            catch (Exception ex)
            {
                // Failures are logged and never passed to the caller.
                Logger.Fatal(ex, $"{nameof(Mcss)}.{nameof(KillAllJavaProcesses)}", "");
            }
        }

        /// <summary>
        /// Runs the command in a hidden cmd.exe and blocks the calling thread until it exits.
        /// </summary>
        private static void RunCmd(string arguments)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = "/c " + arguments,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            using Process proc = new Process()
            {
                StartInfo = startInfo
            };
            proc.Start();
            proc.WaitForExit();
        }
        #endregion

        #region Validation
        public bool IsValidFileName(string fileName)
        {
            return _data.IsValidFileName(fileName);
        }
        #endregion
    }
}
