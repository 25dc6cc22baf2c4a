/*
 * Manages the plugin files in a folder. Each operation is handed to
 * PluginManagerDataImplementation on a background task, and its result is reported through events
 * tagged with the caller's eventId. Loading walks the plugins one at a time, turns each into a
 * PluginInfo and raises PluginFound through Progress objects, then PluginLoadComplete. A shared
 * cancellation source lets CancelPluginLoad stop a load that is running. Enable, disable and
 * delete raise their events straight from worker threads, and the bulk toggles run single toggles
 * in parallel before raising ToggleAllCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Events;
using Core.ServerAssets.Plugin;
using Core.ServerAssets.Plugin.ConfigYml;
using DataAccessLayer;

namespace LogicLayer;

public class PluginManager
{
    /// <summary>
    /// All file access goes through this one data object, which every background task started here
    /// shares, including the parallel bulk toggles.
    /// </summary>
    private PluginManagerDataImplementation _data;

    public PluginManager()
    {
        _data = new PluginManagerDataImplementation();
        _cancellationTokenSource = new CancellationTokenSource();
    }
    
    public event Action<PluginFoundEventArgs> PluginFound;
    public event Action<PluginRemovedEventArgs> PluginRemoved;
    public event Action<PluginStatusChangedEventArgs> PluginStatusChanged;
    public event Action<SimpleEventArgs> ToggleAllCompleted;
    public event Action<SimpleEventArgs> PluginLoadComplete;
    /// <summary>
    /// Its token is read when a load starts, so a running load keeps the token it captured even
    /// after CancelPluginLoad swaps in a new source.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    public void LoadPluginsAsync(string pathToFolder, Guid eventId)
    {
        // Progress captures the SynchronizationContext current when this method runs, so
        // PluginFound and PluginLoadComplete are raised there, for example on a UI thread, and not
        // on the worker thread; with no context they run on the thread pool.
        var pluginFound = new Progress<PluginInfo>(pluginInfo =>
            PluginFound?.Invoke(new Core.Events.PluginFoundEventArgs(eventId)
            {
                PluginInfo = pluginInfo
            }));

        var loadCompleted = new Progress<bool>(success =>
            PluginLoadComplete?.Invoke(new Core.Events.SimpleEventArgs(eventId)));

        var token = _cancellationTokenSource.Token;
        // The caller gets no task back; the events are the only signal of progress and completion.
        Task.Run(() => LoadPlugins(pathToFolder, eventId, pluginFound, loadCompleted, token));
    }

    public void CancelPluginLoad()
    {
        // Cancelling stops the running loop before its next report, and the new source made
        // afterwards lets the next LoadPluginsAsync start uncancelled.
        if (_cancellationTokenSource != null) _cancellationTokenSource.Cancel();
        
        _cancellationTokenSource = new CancellationTokenSource();
    }
    
    public void EnableAllPluginsAync(string pathToPlugins, Guid eventId)
    {
        Task.Run(() =>
        {
            var pluginFiles = _data.GetBasicPluginInfo(pathToPlugins);

            // Toggles run concurrently, so PluginStatusChanged can be raised from several pool
            // threads at once and in no fixed order.
            Parallel.ForEach(pluginFiles, file =>
            {
                if (file.IsEnabled) return;

                // Each toggle is waited for, so ToggleAllCompleted fires after every
                // PluginStatusChanged.
                EnablePluginAsync(file.FileLocation, eventId).Wait();
            });

            ToggleAllCompleted?.Invoke(new Core.Events.SimpleEventArgs(eventId));
        });
    }
    
    public void DisableAllPluginsAsync(string pathToPlugins, Guid eventId)
    {
        Task.Run(() =>
        {
            var pluginFiles = _data.GetBasicPluginInfo(pathToPlugins);

            Parallel.ForEach(pluginFiles, file =>
            {
                // Only enabled plugins are disabled; plugins that are already disabled raise no
                // event.
                if (file.IsEnabled == false) return;

                DisablePluginAsync(file.FileLocation, eventId).Wait();
            });
            
            ToggleAllCompleted?.Invoke(new Core.Events.SimpleEventArgs(eventId));
        });
    }

    public Task EnablePluginAsync(string pathToPlugin, Guid eventId)
    {
        return Task.Run(() =>
        {
            var result = _data.EnablePlugin(pathToPlugin);
            // Raised directly on the worker thread, not through Progress, so handlers must marshal
            // to a UI thread themselves.
            PluginStatusChanged?.Invoke(new Core.Events.PluginStatusChangedEventArgs(eventId)
                { PluginToggleResult = result });
        });
    }
    
    public Task DisablePluginAsync(string pathToPlugin, Guid eventId)
    {
        return Task.Run(() =>
        {
            var result = _data.DisablePlugin(pathToPlugin);
            PluginStatusChanged?.Invoke(new Core.Events.PluginStatusChangedEventArgs(eventId)
                { PluginToggleResult = result });
        });
    }
    
    public void DeletePluginAsync(string pathToPlugin, Guid eventId)
    {
        Task.Run(() =>
        {
            // The event carries the path so listeners can tell which entry was removed, with
            // WasSuccess holding the data layer's result.
            bool result = _data.DeletePlugin(pathToPlugin);
            PluginRemoved?.Invoke(new Core.Events.PluginRemovedEventArgs(eventId)
            {
                PathToDeletedPlugin = pathToPlugin, 
                WasSuccess = result
            });
        });
    }
    
    private void LoadPlugins(string pathToFolder, Guid eventId, IProgress<PluginInfo> pluginFound, IProgress<bool> loadCompleted, CancellationToken cancellationToken)
    {
        var pluginFiles = _data.GetPlugins(pathToFolder);

        // A null or empty result becomes an empty sequence, so the loop is skipped and only the
        // completion is reported.
        if (pluginFiles == null || pluginFiles.Count() <= 0)
        {
            pluginFiles = Enumerable.Empty<PluginFileDetails>();
        }
        
        foreach (var plugin in pluginFiles)
        {
            var pluginInfo = new Core.ServerAssets.Plugin.PluginInfo()
            {
                Name = plugin.PluginYml.Name,
                Description = plugin.PluginYml.Description,
                Website = plugin.PluginYml.Website,
                Version = plugin.PluginYml.Version,
                ApiVersion = plugin.PluginYml.ApiVersion,
                IsEnabled = plugin.IsEnabled,
                FileName = plugin.FileName,
                FileRelativeLocation = plugin.FileRelativeLocation,
                FileLocation = plugin.FileLocation,
                FileSizeInKiloByte = plugin.FileSize,
                Main = plugin.PluginYml.Main,
                Authors = plugin.PluginYml.GetDistinctAuthors(),
                Dependencies = plugin.PluginYml.Depend,
                SoftDependencies = plugin.PluginYml.SoftDepend,
                Commands = plugin.PluginYml.Commands,
                Permissions = plugin.PluginYml.Permissions
            };

            // Missing commands or permissions sections become empty dictionaries, so consumers
            // never see null collections.
            if (pluginInfo.Commands == null)
            {
                pluginInfo.Commands = new Dictionary<string, PluginCommand>();
            }

            if (pluginInfo.Permissions == null)
            {
                pluginInfo.Permissions = new Dictionary<string, PluginPermission>();
            }

            // Reverse buffers the entries first, so null values are replaced while a copy is
            // iterated, not the live dictionary; this loop and the permissions loop below give
            // each entry with no body a default object.
            foreach (var command in pluginInfo.Commands.Reverse())
            {
                if (command.Value == null)
                {
                    pluginInfo.Commands[command.Key] = new Core.ServerAssets.Plugin.ConfigYml.PluginCommand();
                }
            }
            
            foreach (var permission in pluginInfo.Permissions.Reverse())
            {
                if (permission.Value == null)
                {
                    pluginInfo.Permissions[permission.Key] = new PluginPermission();
                }
            }
                        
            // Returning here skips the completion report, so PluginLoadComplete does not fire for
            // a cancelled load.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (pluginFound != null)
            {
                pluginFound.Report(pluginInfo);
            }
            
            // Paces the reports: forty plugins take at least one second.
            Thread.Sleep(25);
        }

        // Notify that the load was completed
        if (loadCompleted != null)
        {
            // The flag is always true, and the handler set up in LoadPluginsAsync ignores it.
            loadCompleted.Report(true);
        }
    }
}
