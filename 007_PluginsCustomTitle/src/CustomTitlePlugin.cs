/*
 * Sets up custom title rules at construction and keeps the jump-list recent-file retriever
 * switched on or off to match the global settings. First it moves an older CustomTitle.txt from
 * the data directory to the retriever's local rules path. Then it writes default rules to that
 * path if no file is there. After that it subscribes to settings changes and applies the current
 * snapshot. Dispose ends that subscription and disposes the title retriever.
 */
using System.IO;
using ManicTime.Client.Tracker.EventTracking.PluginManager;
using Microsoft.Extensions.DependencyInjection;
using System;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;

namespace Plugins.CustomTitle
{
    [Plugin]
    public class CustomTitlePlugin : IDisposable
    {
        private readonly CustomTitleRetreiver _customTitleRetreiver;
        private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
        private readonly IDisposable _settingsSubscription;

        public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever, CustomTitleRetreiver customTitleRetreiver)
        {
            _jumpListRecentFileRetriever = jumpListRecentFileRetriever;
            var snapshot = appSettings.GetSnapshot();
            _customTitleRetreiver = customTitleRetreiver;
            // Migration runs first, so the default file written on the next line is only created
            // when nothing was migrated into place.
            ValidateCustomTitleFiles(Path.Combine(snapshot.DataDir(), "CustomTitle.txt"), _customTitleRetreiver.GetLocalRulesFilePath());
            ValidateCustomTitleFiles(_customTitleRetreiver.GetLocalRulesFilePath());
            _settingsSubscription = appSettings.SafeSubscribe(OnGlobalSettingsChange);
            // Applies the current settings right away, so the retriever's enabled state is correct
            // from the start and not only after the first change.
            OnGlobalSettingsChange(snapshot);
        }

        private void OnGlobalSettingsChange(IGlobalAppSettingsSnapshot snapshot)
        {
            var jumpListRecentFilesEnabled = snapshot.Get<bool?>(nameof(GlobalSettingsUi.JumpListRecentFilesEnabled));
            // A missing or null setting gives false, so the recent-file lookup is disabled by
            // default.
            var isEnabled = jumpListRecentFilesEnabled.GetValueOrDefault();
            _jumpListRecentFileRetriever.SetIsEnabled(isEnabled);
        }

        /// <summary>
        /// Handles these cases in order: no old file means nothing to do; an old file equal to the
        /// defaults is deleted; an old file with no local file is moved. If the local file holds
        /// only defaults, it is replaced by the old one. If both files are customized, both are
        /// left untouched. Any I/O error is logged instead of thrown, so plugin construction goes
        /// on.
        /// </summary>
        private void ValidateCustomTitleFiles(string oldFilePath, string localRulesFilePath)
        {
            try
            {
                if (!File.Exists(oldFilePath))
                {
                    return;
                }
                if (File.ReadAllText(oldFilePath) == Resource.DefaultRules)
                {
                    File.Delete(oldFilePath);
                    return;
                }
                if (!File.Exists(localRulesFilePath))
                {
                    EnsureDirectoryExists(localRulesFilePath);
                    File.Move(oldFilePath, localRulesFilePath);
                    return;
                }
                if (File.ReadAllText(localRulesFilePath) == Resource.DefaultRules)
                {
                    File.Delete(localRulesFilePath);
                    File.Move(oldFilePath, localRulesFilePath);
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        /// <summary>
        /// An existing file is never overwritten, so user edits survive restarts.
        /// </summary>
        private void ValidateCustomTitleFiles(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    EnsureDirectoryExists(filePath);
                    File.WriteAllText(filePath, Resource.DefaultRules);
                    ApplicationLog.WriteInfo("Created custom title rules file to {0}", filePath);
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        private static void EnsureDirectoryExists(string filePath)
        {
            var directoryName = Path.GetDirectoryName(filePath);
            // Path.GetDirectoryName returns null for a root path, and then there is nothing to
            // create.
            if (directoryName != null && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
        }

        public void Dispose()
        {
            _settingsSubscription.Dispose();
            _customTitleRetreiver.Dispose();
        }
    }
}
