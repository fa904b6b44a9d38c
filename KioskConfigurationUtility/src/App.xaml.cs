/*
 * Reports unhandled exceptions in message boxes from two hooks: the dispatcher handler, which is
 * wired outside this code, and an application-domain handler that Application_Startup subscribes.
 * DoHandle decides whether a UI-thread exception is swallowed or ends the application.
 */
using System;
using System.Windows;

namespace KioskConfigurationUtility
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Defaults to false, so unless something sets it, UI-thread exceptions take the fatal
        /// path.
        /// </summary>
        public bool DoHandle { get; set; }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (DoHandle)
            {
                // Process unhandled exception
                MessageBox.Show(e.Exception.Message, "UI Exception Caught", MessageBoxButton.OK, MessageBoxImage.Error);

                // Prevent default unhandled exception processing
                e.Handled = true;
            }
            else
            {
                MessageBox.Show("FATAL ERROR" + Environment.NewLine + Environment.NewLine + e.Exception.Message +
                    Environment.NewLine + Environment.NewLine + "Application Must Exit!", "Critical Exception!");
                // The exception stays unhandled and Shutdown is requested, so the application does
                // not carry on after the user dismisses the message.
                e.Handled = false;
                Current.Shutdown();
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Add unhandled exception   
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This handler only shows the message; under .NET rules an AppDomain
            // unhandled-exception handler cannot keep the process from terminating.
            MessageBox.Show((e.ExceptionObject as Exception).Message, "App Exception Caught", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
