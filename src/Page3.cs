/*
 * Hosts the registration field editor. While the page is shown, pbRegFields is bound to the
 * context's registration, and it is set back to null before each navigation away. The control's
 * Summary is kept in the public _summary and passed to Page1 through SetSummary on construction
 * and on every OnRegistrationChanged event, so Page1's field list follows edits. Bindings on the
 * page use the context's _ds as their data context.
 */
namespace VistaReg {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;

    using PasswordBankClr;
    using PasswordBankAsm;

    /// <summary>
    /// Interaction logic for Page3.xaml
    /// </summary>
    public partial class Page3 : Page
    {
        private WizardContext _context;
        public SummaryData _summary;

        public Page3(WizardContext context)
        {
            _context = context;
            this.DataContext = _context._ds;

            InitializeComponent();

            wizardBtns.IsFinishButtonVisible = false;

            pbRegFields.Registration = _context._registration;
            _summary = pbRegFields.Summary;
            // Page1 must already exist in the context when Page3 is constructed.
            _context._page1.SetSummary(_summary);
        }

        private void OnBack(object sender, RoutedEventArgs e)
        {
            // The editor is detached before leaving. OnLoaded binds it again when the page is
            // shown again.
            pbRegFields.Registration = null;
            if (_context._page2a != null)
            {
              this.NavigationService.Navigate(_context._page2a);
            } else {
              this.NavigationService.Navigate(_context._page1);
            }            
        }

        private void OnNext(object sender, RoutedEventArgs e)
        {
            pbRegFields.Registration = null;
            this.NavigationService.Navigate(_context._page4);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _context.CancelDlg();
        }

        private void OnRegistrationChanged(object sender, EventArgs e)
        {
            // Each change can produce a new Summary object, so it is fetched again and passed on
            // to Page1.
            _summary = pbRegFields.Summary;
            _context._page1.SetSummary(_summary);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {            
            pbRegFields.Registration = _context._registration;
            _summary = pbRegFields.Summary;
        }
    }
}
