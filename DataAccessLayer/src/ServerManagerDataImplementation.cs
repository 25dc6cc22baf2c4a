/*
 * Reads and writes the files that make up each server: one folder per server under
 * Globals.PathInstances, recognised by the InstanceConfigFileName JSON inside it. Folder creation,
 * copying, renaming and deletion sit beside readers for server.properties, config.yml, the startup
 * .bat file, the console log and the server jar's own metadata. Long-running operations report
 * through IProgress callbacks instead of return values. Most methods catch every exception, log it
 * and hand back a neutral value (0, null, "", false or a default config), so callers must check
 * results rather than wait for a throw. Every server.properties access goes through
 * PathToServerProperties.
 */
using Core;
using Core.Events;
using Core.ServerAssets.Installer;
using Core.Servers;
using DataAccessLayer.Configuration.Server;
using DataAccessLayer.Utils;
using Logging;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace DataAccessLayer
{
    /// <summary>
    /// The files of the server folders under Globals.PathInstances.
    /// </summary>
    public class ServerManagerDataImplementation
    {
        /// <summary>
        /// LoadServerPaths treats a folder as a server only when this file is in it, and
        /// ReadInstanceConfig reads it from the same place.
        /// </summary>
        private const string InstanceConfigFileName = "mcss_server_config.json";

        public long GetServerDiskSizeInMegabytes(string path)
        {
            try
            {
                // Sums the length of every file in all subfolders, then integer division truncates
                // to whole mebibytes: 3,500,000 bytes gives 3, and anything under 1,048,576 bytes
                // gives 0.
                return new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) / (1024 * 1024);
            }
            catch (Exception)
            {
                // Any failure, such as a missing folder or an unreadable subfolder, also gives 0.
                return 0;
            }
        }

        /// <summary>
        /// The folders under PathInstances that hold a server config.
        /// </summary>
        public IEnumerable<string> LoadServerPaths()
        {
            // A missing instances root yields an empty sequence instead of letting GetDirectories
            // throw.
            if (!Directory.Exists(Globals.PathInstances))
                return Enumerable.Empty<string>();

            // Sorting by full path orders servers by folder name. ToList reads the filesystem
            // once, here, rather than on each enumeration.
            return Directory.GetDirectories(Globals.PathInstances)
                .Where(d => File.Exists(Path.Combine(d, InstanceConfigFileName)))
                .OrderBy(d => d)
                .ToList();
        }

        public ServerConfig ReadInstanceConfig(string serverPath)
        {
            try
            {
                // A file that deserialises to null also gives a default ServerConfig.
                return FileSystemHelper.ReadJson<ServerConfig>(Path.Combine(serverPath, InstanceConfigFileName)) ?? new ServerConfig();
            }
            catch (Exception ex)
            {
                // Read or parse failures are logged and replaced by a default config, so this
                // method never returns null.
                Logger.Error(ex, "Failed to read the server config of " + serverPath, nameof(ServerManagerDataImplementation));
                return new ServerConfig();
            }
        }

        public bool SaveInstanceConfig(string pathConfig, ServerConfig serverConfig)
        {
            // Takes the full config file path, unlike ReadInstanceConfig, which takes the server
            // folder and appends InstanceConfigFileName itself.
            return FileSystemHelper.WriteJson(pathConfig, serverConfig);
        }

        /// <summary>
        /// Makes the server's folder with its server file named after the type, the accepted EULA
        /// and a server.properties holding the port, then reports the server.
        /// </summary>
        public void CreateServer(Server server, bool acceptEula, string pathToServerFile, JarInstaller jarInstaller, IProgress<NewServerCreatedProgress> completed)
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists, so an existing
                // folder is reused.
                Directory.CreateDirectory(server.Path);
                // For example, type name "Example" with extension ".jar" gives "Example.jar".
                // UpdateServer builds the same name from the same two parts when it replaces the
                // file.
                string serverFileName = server.ServerType.Name + server.ServerType.FileExtension;
                // Overwrite is on, so running creation again replaces an earlier copy.
                File.Copy(pathToServerFile, Path.Combine(server.Path, serverFileName), true);

                // Without acceptance, no eula.txt is written.
                if (acceptEula)
                    File.WriteAllText(Path.Combine(server.Path, "eula.txt"), "eula=true" + Environment.NewLine);

                // Only types flagged HasServerProperties get a server.properties, built from
                // nothing but the server's port.
                if (server.ServerType.HasServerProperties)
                    SaveServerProperties(new ServerProperties(server.ServerPort).ToString(), server.Path);

                // Reported only after every file is written. On any exception only the log below
                // is written, and completed never hears of the failure.
                completed.Report(new NewServerCreatedProgress(server, server.Details(), serverFileName));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to create server " + server.Name, nameof(ServerManagerDataImplementation));
            }
        }

        /// <summary>
        /// Copies the source folder (or the folder of a source file) into the server's folder and
        /// writes the server's own port into the copied server.properties.
        /// </summary>
        public void CopyServerFiles(Server server, string folderName, string source, IProgress<ProgressEventArgs> progress, IProgress<Server> completed)
        {
            try
            {
                // A source that is not an existing folder is taken as a file path, and that file's
                // parent folder is copied. Picking the server jar therefore imports the whole
                // folder around it.
                string sourceFolder = Directory.Exists(source) ? source : Path.GetDirectoryName(source);
                foreach (var file in Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories))
                {
                    // Cuts the source prefix and any leading separator to get the relative path.
                    // For example, source C:\a and file C:\a\world\level.dat give world\level.dat
                    // under server.Path.
                    string target = Path.Combine(server.Path, file.Substring(sourceFolder.Length).TrimStart('\\', '/'));
                    // GetFiles lists files only, so each file's subfolder is created here. Empty
                    // source folders are not recreated.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                    // One progress message is sent per copied file.
                    progress.Report(new ProgressEventArgs("Copied " + file));
                }

                // Runs after the copy, so the imported server.properties is edited in place: its
                // other keys are kept and only the port becomes this server's.
                if (server.ServerType.HasServerProperties && File.Exists(PathToServerProperties(server.Path)))
                {
                    var properties = LoadServerProperties(server.Path);
                    properties.SetServerPort(server.ServerPort.ToString());
                    SaveServerProperties(properties.ToString(), server.Path);
                }

                progress.Report(new ProgressEventArgs($"Copied the files of {folderName}."));
                // completed is reached only after the full copy. On failure the progress channel
                // gets the error text and completed is never reported.
                completed.Report(server);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to copy server files from " + source, nameof(ServerManagerDataImplementation));
                progress.Report(new ProgressEventArgs("Failed to copy the server files: " + ex.Message));
            }
        }

        public void UpdateServer(string newJar, string serverPath, string typeName, string extension, IProgress<bool> completed)
        {
            try
            {
                // Overwrites the server file with newJar, using the same type name plus extension
                // naming as CreateServer. completed receives false instead of an exception.
                File.Copy(newJar, Path.Combine(serverPath, typeName + extension), true);
                completed.Report(true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to update the server file of " + serverPath, nameof(ServerManagerDataImplementation));
                completed.Report(false);
            }
        }

        public void DeleteServerConfig(string pathConfig, IProgress<bool> completed)
        {
            // File.Delete does nothing for a missing file, so a missing config still reports true.
            File.Delete(pathConfig);
            completed.Report(true);
        }

        public void DeleteServer(string serverPath, IProgress<bool> completed)
        {
            try
            {
                // Recursive deletion removes the folder with everything in it.
                Directory.Delete(serverPath, true);
                completed.Report(true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to delete " + serverPath, nameof(ServerManagerDataImplementation));
                completed.Report(false);
            }
        }

        /// <summary>
        /// A null fileName is treated as empty, so the check falls on the folder path itself, and
        /// File.Exists is false for a directory.
        /// </summary>
        public bool DoesFileExist(string folder, string fileName) => File.Exists(Path.Combine(folder, fileName ?? ""));

        public bool DoesFileExist(string fullPath) => File.Exists(fullPath);

        /// <summary>
        /// The jar the .bat file starts ("-jar name.jar"), inside the server folder, or null.
        /// </summary>
        public string DetermineServerFilePathFromBatFile(string serverPath, string batName)
        {
            try
            {
                // Takes the first -jar argument, quoted or not, that ends in .jar with no spaces,
                // ignoring case. For example, java -Xmx2G -jar "server.jar" nogui gives
                // server.jar.
                var match = Regex.Match(File.ReadAllText(Path.Combine(serverPath, batName)), @"-jar\s+""?([^""\s]+\.jar)", RegexOptions.IgnoreCase);
                // The jar name is resolved relative to the server folder. A .bat file with no -jar
                // match gives null.
                return match.Success ? FileSystemHelper.CombineRelative(serverPath, match.Groups[1].Value) : null;
            }
            catch (Exception)
            {
                // A missing or unreadable .bat file also gives null.
                return null;
            }
        }

        public bool HasServerIcon(string serverPath) => File.Exists(Path.Combine(serverPath, "server-icon.png"));

        public bool SetServerIcon(string serverPath, string pathToIcon)
        {
            try
            {
                // Overwrite is on, so a new icon replaces any existing server-icon.png.
                File.Copy(pathToIcon, Path.Combine(serverPath, "server-icon.png"), true);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to set the server icon", nameof(ServerManagerDataImplementation));
                return false;
            }
        }

        public bool RemoveServerIcon(string pathToIcon)
        {
            try
            {
                // Takes the icon's full path, unlike SetServerIcon, which takes the server folder.
                File.Delete(pathToIcon);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to remove the server icon", nameof(ServerManagerDataImplementation));
                return false;
            }
        }

        /// <summary>
        /// DetermineServerVersion falls back to this manifest text when the jar has no
        /// version.json.
        /// </summary>
        public string ReadMetaInfManifest(string pathToJar) => FileSystemHelper.ReadJarEntry(pathToJar, "META-INF/MANIFEST.MF");

        public string CombinePath(string pathToBaseFolder, string relativeLocation) => FileSystemHelper.CombineRelative(pathToBaseFolder, relativeLocation);

        /// <summary>
        /// Renames a server folder under PathInstances; the new path, or "" when it failed.
        /// </summary>
        public string UpdatePath(string oldName, string newName)
        {
            try
            {
                string newPath = Path.Combine(Globals.PathInstances, newName);
                // The old name is trimmed of leading and trailing slashes, so a stored name like
                // \server still resolves under PathInstances. Directory.Move throws when the
                // target exists, and the catch turns that into "".
                Directory.Move(Path.Combine(Globals.PathInstances, oldName.Trim('\\', '/')), newPath);
                return newPath;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Failed to rename {oldName} to {newName}", nameof(ServerManagerDataImplementation));
                // An empty string marks failure, so callers must check it before using the path.
                return "";
            }
        }

        public bool SaveServerConfig(string serverPath, string relativeSettingsFile, string config)
        {
            // relativeSettingsFile is resolved against the server folder. The result is the
            // helper's success flag.
            return FileSystemHelper.SaveFile(FileSystemHelper.CombineRelative(serverPath, relativeSettingsFile), config);
        }

        public string LoadServerConfig(string serverPath, string relativeSettingsFile)
        {
            return FileSystemHelper.ReadFile(FileSystemHelper.CombineRelative(serverPath, relativeSettingsFile));
        }

        /// <summary>
        /// The port of a proxy's config.yml listener, else server.properties' server-port, else 0.
        /// </summary>
        public int GetServerPortFromNetworkConfig(string serverPath)
        {
            string configYml = Path.Combine(serverPath, "config.yml");
            if (File.Exists(configYml))
            {
                var match = Regex.Match(File.ReadAllText(configYml), @"host:\s*['""]?[^\s'""]*:(\d+)");
                if (match.Success)
                    return int.Parse(match.Groups[1].Value);
            }

            // Without a config.yml match, the port falls back to server.properties, and it is 0
            // when neither file exists.
            return File.Exists(PathToServerProperties(serverPath)) ? LoadServerProperties(serverPath).GetServerPort() : 0;
        }

        public string LoadServerPropertiesAsBlob(string serverPath) => FileSystemHelper.ReadFile(PathToServerProperties(serverPath));

        public ServerProperties LoadServerProperties(string serverPath)
        {
            string path = PathToServerProperties(serverPath);
            // A missing file gives an empty ServerProperties rather than an exception.
            return new ServerProperties(File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>());
        }

        /// <summary>
        /// Note the argument order: the file's text comes first, then the server folder.
        /// </summary>
        public bool SaveServerProperties(string properties, string serverPath) => FileSystemHelper.SaveFile(PathToServerProperties(serverPath), properties);

        /// <summary>
        /// The last lines of the server's logs/latest.log.
        /// </summary>
        public IEnumerable<string> LoadConsoleFromLog(string serverPath, int lines)
        {
            string log = Path.Combine(serverPath, "logs", "latest.log");
            if (!File.Exists(log))
                return Enumerable.Empty<string>();

            // Splitting on both CRLF and LF handles either line ending. Blank lines are dropped
            // and do not count toward the limit.
            var all = FileSystemHelper.ReadFilePassively(log).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Keeps only the last lines entries. For example, 500 lines with lines = 100 skip 400.
            // With fewer lines than requested, Math.Max keeps the skip at 0 and everything is
            // returned.
            return all.Skip(Math.Max(0, all.Length - lines)).ToList();
        }

        /// <summary>
        /// A path under PathInstances for the folder name that no folder uses yet.
        /// </summary>
        public string GenerateServerPath(string folderName)
        {
            string path = Path.Combine(Globals.PathInstances, folderName);
            // Tries the plain name first, then _1, _2 and so on until a name is free. If MyServer
            // and MyServer_1 exist, MyServer_2 is returned. The folder is not created here.
            for (int i = 1; Directory.Exists(path); i++)
                path = Path.Combine(Globals.PathInstances, $"{folderName}_{i}");
            return path;
        }

        public string GenerateChecksumForServerFile(string pathToServerFile)
        {
            try
            {
                using var sha = SHA256.Create();
                using var stream = File.OpenRead(pathToServerFile);
                // The SHA-256 hash as 64 lowercase hex characters with the dashes removed. Any
                // failure gives "".
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// The version named in the jar's version.json, else its manifest's Implementation-Version,
        /// else "".
        /// </summary>
        public string DetermineServerVersion(string pathToServerFile)
        {
            try
            {
                // version.json inside the jar is checked before the manifest.
                string versionJson = FileSystemHelper.ReadJarEntry(pathToServerFile, "version.json");
                if (versionJson != null)
                    return (string)JObject.Parse(versionJson)["id"] ?? "";

                // A missing manifest is matched as empty text, so the match just fails and gives
                // "".
                var match = Regex.Match(ReadMetaInfManifest(pathToServerFile) ?? "", @"Implementation-Version:\s*(\S+)");
                return match.Success ? match.Groups[1].Value : "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static string PathToServerProperties(string serverPath) => Path.Combine(serverPath, "server.properties");
    }
}
