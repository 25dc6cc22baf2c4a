/*
 * Toolbox gives the UI one object for file, log, validation and installer work, mostly by
 * forwarding to the static FileSystemHelper or to a ToolboxDataImplementation created once in the
 * constructor. Some methods add their own handling: log listings merge plain and gzipped logs, and
 * the jar and bat searches return an empty sequence for a null or empty folder. The jar installer
 * and the system information fetch run on a thread-pool task and report back only through Progress
 * objects that raise this class's events. Handlers should be attached before either operation
 * starts so that no report is missed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Core.Servers;
using DataAccessLayer;
using DataAccessLayer.Utils;
using Core.ServerAssets.Installer;

namespace LogicLayer
{
    public class Toolbox
    {
        /// <summary>
        /// Raised once for each text chunk the data layer reports. Progress&lt;T&gt; posts to the
        /// synchronization context captured when it is created, so a call from a UI thread gets its
        /// handlers run on that thread.
        /// </summary>
        public event System.Action<string> FetchedSystemInformationProgress;
        /// <summary>
        /// Raised with the success flag the installer reports through the Progress built in
        /// RunServerJarInstaller.
        /// </summary>
        public event System.Action<bool> ServerJarInstallerCompleted;
        /// <summary>
        /// Shared by every data-backed method and set only in the constructor, so it is non-null
        /// for the life of the object.
        /// </summary>
        private ToolboxDataImplementation _data { get; set; }

        public Toolbox()
        {
            _data = new ToolboxDataImplementation();
        }

        public bool SaveFile(string partialPath, string fileName, string contents)
        {
            return FileSystemHelper.SaveFile(partialPath, fileName, contents);
        }

        public bool SaveFile(string pathToFile, string contents)
        {
            return FileSystemHelper.SaveFile(pathToFile, contents);
        }

        public IEnumerable<string> GetConfigFileNames(string path)
        {
            return _data.GetFileNames(path, "*.yml");
        }

        public IEnumerable<string> GetLogFileNames(string path)
        {
            // A null result from either search becomes an empty sequence, so Concat does not
            // throw. Two .log files and one .log.gz file give three names, with the plain files
            // first.
            var plainFiles = _data.GetFileNames(path, "*.log") ?? Enumerable.Empty<string>();
            var zippedFiles = _data.GetFileNames(path, "*.log.gz") ?? Enumerable.Empty<string>();

            return plainFiles.Concat(zippedFiles);
        }

        public string ReadFile(string path)
        {
            return FileSystemHelper.ReadFile(path);
        }

        public string ReadFilePassively(string path)
        {
            return FileSystemHelper.ReadFilePassively(path);
        }

        public string ReadLogFile(string pathToDirectory, string fileName)
        {
            return _data.ReadLogFile(pathToDirectory, fileName);
        }

        public void DeleteFile(string serverPath, string relativePath)
        {
            FileSystemHelper.DeleteFile(serverPath, relativePath);
        }

        public void DeleteLogFiles(string serverPath)
        {
            FileSystemHelper.DeleteFiles(serverPath, "*.log");
            // Runs a second pass for compressed logs, matching the two patterns used by
            // GetLogFileNames.
            FileSystemHelper.DeleteFiles(serverPath, "*.log.gz");
        }

        public bool DirectoryExists(string path)
        {
            return FileSystemHelper.DirectoryExists(path);
        }

        public bool DirectoryExists(string path, string folder)
        {
            return FileSystemHelper.DirectoryExists(path, folder);
        }

        public bool FileExists(string pathToFile)
        {
            return FileSystemHelper.FileExists(pathToFile);
        }

        public bool IsInvalidFolderName(string folderName)
        {
            return FileSystemHelper.IsInvalidFolderName(folderName);
        }

        public bool IsSubDirectory(string folderName)
        {
            return FileSystemHelper.IsSubDirectory(folderName);
        }

        public bool IsValidServerToImport(string pathToAServerFile, string serverFileExtension)
        {
            return _data.IsValidServerToImport(pathToAServerFile, serverFileExtension);
        }

        public string ReturnPathWithoutFilename(string pathToAServerFile)
        {
            return FileSystemHelper.ReturnPathWithoutFilename(pathToAServerFile);
        }

        public string ReturnOnlyFileNameWithoutExtension(string pathToAServerFile)
        {
            return FileSystemHelper.ReturnOnlyFileNameWithoutExtension(pathToAServerFile);
        }

        public bool IsNestedDirectory(string path1, string path2)
        {
            return FileSystemHelper.IsNestedDirectory(path1, path2);
        }

        public IEnumerable<string> GetJarFilesInFolder(string pathToFolderToSearch)
        {
            // A null or empty path returns an empty sequence without calling the data layer. A
            // whitespace-only path is still passed through.
            if (!string.IsNullOrEmpty(pathToFolderToSearch))
            {
                return _data.GetJarFilesInFolder(pathToFolderToSearch);
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }

        public IEnumerable<string> GetBatFilesInFolder(string pathToFolderToSearch)
        {
            // Same guard as GetJarFilesInFolder.
            if (!string.IsNullOrEmpty(pathToFolderToSearch))
            {
                return _data.GetBatFilesInFolder(pathToFolderToSearch);
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }
        public void CancelServerInstall()
        {
            _data.CancelServerInstall();
        }

        /// <summary>
        /// Returns at once. The outcome arrives later only through ServerJarInstallerCompleted.
        /// </summary>
        public void RunServerJarInstaller(ServerDetails serverDetails, string createdServerFileName, JarInstaller detectedJarInstaller)
        {
            // Built on the calling thread before Task.Run, so the completion event is posted back
            // to the caller's synchronization context.
            var installationCompleted = new Progress<bool>(success =>
            {
                ServerJarInstallerCompleted?.Invoke(success);
            });

            string parameters = "";
            // Only Forge and NeoForge have arguments. Any other installer value leaves parameters
            // empty, and the jar is run with no extra arguments.
            switch (detectedJarInstaller)
            {
                case JarInstaller.Forge:
                    {
                        parameters = "--installServer";
                        break;
                    }
                case JarInstaller.NeoForge:
                    {
                        parameters = "server -downloadMinecraft";
                        break;
                    }
            }
            // The Task is not returned, so callers cannot await it and depend on the event
            // instead.
            System.Threading.Tasks.Task.Run(() => _data.RunServerJarInstaller(serverDetails, createdServerFileName, parameters, installationCompleted));
        }

        public void FetchSystemInformation()
        {
            // Created before Task.Run for the same reason as in RunServerJarInstaller: each report
            // is raised on the caller's context.
            var systemInfoAdded = new Progress<string>(text =>
            {
                FetchedSystemInformationProgress?.Invoke(text);
            });

            // Fire-and-forget like the installer. Results arrive piece by piece through
            // FetchedSystemInformationProgress.
            System.Threading.Tasks.Task.Run(() => _data.FetchSystemInformation(systemInfoAdded));
        }

        public bool ValidateJson(string json)
        {
            return _data.ValidateJson(json);
        }

        public bool ValidateYaml(string yaml)
        {
            return _data.ValidateYaml(yaml);
        }

        public string FormatJsonString(string json)
        {
            return _data.FormatJsonString(json);
        }

        /// <summary>
        /// Returns a WinForms TreeNode built by the data layer's CreateDirectoryNodeStructure, so
        /// the result can be added straight to a TreeView.
        /// </summary>
        public TreeNode CreateFileNodeStructure(string path)
        {
            return _data.CreateDirectoryNodeStructure(path);
        }

        public string GetFileContents(string path, string relativeFileLocation)
        {
            //The path is the full path to the directory we are searching in, and the relativeFileLocation is exactly what
            //it is, but to add context it's not relative to any particular folder or where the MCSS.exe is.  It's relative
            //to the root directory we specified. ( Full path - root directory = relative path ).
            return _data.GetFileContents(path, relativeFileLocation);
        }
    }
}
