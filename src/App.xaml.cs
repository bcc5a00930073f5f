/*
 * Lets only one instance run, using a named mutex, then runs a synchronous update check before
 * normal startup continues. ControlledStartup shows the main window only if the instance check
 * passed. Unhandled exceptions on the AppDomain are logged, not shown.
 */
using System;
using System.Windows;
using AutoUpdaterDotNET;
using Serilog;
using Serilog.Events;
using RenvaNex;
namespace RenvaNex
{

    public partial class App : Application  
    {
        /// <summary>
        /// Cleared when another instance already holds the mutex; ControlledStartup reads it before
        /// creating the window.
        /// </summary>
        private bool can_start = true;

        /// <summary>
        /// Kept in a field so the named mutex stays referenced, and owned, while this instance
        /// runs.
        /// </summary>
        System.Threading.Mutex mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            bool aIsNewInstance = false;
            // aIsNewInstance is false when another process already holds "RenvaNex". That
            // instance then stops before base.OnStartup, so ControlledStartup never runs.
            mutex = new System.Threading.Mutex(true, "RenvaNex", out aIsNewInstance);
            if (!aIsNewInstance)
            {
                this.can_start = false;
                MessageBox.Show("Applicazione già avviata");
                Application.Current.Shutdown();
                return;

            }
            AutoUpdater.Synchronous = true;
        
            AutoUpdater.UpdateFormSize = new System.Drawing.Size(800, 600);
            AutoUpdater.Start("https://updates.example/download/setup/UpdaterMidedex.xml");

            base.OnStartup(e);
        }

        /// <summary>
        /// Logs only the exception message, not its type or stack trace.
        /// </summary>
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Log the exception
            uLogger.WriteToLogger(LogEventLevel.Error, "Si è verificata un'eccezione non gestita: " + (e.ExceptionObject as Exception)!.Message);
        }

        private void ControlledStartup(object sender, StartupEventArgs e)
        {
            if (can_start)
            {
                MainWindow mainWindow = new MainWindow();
                mainWindow.Show();

            }
        }
    }
}
