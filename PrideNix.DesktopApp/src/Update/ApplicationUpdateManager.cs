/*
 * Keeps the installed application current through Squirrel. A lazily created singleton handles
 * install, update and uninstall events at startup, runs one update check, then polls the update
 * feed every minute from a timer. Each check builds a fresh UpdateManager whose downloads go
 * through a WebClient that uses the system proxy. When a release is applied, or a fallback full
 * update fails, a restart flag is set. The next check then only attempts a restart, which happens
 * once the user has been idle for over a minute; otherwise the flag stays set and the attempt
 * repeats on the next tick. Polling starts only from InitAsync.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Utils;
using Squirrel;

namespace PrideNix.DesktopApp.Update
{
    /// <summary>
    /// Update Manager using Squirrel.Windows
    /// </summary>
    public class ApplicationUpdateManager
    {

        #region Instance Management
        /// <summary>
        /// get instance, if not created, creates it
        /// </summary>
        public static ApplicationUpdateManager Instance
        {
            get
            {
                // Fast path: once the instance exists, the lock is never taken again.
                if (_instance == null)
                {
                    lock (_instanceLocker)
                    {
                        // after locking check if some other thread created the instance
                        // if yes, return it; otherwise, create a new instance
                        if (_instance == null)
                        {
                            _instance = new ApplicationUpdateManager();
                        }
                    }
                }
                return _instance; // always return the static instance
            }
        }
        #endregion

        #region Variables
        /// <summary>
        /// the logger instance
        /// </summary>
        static Logger logger = new Logger(typeof(ApplicationUpdateManager));
        /// <summary>
        /// This version's instance of the ApplicationUpdateManager
        /// </summary>
        private static ApplicationUpdateManager _instance = null;
        /// <summary>
        /// The locking object for the instance creation
        /// </summary>
        private static object _instanceLocker = new object();

        /// <summary>
        /// Set to true by the first-run callback registered in InitAsync.
        /// </summary>
        private static bool ShowTheWelcomeWizard = false;

        /// <summary>
        /// Created once by InitAsync. The null check there keeps a second call from starting
        /// another timer.
        /// </summary>
        private System.Timers.Timer updateTimer;
        /// <summary>
        /// While true, GetUpdate skips checking the feed and only tries SafeRestart. SafeRestart
        /// sets it again when the user is still active.
        /// </summary>
        private bool neededRestart = false;
        /// <summary>
        /// Set by UpdateTimerCallback while a check is running, so a tick that fires during a slow
        /// check does nothing.
        /// </summary>
        private bool updatingApp = false;
        #endregion

        /// <summary>
        /// Registers a default UpdateUri, which CreateUpdateManager reads each time it builds a
        /// manager.
        /// </summary>
        private ApplicationUpdateManager()
        {
            AppSettings.Instance.AddDefaultSetting<string>("UpdateUri", "https://dev-updates.example/Assistant");
        }

        /// <summary>
        /// Callers pass a bare file name, so an existing file is looked up relative to the current
        /// directory. For example, "App.dll" gives an empty directory, and Combine plus ".exe"
        /// gives "App.exe". That name is returned only if App.exe exists; otherwise the input comes
        /// back unchanged.
        /// </summary>
        private string CheckExeFileName(string fileName)
        {
            if (string.Equals(Path.GetExtension(fileName), ".dll", StringComparison.OrdinalIgnoreCase))
            {
                var newName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName)) + ".exe";
                if (File.Exists(newName))
                {
                    fileName = newName;
                }
            }
            return fileName;
        }

        /// <summary>
        /// Creates the shortcuts using the given update manager instance.
        /// </summary>
        /// <param name="mgr"></param>
        public void CreateShortCuts(UpdateManager mgr)
        {
            // Start menu, desktop and startup-folder shortcuts are handled together as one flag
            // set.
            var links = ShortcutLocation.StartMenu | ShortcutLocation.Desktop | ShortcutLocation.Startup;
            var exeName = CheckExeFileName(Path.GetFileName(Assembly.GetEntryAssembly().Location));

            logger.Info("Creating app shotcuts");
            try
            {
                // Old shortcuts are removed before new ones are created in the same locations.
                mgr.RemoveShortcutsForExecutable(exeName, links);
                mgr.CreateShortcutsForExecutable(exeName,
                    links, false, "startup", null);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a shortcut failure does not abort the
                // Squirrel install or update event.
                logger.Error(ex, "Error creating shotcuts");
            }
        }
        /// <summary>
        /// Removes the shortcuts using the given update manager instance.
        /// </summary>
        /// <param name="mgr"></param>
        public void RemoveShortCuts(UpdateManager mgr)
        {
            // Same locations and exe name as CreateShortCuts, so uninstall removes exactly what
            // install created.
            var links = ShortcutLocation.StartMenu | ShortcutLocation.Desktop | ShortcutLocation.Startup;
            var exeName = CheckExeFileName(Path.GetFileName(Assembly.GetEntryAssembly().Location));

            logger.Info("Removing app shotcuts");
            try
            {
                mgr.RemoveShortcutsForExecutable(exeName, links);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error creating shotcuts");
            }
        }

        /// <summary>
        /// Startup entry. Squirrel dispatches any install, update, uninstall or first-run event for
        /// this process, one update check runs, and then the one-minute polling timer starts. Every
        /// exception is logged here, so one thrown by the first check also skips starting the timer
        /// in that call.
        /// </summary>
        public async Task InitAsync()
        {
            try
            {
                // The manager is disposed when this block ends; each timer tick builds its own.
                using (var mgr = CreateUpdateManager())
                {
                    SquirrelAwareApp.HandleEvents(
                      onInitialInstall: v => CreateShortCuts(mgr),
                      onAppUpdate: v => CreateShortCuts(mgr),
                      onAppUninstall: v => RemoveShortCuts(mgr),
                      onFirstRun: () => ShowTheWelcomeWizard = true);

                    await GetUpdate(mgr);
                }

                if (updateTimer == null)
                {
                    // 60000 ms interval. Without a SynchronizingObject, Elapsed is raised on a
                    // thread-pool thread, not the UI thread.
                    updateTimer = new System.Timers.Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);
                    // The async lambda is an async void handler, so failures are handled inside
                    // UpdateTimerCallback.
                    updateTimer.Elapsed += async (sender, e) => await UpdateTimerCallback();
                    updateTimer.Start();
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private async Task UpdateTimerCallback()
        {
            // Skips this tick if a previous check is still running, for example a download that
            // takes longer than a minute.
            if (!updatingApp)
            {
                updatingApp = true;
                logger.Info("Update timer task running");
                try
                {
                    using (var mgr = CreateUpdateManager())
                    {
                        await GetUpdate(mgr);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
                finally
                {
                    // Reset in finally so a failed check does not block later ticks.
                    updatingApp = false;
                }
            }
        }
        /// <summary>
        /// Runs one update cycle with the given manager. If a restart is pending, it only tries
        /// SafeRestart. Otherwise it downloads and applies a newer release, falling back to a full
        /// update, then refreshes the shortcuts and flags a restart.
        /// </summary>
        public async Task GetUpdate(UpdateManager mgr)
        {
            if (neededRestart)
            {
                SafeRestart();
                return;
            }

            var updateInfo = await mgr.CheckForUpdate();
            Version newVersion;
            // Example: installed 1.2.0 with 1.3.0 on the feed takes this branch. Installed 1.3.0
            // with 1.3.0 on the feed logs "No update found". Nothing installed always takes this
            // branch.
            if (updateInfo.CurrentlyInstalledVersion == null || updateInfo.CurrentlyInstalledVersion.Version < updateInfo.FutureReleaseEntry.Version)
            {
                newVersion = updateInfo.FutureReleaseEntry.Version.Version;
                if (updateInfo.CurrentlyInstalledVersion == null)
                {
                    logger.Debug(() => $"No Current version found but and updated version exists. Updating to {newVersion}");
                }
                else
                {
                    logger.Debug(() => $"Found Update from version {updateInfo.CurrentlyInstalledVersion.Version} to {newVersion}.");
                }

                try
                {
                    logger.Info(()=>$"Downloading version {newVersion}");
                    // A download error is only logged. The apply step below still runs and, if it
                    // throws, falls back to a full update.
                    await mgr.DownloadReleases(updateInfo.ReleasesToApply);
                }
                catch (Exception ex)
                {
                    logger.Error(() => $"Error downloading version {newVersion}: {ex}");
                }

                try
                {
                    logger.Debug(() => $"Applying release version {newVersion}");
                    // Under a debugger nothing is applied, but the success log, shortcut refresh
                    // and restart flag below still follow. SafeRestart then skips the restart
                    // while debugging.
                    if (!Debugger.IsAttached)
                    {
                        await mgr.ApplyReleases(updateInfo);
                    }
                    else
                    {
                        logger.Info("App is running in debug, skiping update");
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    try
                    {
                        logger.Info("Trying a full install");
                        // Fallback when applying the downloaded releases throws.
                        await mgr.UpdateApp();
                    }
                    catch(Exception updEx)
                    {
                        logger.Error(updEx, "Error falling back to a full install");
                        logger.Info("Trying to schedule a restart to hopefully fix this problem.");
                        // Returns before the shortcut refresh, so the next check goes straight to
                        // SafeRestart.
                        neededRestart = true;
                        return;
                    }
                }

                logger.Info(() => $"New release {newVersion} applied sucessfully!");

                // Make sure start menu shortcut is up to date
                var links = ShortcutLocation.StartMenu | ShortcutLocation.Desktop | ShortcutLocation.Startup;
                // Same refresh as CreateShortCuts, repeated so shortcuts point at the newly
                // applied release.
                var exeName = CheckExeFileName(Path.GetFileName(Assembly.GetEntryAssembly().Location));
                try
                {
                    mgr.RemoveShortcutsForExecutable(exeName, links);
                    mgr.CreateShortcutsForExecutable(exeName,
                        links, false, "startup", null);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Error creating shotcuts");
                }

                // The new version runs only after a restart, which the next check attempts through
                // SafeRestart.
                neededRestart = true;
            }
            else
            {
                logger.Info("No update found.");
            }
        }

        /// <summary>
        /// Restarts only when the last user input is over a minute old. For example, 90 seconds
        /// idle gives TotalMinutes 1.5 and restarts. Thirty seconds gives 0.5 and keeps the restart
        /// pending for the next tick.
        /// </summary>
        public void SafeRestart()
        {
            if (Debugger.IsAttached)
            {
                logger.Info("App is running in debug, skiping restart");
                return;
            }
            // Idle time comes from the time since the last keyboard or mouse input reported by
            // Windows.
            var idle = IdleTimeFinder.GetIdleTime();
            if (idle.TotalMinutes > 1)
            {
                logger.Info(()=>$"Restarting Application (idle time: {idle})");
                RestartApplication();
            }
            else
            {
                logger.Debug(()=>$"Computer is not idle (idle time: {idle}). Delaying restart.");
                neededRestart = true;
            }
        }
        private void RestartApplication()
        {
            try
            {
                // Minimized is the default, so a failed lookup relaunches with --minimized.
                WindowState? windowState = WindowState.Minimized;
                try
                {
                    // WPF window state belongs to the UI thread, so it is read through the
                    // controller. A missing Application or MainWindow yields null, which is not
                    // Minimized, so the app restarts normally.
                    ApplicationController.Instance.CheckAndInvoke(() =>
                    {
                        windowState = (Application.Current?.MainWindow?.WindowState);
                    });
                }
                catch(Exception ex)
                {
                    logger.Error(ex);
                    windowState = WindowState.Minimized;
                }
                logger.Debug(() => $"Restarting the app: assuming '{windowState}' as Main Window state");
                // A visible window relaunches plainly; a minimized one passes --minimized to the
                // relaunched process.
                if (windowState != WindowState.Minimized)
                {
                    UpdateManager.RestartApp();
                }
                else
                {
                    logger.Debug(() => $"Passing parameter '--minimized' to the application");
                    UpdateManager.RestartApp(null, "--minimized");
                }
            }
            catch(Exception ex)
            {
                // Restart failures are logged only, and the restart flag stays set for the next
                // check.
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Uses the system default proxy, if one exists, with the current user's default
        /// credentials. It also adds the User-Agent header to this client's requests.
        /// </summary>
        private static WebClient CreateWebClient()
        {
            var client = new WebClient();
            var proxy = WebRequest.DefaultWebProxy;
            if (proxy != null)
            {
                proxy.Credentials = CredentialCache.DefaultCredentials;
                client.Proxy = proxy;
            }
            client.Headers.Add("User-Agent", UserAgentString.LanveVioUserAgent);
            return client;
        }

        /// <summary>
        /// The update URI is read from settings each time a manager is created, and downloads go
        /// through the proxy-aware WebClient.
        /// </summary>
        private static UpdateManager CreateUpdateManager()
        {
            return new UpdateManager(AppSettings.Instance.GetSetting<string>("UpdateUri"), null, null, new FileDownloader(CreateWebClient()) );
        }
    }
}
