using System.Windows;
using System.Windows.Threading;
using ChromaAlerts.APIs;

namespace ChromaAlerts
{
    /// <summary>
    /// Opens the main window; an unhandled exception goes to ExceptionHandler, which reports it
    /// when the program was started with /crashreport.
    /// </summary>
    public partial class App : Application
    {
        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ExceptionHandler.Handle(e.Exception);
        }
    }
}
