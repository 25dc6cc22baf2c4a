/*
 * Manages the plugin jars in one folder by file name: a jar is enabled when its name ends in .jar
 * and disabled when it ends in .jar.disabled, and toggling renames between the two. Listing builds
 * PluginFileDetails from the file system alone; GetPlugins then opens each jar to read its
 * plugin.yml with a shared YAML deserializer. Failures in deleting, toggling and YAML parsing are
 * logged and turned into return values instead of exceptions.
 */
using Core.ServerAssets.Plugin;
using Core.ServerAssets.Plugin.ConfigYml;
using Logging;
using DataAccessLayer.Utils;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace DataAccessLayer
{
    /// <summary>
    /// A plugin jar in a server's plugin folder. A disabled plugin's file ends in ".disabled".
    /// </summary>
    public class PluginFileDetails
    {
        public PluginYml PluginYml { get; set; }
        public bool IsEnabled { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// The file's path inside the plugin folder.
        /// </summary>
        public string FileRelativeLocation { get; set; }
        public string FileLocation { get; set; }
        /// <summary>
        /// Size in kilobytes.
        /// </summary>
        public long FileSize { get; set; }
    }

    /// <summary>
    /// Lists, enables, disables and deletes the plugin jars of a folder, reading each jar's
    /// plugin.yml.
    /// </summary>
    public class PluginManagerDataImplementation
    {
        private const string DisabledSuffix = ".disabled";

        /// <summary>
        /// Unknown plugin.yml keys are ignored instead of failing the whole read.
        /// </summary>
        private static readonly IDeserializer Yaml = new DeserializerBuilder()
            .WithNamingConvention(new PluginYmlNamingConvention())
            .IgnoreUnmatchedProperties()
            .Build();

        public IEnumerable<PluginFileDetails> GetBasicPluginInfo(string path)
        {
            if (!Directory.Exists(path))
                return Enumerable.Empty<PluginFileDetails>();

            // Only the folder's top level is scanned, and the suffix checks ignore case;
            // FileRelativeLocation gets the bare file name, the same as FileName.
            return Directory.GetFiles(path)
                .Where(f => f.EndsWith(".jar", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".jar" + DisabledSuffix, StringComparison.OrdinalIgnoreCase))
                .Select(f => new PluginFileDetails
                {
                    IsEnabled = !f.EndsWith(DisabledSuffix, StringComparison.OrdinalIgnoreCase),
                    FileName = Path.GetFileName(f),
                    FileRelativeLocation = Path.GetFileName(f),
                    FileLocation = f,
                    FileSize = new FileInfo(f).Length / 1024
                })
                .ToList();
        }

        public IEnumerable<PluginFileDetails> GetPlugins(string path)
        {
            var plugins = GetBasicPluginInfo(path).ToList();
            // A plugin.yml that fails to parse gives that plugin an empty PluginYml and does not
            // stop the others.
            foreach (var plugin in plugins)
                plugin.PluginYml = ReadPluginYml(plugin.FileLocation);
            return plugins;
        }

        public PluginToggleResult EnablePlugin(string path) => Toggle(path, true);

        public PluginToggleResult DisablePlugin(string path) => Toggle(path, false);

        public bool DeletePlugin(string path)
        {
            try
            {
                File.Delete(path);
                // Success is judged by the file being gone afterwards.
                return !File.Exists(path);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to delete plugin " + path, nameof(PluginManagerDataImplementation));
                return false;
            }
        }

        private static PluginToggleResult Toggle(string path, bool enable)
        {
            bool isEnabled = !path.EndsWith(DisabledSuffix, StringComparison.OrdinalIgnoreCase);
            // Example: disabling a.jar targets a.jar.disabled, enabling a.jar.disabled targets
            // a.jar, and asking for the state a file already has keeps its path.
            string target = enable
                ? (isEnabled ? path : path.Substring(0, path.Length - DisabledSuffix.Length))
                : (isEnabled ? path + DisabledSuffix : path);
            try
            {
                // No rename is done when the file is already in the wanted state, and the result
                // still reports success.
                if (target != path)
                    File.Move(path, target);
                return new PluginToggleResult { WasSuccess = true, IsEnabled = enable, FileLocation = target };
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to toggle plugin " + path, nameof(PluginManagerDataImplementation));
                // On failure the result keeps the old path and the state the name showed before
                // the call.
                return new PluginToggleResult { WasSuccess = false, IsEnabled = isEnabled, FileLocation = path };
            }
        }

        /// <summary>
        /// The jar's plugin.yml, or an empty one when it has none or it can't be read.
        /// </summary>
        private static PluginYml ReadPluginYml(string pathToJar)
        {
            string yml = FileSystemHelper.ReadJarEntry(pathToJar, "plugin.yml");
            try
            {
                // A missing entry and an empty document, which deserializes to null, both give a
                // new PluginYml.
                return yml == null ? new PluginYml() : Yaml.Deserialize<PluginYml>(yml) ?? new PluginYml();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to read plugin.yml of " + pathToJar, nameof(PluginManagerDataImplementation));
                return new PluginYml();
            }
        }
    }

    /// <summary>
    /// plugin.yml's keys: hyphenated ("api-version"), except "softdepend".
    /// </summary>
    internal class PluginYmlNamingConvention : INamingConvention
    {
        /// <summary>
        /// SoftDepend maps to "softdepend"; every other property goes through the hyphenated
        /// convention, so ApiVersion becomes "api-version".
        /// </summary>
        public string Apply(string value) => value == nameof(PluginYml.SoftDepend) ? "softdepend" : HyphenatedNamingConvention.Instance.Apply(value);

        public string Reverse(string value) => HyphenatedNamingConvention.Instance.Reverse(value);
    }
}
