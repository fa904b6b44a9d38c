using System;
using System.Windows;
using NLog;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Instance for log functionality
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Handle on unhandled exception
        /// </summary>
        public bool DoHandle { get; set; }

        /// <summary>
        /// Method to handle to get an unhandled exception and log it, shutdown application with UI shutdown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // handle provided
            if (DoHandle)
            {
                // While DoHandle is set, every dispatcher exception is swallowed and the
                // application keeps running.
                e.Handled = true;
            }
            else
            {
                // no handler needed, so cleanup
                foreach (Window win in Application.Current.Windows)
                {
                    // Logs once for each open MainWindow. With none open, nothing is logged.
                    if (win.GetType() == typeof(MainWindow))
                    {
                        logger.Error(e.Exception, "FATAL ERROR: Unhandled Exception - Applicaition Must Exit!");
                    }
                }

                // The exception stays unhandled and keeps propagating after shutdown has been
                // requested.
                e.Handled = false;
                Application.Current.Shutdown();
            }

        }

        /// <summary>
        /// This method registers the handler for unhandled exceptions of the application domain
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="e">StartupEventArgs</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// This method is called if there is an exception thrown that falls under the UnhandledException event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, in which case ex is null and is logged as
            // such.
            Exception ex = e.ExceptionObject as Exception;

            foreach (Window win in Application.Current.Windows)
            {
                if (win.GetType() == typeof(MainWindow))
                {
                    logger.Error(ex, "FATAL ERROR: Unhandled Exception - Applicaition Must Exit!");
                }
            }

            Application.Current.Shutdown();
        }
    }
}
