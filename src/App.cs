/*
 * Sets up the WPF application before any window opens. It registers a handler for exceptions that
 * reach the dispatcher, initializes the native infrastructure, and sets both the UI culture and
 * the formatting culture from the language id that infrastructure reports. Startup arguments are
 * stored under Properties["myArg"] for the main window. On exit, a WizardContext stored under
 * "Context" is cancelled before the base exit logic runs.
 */
namespace VistaReg {
    using System;
    using System.Windows;
    using System.Threading;
    using System.Globalization;
    using System.Security.Principal;
    using ControlCenter;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);

            UnmanagedUtils.InfraInitialize();

            // These two lines will restore language setting 
            // and will enable application UI to be localized by Microsoft .NET Framework method
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(UnmanagedUtils.InfraGetLangId());
            Thread.CurrentThread.CurrentCulture = new CultureInfo(UnmanagedUtils.InfraGetLangId());
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            this.Properties["myArg"] = e.Args;
        }
        protected override void OnExit(ExitEventArgs e)
        {
            // The cast yields null when nothing was stored under "Context", and then no cancel
            // runs.
            WizardContext ctx = (WizardContext)this.Properties["Context"];
            if (ctx != null)
            {
                ctx.CancelDlg();
            }
            base.OnExit(e);
        }
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                InfraTools.ShowError(null, e.Exception);
                // Marking the exception handled stops WPF from ending the process with it.
                // Shutdown then closes the app normally, which runs OnExit and cancels the wizard.
                e.Handled = true;

                this.Shutdown();
            }
            catch (Exception)
            {

            }
        }
    }
}
