using RENBERA.PDFSignerPlus.Enums;
using RENBERA.PDFSignerPlus.Utils;
using System;
using System.Threading.Tasks;

namespace RENBERA.PDFSignerPlus.Classes
{
    /// <summary>
    /// Kontrola nové verze (XML z UrlForDownloadUpdate přes VersionManager); odpovědi volá mimo UI vlákno
    /// </summary>
    public class VersionChecker
    {
        public static VersionChecker Current { get; } = new VersionChecker();

        /// <summary>
        /// onNewVersion: na serveru je vyšší verze, onActualVersion: verze je aktuální, onError: kontrola selhala (každá může být null)
        /// </summary>
        public Task CheckNewVersion(Action<VersionInfo> onNewVersion, Action onActualVersion, Action onError)
        {
            // When the feature is disabled, no callback runs.
            if (SimpleInjectorConfiguration.GetInstance<ISettingsAppFeatures>().HasFeature(eFeatureType.DisableCheckNewVersion))
                return Task.CompletedTask;

            // The callbacks run on a thread-pool thread, so UI callers must marshal to the UI
            // thread themselves.
            return Task.Run(async () =>
            {
                VersionInfo info;
                try
                {
                    // Download, file and XML errors all end in onError. Exactly one callback runs
                    // per check.
                    info = await VersionManager.Current.GetNewVersionInfoAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    LogGlobal.Get().LogError("Kontrola nové verze selhala", ex);
                    onError?.Invoke();
                    return;
                }

                // Compared by Major, then Minor, then Build. A server version that does not parse
                // becomes -1.-1.-1 and counts as current.
                if (info.CurrentVersion.CompareTo(VersionManager.Current.AppVersion) > 0)
                    onNewVersion?.Invoke(info);
                else
                    onActualVersion?.Invoke();
            });
        }
    }
}
