/*
 * Final summary page of the wizard. It reads the choices held on the second and sixth pages
 * through the shared WizardContext and exposes them as read-only properties for the markup's
 * bindings. None of the getters caches a value, so OnLoaded raises change notifications for all of
 * them each time the page is shown. Back returns to the sixth page. Cancel and Finish hand control
 * to the context, which deletes or saves the registration and closes the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ControlCenter;

namespace VistaReg
{
	public partial class Page7: Page, INotifyPropertyChanged
	{
		public Page7(WizardContext context)
		{
			//get the wizard context
			_context = context;

			//have to get the path to the icon from the skin
			_webRegIcon = new BitmapImage(new Uri(Skin.GetSkinPath() + "/Web.ico"));
			// Both icons are loaded before InitializeComponent, so both fields are set before the
			// markup is built.
			_dlgRegIcon = new BitmapImage(new Uri(Skin.GetSkinPath() + "/Dialog.ico"));

			// InitializeComponent creates the named wizardBtns control, so its Next button can
			// only be hidden after this call.
			InitializeComponent();

			//the last page has no next button
			wizardBtns.IsNextButtonVisible = false;
		}

		//
		// INotifyPropertyChanged members
		//

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		//	
		// Bindable properties
		//

		public string SummaryText
		{
			get
			{
				// The label stays empty when the registration is neither web nor dialog. For a web
				// registration named Mail with no folder, it is the formatted first web text, a
				// space, then the third web text. A folder name adds the formatted second text and
				// a space between them.
				string label = "";

				if (_context._page2.IsWebRegistration)
				{
					label = string.Format(InfraTools.GetString("PbrSummary1Web"), InfraTools.LimitString(_context._page6.RegistrationName, 30, true));
					label += " ";
					if (_context._page6.FolderName.Length > 0)
					{
						label += string.Format(InfraTools.GetString("PbrSummary2"), _context._page6.FolderName);
						label += " ";
					}
					label += InfraTools.GetString("PbrSummary3Web");
				}
				else if (_context._page2.IsDlgRegistration)
				{
					label = string.Format(InfraTools.GetString("PbrSummary1Dlg"), InfraTools.LimitString(_context._page6.RegistrationName, 30, true));
					label += " ";
					if (_context._page6.FolderName.Length > 0)
					{
						label += string.Format(InfraTools.GetString("PbrSummary2"), _context._page6.FolderName);
						label += " ";
					}
					label += InfraTools.GetString("PbrSummary3Dlg");
				}

				return label;
			}
		}

		public BitmapSource FolderIcon
		{
			get
			{
				return _context._page6.FolderIcon;
			}
		}

		public BitmapSource RegistrationIcon
		{
			get
			{
				if (_context._page2.IsDlgRegistration)
					return _dlgRegIcon;
				else
					return _webRegIcon;
			}
		}

		public string RegistrationName
		{
			get
			{
				return InfraTools.LimitString(_context._page6.RegistrationName, 30, true);
			}
		}

		public string FolderName
		{
			get
			{
				return InfraTools.LimitString(_context._page6.FolderName, 30, true);
			}
		}

		public bool IsInFolder
		{
			get
			{
				return (_context._page6.FolderSelection != Page6.FolderSelectionType.NoFolder);
			}
		}

		public string RegPicMargin
		{
			get
			{
				// A margin reads left, top, right, bottom, so with a folder the registration
				// picture is moved 20 right and 5 down.
				if (!IsInFolder)
					return "0";
				else
					return "20,5,0,0";
			}
		}

		//
		// Methods
		//

		void OnBack(object sender, RoutedEventArgs e)
		{
			// Navigates to the page object held in the context, so the same sixth page, still
			// holding what the user entered, is shown again.
			this.NavigationService.Navigate(_context._page6);
		}

		void OnCancel(object sender, RoutedEventArgs e)
		{
			_context.CancelDlg();
		}

		void OnFinish(object sender, RoutedEventArgs e)
		{
			_context.FinishDlg();
		}

		/// <summary>
		/// The getters read _page2 and _page6 live, and those can change when the user goes back
		/// and returns.
		/// </summary>
		void OnLoaded(object sender, RoutedEventArgs e)
		{
			// send all of the notifications
			// all bindings will update
			OnPropertyChanged("SummaryText");
			OnPropertyChanged("RegistrationName");
			OnPropertyChanged("FolderName");
			OnPropertyChanged("IsInFolder");
			OnPropertyChanged("RegistrationIcon");
			OnPropertyChanged("FolderIcon");
			OnPropertyChanged("RegPicMargin");
		}

		WizardContext _context;
		BitmapSource _webRegIcon;
		BitmapSource _dlgRegIcon;
	}
}
