using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PasswordBankClr;

namespace VistaReg
{
	/// <summary>
	/// Troubleshooting, reached from Page5 when the test did not work. Next goes to the page
	/// where the chosen trouble is mended.
	/// </summary>
	public partial class Page5a: Page, INotifyPropertyChanged
	{
		public Page5a(WizardContext context)
		{
			_context = context;

			InitializeComponent();

			wizardBtns.IsFinishButtonVisible = false;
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
		// Bindable properties, set by Page5
		//

		public bool IsTrouble1NotLoadedVisible
		{
			get { return _trouble1NotLoadedVisible; }
			set { _trouble1NotLoadedVisible = value; OnPropertyChanged("IsTrouble1NotLoadedVisible"); }
		}
		public bool IsTrouble2NotFilledVisible
		{
			get { return _trouble2NotFilledVisible; }
			set { _trouble2NotFilledVisible = value; OnPropertyChanged("IsTrouble2NotFilledVisible"); }
		}
		public bool IsTrouble3NotSubmittedVisible
		{
			get { return _trouble3NotSubmittedVisible; }
			set { _trouble3NotSubmittedVisible = value; OnPropertyChanged("IsTrouble3NotSubmittedVisible"); }
		}
		public bool IsTrouble4NoLoginVisible
		{
			get { return _trouble4NoLoginVisible; }
			set { _trouble4NoLoginVisible = value; OnPropertyChanged("IsTrouble4NoLoginVisible"); }
		}

		/// <summary>
		/// A web registration's form sits in a frame, so loading it may be retried; a dialog has
		/// nothing to load.
		/// </summary>
		public bool CanRetryWithDifferentFrameSetting
		{
			get
			{
				return _context._registration is WebRegistration;
			}
		}

		//
		// Methods
		//

		void OnBack(object sender, RoutedEventArgs e)
		{
			this.NavigationService.Navigate(_context._page5);
		}

		/// <summary>
		/// Without a chosen trouble the page stays.
		/// </summary>
		void OnNext(object sender, RoutedEventArgs e)
		{
			if (radioNotLoaded.IsChecked == true)
			{
				this.NavigationService.Navigate(_context._page5);
			}
			else if (radioNotFilled.IsChecked == true || radioNoLogin.IsChecked == true)
			{
				this.NavigationService.Navigate(_context._page3);
			}
			else if (radioNotSubmitted.IsChecked == true)
			{
				// Page4 opens the manual selection when it is shown.
				_context._page4.ManualSelectionRequired = true;
				this.NavigationService.Navigate(_context._page4);
			}
		}

		void OnCancel(object sender, RoutedEventArgs e)
		{
			_context.CancelDlg();
		}

		WizardContext _context;
		bool _trouble1NotLoadedVisible;
		bool _trouble2NotFilledVisible;
		bool _trouble3NotSubmittedVisible;
		bool _trouble4NoLoginVisible;
	}
}
