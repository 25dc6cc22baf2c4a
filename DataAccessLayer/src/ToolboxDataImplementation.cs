/*
 * File-level helpers for the tools screens: listing and reading files in server folders (including
 * gzip-compressed logs), checking a file before import, checking and formatting JSON and YAML
 * text, building a folder tree and reporting system facts. It also runs a server jar installer as
 * a child Java process. That process is kept in _installer so CancelServerInstall can kill it from
 * another thread while RunServerJarInstaller waits on it. Failures mostly come back as false or
 * empty text; FormatJsonString is the one that throws.
 */
using AppGlobals;
using Core.Servers;
using DataAccessLayer.Utils;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.IO.Compression;
using System.Windows.Forms;
using YamlDotNet.RepresentationModel;

namespace DataAccessLayer
{
    /// <summary>
    /// File tools of the server folders, the mod-loader installer and system information.
    /// </summary>
    public class ToolboxDataImplementation
    {
        /// <summary>
        /// Holds the last installer started, or null before the first run. It stays set after the
        /// process exits, and CancelServerInstall checks HasExited for that case.
        /// </summary>
        private Process _installer;

        /// <summary>
        /// The names of the folder's files that match the pattern.
        /// </summary>
        public IEnumerable<string> GetFileNames(string path, string pattern)
        {
            // Only the top-level folder is searched. Names come back without their directory, and
            // a missing folder gives an empty sequence.
            return Directory.Exists(path) ? Directory.GetFiles(path, pattern).Select(Path.GetFileName).ToList() : Enumerable.Empty<string>();
        }

        /// <summary>
        /// A log file's text; a .gz log is decompressed.
        /// </summary>
        public string ReadLogFile(string pathToDirectory, string fileName)
        {
            string path = Path.Combine(pathToDirectory, fileName);
            // The extension test ignores case, so .GZ logs are decompressed too. All other files
            // are read through ReadFilePassively.
            if (!fileName.EndsWith(".gz", StringComparison.OrdinalIgnoreCase))
                return FileSystemHelper.ReadFilePassively(path);

            try
            {
                // Disposing the reader also closes the gzip stream and the file under it.
                using var reader = new StreamReader(new GZipStream(File.OpenRead(path), CompressionMode.Decompress));
                return reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to read " + path, nameof(ToolboxDataImplementation));
                // Only the gzip path maps failures to "" here; plain files rely on
                // ReadFilePassively.
                return "";
            }
        }

        public bool IsValidServerToImport(string pathToAServerFile, string serverFileExtension)
        {
            // The file must exist and its extension must match, ignoring case. serverFileExtension
            // must include the dot, because Path.GetExtension returns values like ".jar".
            return File.Exists(pathToAServerFile) && string.Equals(Path.GetExtension(pathToAServerFile), serverFileExtension, StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerable<string> GetJarFilesInFolder(string path) => GetFileNames(path, "*.jar");

        public IEnumerable<string> GetBatFilesInFolder(string path) => GetFileNames(path, "*.bat");

        public void CancelServerInstall()
        {
            try
            {
                // Only a running installer is killed. The catch also covers the installer exiting
                // between the check and Kill.
                if (_installer != null && !_installer.HasExited)
                    _installer.Kill();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to cancel the installer.", nameof(ToolboxDataImplementation));
            }
        }

        /// <summary>
        /// Runs "java -jar &lt;installer&gt; &lt;parameters&gt;" in the server folder and reports
        /// whether it succeeded.
        /// </summary>
        public void RunServerJarInstaller(ServerDetails serverDetails, string createdServerFileName, string parameters, IProgress<bool> completed)
        {
            try
            {
                // The installer file name is quoted so a name with spaces stays one argument.
                // parameters are appended as they are. With UseShellExecute off, java is found
                // through PATH.
                _installer = Process.Start(new ProcessStartInfo("java", $"-jar \"{createdServerFileName}\" {parameters}")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = serverDetails.Path.Replace('\\', Path.DirectorySeparatorChar)
                });
                // Blocks the calling thread until the installer exits.
                _installer.WaitForExit();
                // Only exit code 0 counts as success.
                completed.Report(_installer.ExitCode == 0);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to run the installer " + createdServerFileName, nameof(ToolboxDataImplementation));
                completed.Report(false);
            }
        }

        public void FetchSystemInformation(IProgress<string> progress)
        {
            // Each fact is reported as its own line, in this order.
            progress.Report($"Operating system: {SystemInfo.GetOperatingSystemName()} ({SystemInfo.GetOperatingSystemType()}, {SystemInfo.GetOperatingSystemArchitecture()})");
            progress.Report($"Memory: {SystemInfo.GetTotalMemoryInGigaBytes()} GB");
            var java = SystemInfo.GetJavaVersion();
            progress.Report($"Java: {java.Platform} ({java.Version})");
            progress.Report($"Local IP: {SystemInfo.GetLocalIp()}");
        }

        public bool ValidateJson(string json)
        {
            try
            {
                // Parsing only checks whether the text throws. Any exception gives false.
                JToken.Parse(json);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool ValidateYaml(string yaml)
        {
            try
            {
                // Loading the whole stream means every YAML document in the text must parse for
                // the result to be true.
                new YamlStream().Load(new StringReader(yaml));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string FormatJsonString(string json)
        {
            // Unlike ValidateJson, invalid input throws here, so callers should validate first.
            return JToken.Parse(json).ToString(Formatting.Indented);
        }

        public TreeNode CreateDirectoryNodeStructure(string path) => FileSystemHelper.CreateDirectoryNode(path);

        public string GetFileContents(string rootPath, string relativeFileLocation)
        {
            return FileSystemHelper.ReadFilePassively(FileSystemHelper.CombineRelative(rootPath, relativeFileLocation));
        }
    }
}
