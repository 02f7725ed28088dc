/*
 * Backs a page that shows what is being registered: the site name and form URL for a web
 * registration, or the window caption for a dialog registration. Each property returns an empty
 * string when the registration is the other kind, so bindings for the unused kind show nothing.
 * Back returns to Page1, Next picks Page2a when the context has one and Page3 otherwise, and
 * Cancel delegates to the context.
 */
namespace VistaReg {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using ControlCenter;
    /// <summary>
    /// Interaction logic for Page2.xaml
    /// </summary>
    public partial class Page2 : Page
    {
        private WizardContext _context;
        private string _websiteName;

        public Page2(WizardContext context)
        {
            _context = context;
            InitializeComponent();

            // Finish is hidden here, so this page can only be left through Back, Next or Cancel.
            wizardBtns.IsFinishButtonVisible = false;
        }

        public bool IsWebRegistration
        {
            get
            {
                return _context._registration is PasswordBankClr.WebRegistration;
            }
        }

        public bool IsDlgRegistration
        {
            get
            {
                return _context._registration is PasswordBankClr.DlgRegistration;
            }
        }

        public string WebsiteName
        {
            get
            {
                if (!IsWebRegistration)
                    return "";

                // The name is read once and cached. Later changes to mName during this page's life
                // are not shown.
                if(_websiteName == null)
                    _websiteName = _context._registration.mName;
                return _websiteName;
            }
        }
        
        public string WebFormUrl
        {
            get
            {
                if (!IsWebRegistration)
                    return "";
                    
                // The cast matches the type test above, so it is reached only for a
                // WebRegistration.
                return ((PasswordBankClr.WebRegistration)_context._registration).mFrameUrl;
            }
        }

        public string DlgCaption
        {
            get
            {
                if (!IsDlgRegistration)
                    return "";
                    
                // The cast matches the type test above, so it is reached only for a
                // DlgRegistration.
                return ((PasswordBankClr.DlgRegistration)_context._registration).mCaption;
            }
        }

        private void OnBack(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(_context._page1);
        }

        private void OnNext(object sender, RoutedEventArgs e)
        {
            if (_context._page2a != null)
            {
                this.NavigationService.Navigate(_context._page2a);
            }
            else
            {
                this.NavigationService.Navigate(_context._page3);
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _context.CancelDlg();
        }
        
    }
}
