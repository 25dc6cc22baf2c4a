using Logging;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Windows.Forms;

namespace DataAccessLayer.Utils
{
    /// <summary>
    /// File and folder helpers; failures are logged and reported through the return value.
    /// </summary>
    public static class FileSystemHelper
    {
        public static bool SaveFile(string partialPath, string fileName, string contents)
        {
            return SaveFile(Path.Combine(partialPath, fileName), contents);
        }

        public static bool SaveFile(string pathToFile, string contents)
        {
            try
            {
                CreateDirectoryIfMissing(Path.GetDirectoryName(pathToFile));
                File.WriteAllText(pathToFile, contents ?? "");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to save " + pathToFile, nameof(FileSystemHelper));
                return false;
            }
        }

        /// <summary>
        /// The file's text, or "" when it can't be read.
        /// </summary>
        public static string ReadFile(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to read " + path, nameof(FileSystemHelper));
                return "";
            }
        }

        /// <summary>
        /// Reads a file that another process may be writing, such as a running server's log.
        /// </summary>
        public static string ReadFilePassively(string path)
        {
            try
            {
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                using var reader = new StreamReader(stream);
                return reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to read " + path, nameof(FileSystemHelper));
                return "";
            }
        }

        public static void DeleteFile(string serverPath, string relativePath)
        {
            try
            {
                File.Delete(CombineRelative(serverPath, relativePath));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to delete " + relativePath, nameof(FileSystemHelper));
            }
        }

        public static void DeleteFiles(string serverPath, string pattern)
        {
            if (!Directory.Exists(serverPath))
                return;

            foreach (var file in Directory.GetFiles(serverPath, pattern))
                DeleteFile(serverPath, Path.GetFileName(file));
        }

        public static bool DirectoryExists(string path) => Directory.Exists(path);

        public static bool DirectoryExists(string path, string folder) => Directory.Exists(CombineRelative(path, folder));

        public static bool FileExists(string pathToFile) => File.Exists(pathToFile);

        /// <summary>
        /// True for an empty name, one with characters a folder name can't hold, or "." and "..".
        /// </summary>
        public static bool IsInvalidFolderName(string folderName)
        {
            return string.IsNullOrWhiteSpace(folderName)
                   || folderName.Trim('.').Length == 0
                   || folderName.IndexOfAny(Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray()) >= 0;
        }

        /// <summary>
        /// True when the name points below another folder, as in "a\b".
        /// </summary>
        public static bool IsSubDirectory(string folderName)
        {
            return !string.IsNullOrEmpty(folderName) && folderName.Trim('\\', '/').IndexOfAny(new[] { '\\', '/' }) >= 0;
        }

        public static string ReturnPathWithoutFilename(string pathToAServerFile)
        {
            return Path.GetDirectoryName(pathToAServerFile);
        }

        public static string ReturnOnlyFileNameWithoutExtension(string pathToAServerFile)
        {
            return Path.GetFileNameWithoutExtension(pathToAServerFile);
        }

        /// <summary>
        /// True when one of the folders lies inside the other, or both are the same.
        /// </summary>
        public static bool IsNestedDirectory(string path1, string path2)
        {
            string first = NormalizeFolder(path1);
            string second = NormalizeFolder(path2);
            return first.StartsWith(second, StringComparison.OrdinalIgnoreCase) || second.StartsWith(first, StringComparison.OrdinalIgnoreCase);
        }

        public static void CreateDirectoryIfMissing(string path)
        {
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Joins a folder with a path relative to it, which may start with a separator ("\plugins").
        /// </summary>
        internal static string CombineRelative(string folder, string relativePath)
        {
            return Path.Combine(folder, (relativePath ?? "").TrimStart('\\', '/'));
        }

        /// <summary>
        /// A tree node named after the folder whose nodes are its folders, then its files, each
        /// folder with its own content.
        /// </summary>
        internal static TreeNode CreateDirectoryNode(string path)
        {
            var directory = new DirectoryInfo(path);
            var node = new TreeNode(directory.Name);
            if (!directory.Exists)
                return node;

            foreach (var folder in directory.GetDirectories().OrderBy(d => d.Name))
                node.Nodes.Add(CreateDirectoryNode(folder.FullName));
            foreach (var file in directory.GetFiles().OrderBy(f => f.Name))
                node.Nodes.Add(new TreeNode(file.Name));
            return node;
        }

        /// <summary>
        /// The text of one entry of a jar (zip) file, or null when it has none or can't be read.
        /// </summary>
        internal static string ReadJarEntry(string pathToJar, string entryName)
        {
            try
            {
                using var jar = ZipFile.OpenRead(pathToJar);
                var entry = jar.GetEntry(entryName);
                if (entry == null)
                    return null;
                using var reader = new StreamReader(entry.Open());
                return reader.ReadToEnd();
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static T ReadJson<T>(string path) where T : class
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
        }

        internal static bool WriteJson(string path, object value)
        {
            return SaveFile(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        private static string NormalizeFolder(string path)
        {
            return Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }
    }
}
