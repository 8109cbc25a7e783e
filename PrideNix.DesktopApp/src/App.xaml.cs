/*
 * Runs the desktop application as a single instance with a tray icon. OnStartup shows the tray
 * icon, takes a named mutex and hooks the exception handlers before base.OnStartup raises Startup.
 * Application_Startup then loads plugins, initializes the controller and update manager, sends WPF
 * binding warnings to the console and shows the main window. Shutdown stays explicit until that
 * window exists and then follows it. Startup, exit and the crash handler share the static mutex;
 * the crash handler logs, relaunches the executable and exits with code 1.
 */
using System.Threading.Tasks;
using System.Windows;
using System;
using PrideNix.DesktopApp.Update;
using PrideNix.DesktopApp.Core.Controllers;
using System.Collections.Generic;
using PrideNix.DesktopApp.Core.Utils;
using System.Net;
using System.Diagnostics;
using PrideNix.DesktopApp.Core.Logging;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Windows.Interop;
using Hardcodet.Wpf.TaskbarNotification;

namespace PrideNix.DesktopApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IDesktopApp
    {
        /// <summary>
        /// Writes WPF data-binding trace output to the console; Application_Startup attaches it to
        /// the DataBindingSource listeners.
        /// </summary>
        public class DebugTraceListener : TraceListener
        {
            private static Logger _logger = new Logger(typeof(App));

            public override void Write(string message)
            {
                Console.Write(message);
            }

            public override void WriteLine(string message)
            {
                Console.WriteLine(message);
            }
        }

        private TaskbarIcon taskbarIcon;
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            // Set first, so the remaining startup log calls already follow the controller's
            // EnableTrace setting.
            Logger.EnableTraceForAllRules(ApplicationController.Instance.EnableTrace);
            _logger.Info("Application Startup");


            try
            {
                _logger.Info("Set Security to Tls12");
              
                // The assignment replaces the protocol set rather than adding to it, so
                // ServicePointManager connections offer only TLS 1.2; a failure is logged as a
                // warning and startup continues.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            catch (Exception ex) 
            {
                _logger.Warn("Could not use TLS12: " + ex.Message);
            }
                // Plugins load before InitAsync, and both calls sit outside any try, so an
                // exception here ends this async void handler and is raised through the
                // dispatcher's unhandled-exception handlers.
                ApplicationController.Instance.LoadPlugins();
            
             await ApplicationController.Instance.InitAsync();            
            
            // Subscribed only after the controller is initialized, so an exit that happens earlier
            // does not reach AppQuit.
            Application.Current.Exit += Current_Exit;

            // Check Update 
            try
            {
            
                await ApplicationUpdateManager.Instance.InitAsync();

                // Queued on the dispatcher and reached only if the update manager's InitAsync did
                // not throw; otherwise the exception is logged and the tray menu keeps its
                // previous items.
                Dispatcher.InvokeAsync(() =>
                {
                    this.taskbarIcon.ContextMenu.ItemsSource = ApplicationController.Instance.GetController<MainMenuController>().Items;
                });

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            _logger.Trace("Refreshing PresentationTraceSources");
            // Refresh reloads the trace settings before the console listener is added; the Warning
            // level limits output to binding warnings and errors.
            PresentationTraceSources.Refresh();
            PresentationTraceSources.DataBindingSource.Listeners.Add(new DebugTraceListener());
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Warning;

            MainWindow mainWindow = new MainWindow();

            // Replaces the explicit shutdown mode set in OnStartup, so closing this window now
            // ends the application.
            Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            Current.MainWindow = mainWindow;
            List<string> args = new List<string>(e.Args);

            // Only an exact match counts, so '--Minimized' or '--minimized=1' start the window
            // normally.
            if (args.Contains("--minimized"))
            {
                _logger.Debug("Parameter '--minimized' detected. starting the Main Window minimized");
                mainWindow.WindowState = WindowState.Minimized;
                // Without minimize-to-tray, the minimized window is also hidden from the taskbar,
                // which leaves the tray icon as its only entry.
                if (!ApplicationController.Instance.EnableMinimizeToTray)
                {
                    mainWindow.ShowInTaskbar = false;
                }
            }

            mainWindow.Show();
            mainWindow.SetTitle(ApplicationController.Instance.Title);
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            ApplicationController.Instance.AppQuit();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            _logger.Info(() => String.Format("Application Starting Version: {0}", Assembly.GetEntryAssembly().GetName().Version));
            // FindResource throws if AppNotifyIcon is missing, and the cast throws if that
            // resource is not a TaskbarIcon.
            taskbarIcon = (TaskbarIcon)FindResource("AppNotifyIcon");
            taskbarIcon.Visibility = Visibility.Visible;

            ShutdownMode = ShutdownMode.OnExplicitShutdown; // the application will not shutdown until we explicitly ask it to

            var createdNew = true;
            // The executable's friendly name becomes the mutex name, so a second process with the
            // same name finds it already owned; initiallyOwned true makes the startup thread the
            // owner.
            var appName = AppDomain.CurrentDomain.FriendlyName;

            appMutex = new System.Threading.Mutex(true, appName, out createdNew);
            // A second instance shows the message, disposes its handle and requests shutdown
            // before any handler is hooked or base.OnStartup runs, so its Startup event is never
            // raised.
            if (!createdNew)
            {
                MessageBox.Show("Another instance of the LanveVio is already running on this machine.",
                                "Aborting",
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk,
                                MessageBoxResult.OK);

                appMutex.Dispose();
                Shutdown();
                return;
            }
            
            // Both dispatcher handlers log the exception and mark it handled, which keeps the UI
            // thread running; the AppDomain handler covers other threads and ends the process.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            base.OnStartup(e);
            LoadCompleted += App_LoadCompleted;
        }

        /// <summary>
        /// Mutex.ReleaseMutex throws when the calling thread does not own the mutex; the null check
        /// covers a run in which OnStartup never created it.
        /// </summary>
        public void ReleaseMutex()
        {
            if (appMutex != null)
            {
                appMutex.ReleaseMutex();
                appMutex.Dispose();
            }
        }

        /// <summary>
        /// Static, so the startup, exit and crash paths all reach the same handle.
        /// </summary>
        private static System.Threading.Mutex appMutex = null;
        private static Logger _logger = new Logger(typeof(App));        

        private void App_LoadCompleted(object sender, NavigationEventArgs e)
        {

        }

        /// <summary>
        /// Errors from the logger itself are swallowed so that a failing log write does not raise a
        /// new exception inside the handler.
        /// </summary>
        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                _logger.Error(e.Exception);
                e.Handled = true;
            }
            catch
            {
            }            
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                _logger.Error(() => e.ExceptionObject.ToString());

                // The mutex is released on the startup thread that owns it, before the new process
                // starts, so its single-instance check finds no owner and does not abort.
                Dispatcher.Invoke(ReleaseMutex);

                // Relaunches the same executable after logging; the finally block still forces
                // exit code 1 even if the relaunch or the shutdown throws.
                Process.Start(ResourceAssembly.Location);
                Application.Current.Shutdown();
            }
            catch
            {

            }
            finally
            {
                Environment.Exit(1);
            }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                _logger.Error(e.Exception);
                e.Handled = true;
            }
            catch
            {
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // Errors while disposing are ignored so that base.OnExit still runs.
                appMutex?.Dispose();
            }
            catch
            {
            }
            base.OnExit(e);
        }

        protected override void OnLoadCompleted(NavigationEventArgs e)
        {
            base.OnLoadCompleted(e);
        }

        /// <summary>
        /// Makes the window visible through CheckAndInvoke, restores it from minimized, then raises
        /// a screen change named 'MainWindow.' plus the tab name, so 'Settings' becomes
        /// 'MainWindow.Settings'.
        /// </summary>
        private void ShowTab(string name)
        {
            ApplicationController.Instance.CheckAndInvoke(delegate () {
                this.MainWindow.Visibility = Visibility.Visible;
            });

            SystemCommands.RestoreWindow(MainWindow);

            ApplicationController.Instance.FireChangeScreenEvent(this, "MainWindow." + name);
        }

        private async void menuSettings_Click(object sender, RoutedEventArgs e)
        {
            ApplicationController.Instance.CheckAndInvoke(delegate () {
                this.MainWindow.Visibility = Visibility.Visible;
            });

            SystemCommands.RestoreWindow(MainWindow);

            ApplicationController.Instance.CheckAndInvoke(delegate () {
                this.MainWindow.Activate();
            });

            // Waits 100 ms after restore and activate; the await resumes on the UI thread, so the
            // cast and the ShowSettings call run there.
            await Task.Delay(100);

            ((MainWindow)this.MainWindow).ShowSettings();
        }

        private void TaskbarIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// A left click on the tray icon shows and restores the window but, unlike
        /// menuSettings_Click, does not activate it.
        /// </summary>
        private void TaskbarIcon_TrayLeftMouseUp(object sender, RoutedEventArgs e)
        {
            ApplicationController.Instance.CheckAndInvoke(delegate () {
                this.MainWindow.Visibility = Visibility.Visible;
            });

            SystemCommands.RestoreWindow(MainWindow);
        }
         
    }
}
