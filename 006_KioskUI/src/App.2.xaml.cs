using System;
using System.Windows;
using System.Windows.Threading;
using NLog;
using NLog.Layouts;
using SearchResultControl;


namespace KioskUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public bool DoHandle { get; set; }
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {

            // When DoHandle is set, every UI-thread exception is swallowed without logging and the
            // app keeps running.
            if (DoHandle)
            {
                e.Handled = true;
            }
            else
            {

                // One log entry per open MainWindow; with none open nothing is logged before
                // shutdown.
                foreach (Window win in Application.Current.Windows)
                {
                    if (win.GetType() == typeof(MainWindow))
                    {
                        logger.Error(e.Exception, "FATAL ERROR: Unhandled Exception - Applicaition Must Exit!");
                    }

                }

                // Left unhandled, so the exception still propagates after Shutdown is requested.
                e.Handled = false;
                Application.Current.Shutdown();
            }
        }
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }




        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, in which case ex is null.
            Exception ex = e.ExceptionObject as Exception;

                foreach (Window win in Application.Current.Windows)
                {


                    if (win.GetType() == typeof(MainWindow))
                    {
                        logger.Error(ex , "FATAL ERROR: Unhandled Exception - Applicaition Must Exit!");
                    }

                }

            Application.Current.Shutdown();

        }
    }
}
