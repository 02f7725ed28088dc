/*
 * Backs the first wizard page, which summarizes the registration (name, web or dialog type, frame
 * URL) and shows which special fields were detected. A check box lets the user finish at once. Its
 * state can be preloaded from a registry value, but only when policy allows it and no
 * smart-feature or IsLotusFieldDetected field was found. The bindable properties read the shared
 * WizardContext. Next leads to Page2a when the context created one and to Page3 otherwise, and
 * Page3 sends its field summary back through SetSummary. The static icons load from the skin path
 * the first time the type is used.
 */
namespace VistaReg {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Navigation;
    using System.Diagnostics;
    using Microsoft.VisualBasic;
    using Microsoft.Win32;

    using ControlCenter;
    using ControlCenter.SpgSelector;
    using ControlCenter.OtpSelector;
	using PasswordBankAsm;
	using PasswordBankClr;
    using QlClr.Otp;

    /// <summary>
    /// Interaction logic for Page1.xaml
    /// </summary>
    public partial class Page1 : Page
    {
        private WizardContext _context;
        private SummaryData _summary;

        /// <summary>
        /// Static, so these are read once per process from the skin path as it is when Page1 is
        /// first used; later skin changes do not reload them.
        /// </summary>
        static private BitmapSource _spgIcon = new BitmapImage(new Uri(Skin.GetSkinPath() +"/spgicon.png"));
        static private BitmapSource _otpIcon = null;
        static private BitmapSource _ewalletIcon = null;
        static private BitmapSource _variableIcon = new BitmapImage(new Uri(Skin.GetSkinPath() + "/ewpers.png"));

        public Page1(WizardContext context)
        {
           _context = context;
           InitializeComponent();

           bool bRememberStatus = false;

           // The RememberPbwizStatus policy defaults to 1 when it is unset. If any special field
           // was detected, the box always starts unchecked so the user goes through the later
           // pages.
           if (!_context.IsSmartFeatureDetected && !IsLotusFieldDetected && InfraTools.GetPolicy<int>("RememberPbwizStatus", 1) == 1)
           {
               RegistryKey SettingKey = Registry.CurrentUser.OpenSubKey("Software\\Protector Suite QL\\1.0\\settings");
               // A missing key gives null, and a missing value gives the default 0; both leave the
               // box unchecked.
               object Status = SettingKey != null ? SettingKey.GetValue("PbwizStatus", 0) : null;
               if (SettingKey != null)
                   SettingKey.Close();
               // Only an Int32 (registry DWORD) value is accepted, and any nonzero number checks
               // the box. A string or any other type is ignored.
               if (Status != null && Status.GetType() == typeof(System.Int32))
               {
                   bRememberStatus = ((int)Status) != 0;
               }
           }

           page_welcome_finish.IsChecked = bRememberStatus;
           // The Finish button follows the restored box state. Back is disabled because this is
           // the first page.
           wizardBtns.IsFinishButtonVisible = bRememberStatus;
           wizardBtns.IsBackButtonEnabled = false;
        }

        public bool IsWebRegistration
        {
            get
            {
                // Both type tests are false when the registration is neither kind. In that case
                // OnLoaded adds no type row.
                return _context._registration is WebRegistration;
            }
        }

        public bool IsDlgRegistration
        {
            get
            {
                return _context._registration is DlgRegistration;
            }
        }

        public bool IsSmartFeatureDetected
        {
            get
            {
                return _context.IsSmartFeatureDetected;
            }
        }

        public string DontCloseWarning
        {
            get
            {
                // Any registration that is not a web one, dialog or otherwise, gets the dialog
                // wording.
                return InfraTools.GetString(IsWebRegistration ? "PbrDontCloseWeb" : "PbrDontCloseDlg");
            }
        }

       public bool IsSpgDetected
       {
           get
           {
               return _context.DetectedSpgField != null;
           }
       }

		public string SpgNotification
		{
			get
			{
                return InfraTools.GetString("PbrSpgNotification");
			}
		}
		
		public BitmapSource SpgIcon
		{
			get
			{
				return _spgIcon;
			}
		}

        public bool IsOtpDetected
        {
            get
            {
                return _context.DetectedOtpField != null;
            }
        }

		public string OtpNotification
		{
			get
			{
                return InfraTools.GetString("PbrOtpNotification");
			}
		}
		
		public BitmapSource OtpIcon
		{
			get
			{
				// The first read that finds at least one token caches that token's icon in a
				// static field, so later Page1 instances show the same icon. With no tokens, null
				// is returned and the check repeats on the next read.
				if (_otpIcon == null && _context.OtpTokens.Count > 0)
					_otpIcon = _context.OtpTokens[0].Icon;
				return _otpIcon;
			}
		}

       public bool IsEWalletDetected
       {
           get
           {
               return _context.DetectedEWalletFields.Count > 0;
           }
       }

		public string EWalletNotification
		{
			get
			{
                return InfraTools.GetString("PbrEWalletNotification");
			}
		}
		
		public BitmapSource EWalletIcon
		{
			get
			{
				return _ewalletIcon;
			}
		}

		public bool IsVariableDetected
		{
			get
			{
				return _context.DetectedVariableFields.Count > 0;
			}
		}

		public string VariableNotification
		{
			get
			{
                return InfraTools.GetString("PbrVariableNotification");
			}
		}
		
		public BitmapSource VariableIcon
		{
			get
			{
				return _variableIcon;
			}
		}

        public bool IsFinishEnabled
        {
            get
            {
                // IsChecked is a nullable bool, so an indeterminate (null) state counts as not
                // finished.
                return (page_welcome_finish.IsChecked == true);
            }
        }

		public BitmapSource LotusIcon
		{
			get
			{
                return VistaBridge.UI.StockIcons.Warning;
			}
		}
		
        public bool IsLotusFieldDetected
        {
            get
            {
                return _context.DetectedLotusFields.Count > 0;
            }
        }
	
        private void OnNext(object sender, RoutedEventArgs e)
        {
            // Page2a exists only when the context created it. Otherwise the wizard goes straight
            // to the field editor on Page3.
            if (_context._page2a != null)
            {
              this.NavigationService.Navigate(_context._page2a);
            } else {
              this.NavigationService.Navigate(_context._page3);
            } 
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
           _context.CancelDlg();
        }

        private void OnFinish(object sender, RoutedEventArgs e)
        {
           _context.FinishDlg();
        }

        /// <summary>
        /// Checking the box turns the wizard into a one-step finish: Next is hidden, Finish is
        /// shown, and the expander opens.
        /// </summary>
        private void OnChecked(object sender, RoutedEventArgs e)
        {
            wizardBtns.IsFinishButtonVisible = true;
            wizardBtns.IsNextButtonVisible = false;
            expander.IsExpanded = true;
        }

        private void OnUnchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking brings back Next but leaves the expander in its current state.
            wizardBtns.IsFinishButtonVisible = false;
            wizardBtns.IsNextButtonVisible = true;
        }

        /// <summary>
        /// Clearing on each change keeps the list from showing a selection. The clear raises this
        /// event once more, and that pass finds nothing to remove.
        /// </summary>
        private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ((ListView)sender).SelectedItems.Clear();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // ItemsSource must already be a SummaryData. Loaded fires each time the page is
            // navigated back to, so the list is emptied first to avoid repeated rows.
            _summary = lvProps.ItemsSource as SummaryData;	
            _summary.Clear();

            // Once Page6 exists, its edited RegistrationName takes precedence over the
            // registration's own mName.
            _summary.Add(new PwdbankRegfields.SummaryInfo(InfraTools.GetString("PbrPropRegName"), _context._page6 != null ? _context._page6.RegistrationName : _context._registration.mName));
            if (IsWebRegistration)
            {
                _summary.Add(new PwdbankRegfields.SummaryInfo(InfraTools.GetString("PbrPropRegType"), InfraTools.GetString("PbrWebRegistration")));
                _summary.Add(new PwdbankRegfields.SummaryInfo(InfraTools.GetString("PbrPropRegWebUrl"), ((WebRegistration)_context._registration).mFrameUrl));
                
            } else if (IsDlgRegistration) {
                _summary.Add(new PwdbankRegfields.SummaryInfo(InfraTools.GetString("PbrPropRegType"), InfraTools.GetString("PbrDlgRegistration")));
            }

            if (_context._page3 != null)
            {
                // The field list is shown only once Page3 exists. Page3 pushes later changes
                // through SetSummary.
                lvFields.ItemsSource = _context._page3._summary;
            }

            // Brings this process's window to the front. Any exception from the activation is
            // ignored, and the page still loads.
            Process prcCurrent = Process.GetCurrentProcess();
            try
            {
                Interaction.AppActivate(prcCurrent.Id);
            }
            catch (Exception)
            {
            }

            // Topmost is turned off after activation so the window stops covering other windows.
            System.Windows.Application.Current.MainWindow.Topmost = false;  
        }

        /// <summary>
        /// Page3 calls this from its constructor and on every registration change, so the field
        /// list follows Page3's current summary.
        /// </summary>
        public void SetSummary(SummaryData summary)
        {
            lvFields.ItemsSource = summary;
        }
    }
}
