namespace VistaReg {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using ControlCenter;

    /// <summary>
    /// Interaction logic for Window.xaml
    /// </summary>
    public partial class MainWindow : NavigationWindow
    {
        WizardContext _context;

        public MainWindow()
        {
            this.InitializeComponent();

            // Stored by App.OnStartup. Only the first argument is used, as the registration source
            // for WizardContext.
            string[] Arguments = (string[])Application.Current.Properties["myArg"];
            if (Arguments.Length < 1)
            { 
                // we can't proceed with registration because we don't have arguments
                Application.Current.Shutdown(); // close itself
                // _context stays null, so OnLoaded navigates nowhere and OnExit finds no context
                // to cancel.
                return;
            }
           
            // Try to load current skin
            try
            {
                Skin.LoadDefault();
            }
            catch (Exception ex)
            {
                // if something went wrong tell it to user
                InfraTools.ShowError(null, ex);
            }
            
            _context = new WizardContext(this, Arguments[0]);
            // Shutdown is only requested here, and the constructor goes on. The context is still
            // stored, so OnExit will call CancelDlg on it.
            if(_context._registration == null)
            {
                // we can't proceed with registration because we don't have data
                Application.Current.Shutdown(); // close itself
            }
 
            Application.Current.Properties["Context"] = _context;
        }

        /// <summary>
        /// _context is null when no argument was given.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_context != null)
                this.Navigate(_context._page1);
        }

        public void Shutdown()
        {
            // shutdown program
            Application.Current.Shutdown();
        }
        
    }
}
