/*
 * Reusable row of Back, Next, Finish and Cancel buttons. Each button's click handler re-raises the
 * click as this control's own bubbling routed event, so the hosting page handles the control's
 * events rather than the inner buttons'. Eight bool properties hold each button's visibility and
 * enabled state. They raise change notifications so the markup's bindings follow them, and all of
 * them start true.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace VistaReg
{
	public partial class WizardButtons: UserControl, INotifyPropertyChanged
	{
		// Routed Events declaration
		public static readonly RoutedEvent BackButtonClickEvent =
					EventManager.RegisterRoutedEvent(
						"BackButtonClick",
						RoutingStrategy.Bubble,
						typeof(RoutedEventHandler),
						typeof(WizardButtons)
						);
		/// <summary>
		/// Bubble routing carries each event up from this control through its parents, so a handler
		/// set on the control or on any ancestor, such as the hosting page, receives it.
		/// </summary>
		public static readonly RoutedEvent NextButtonClickEvent =
					EventManager.RegisterRoutedEvent(
						"NextButtonClick",
						RoutingStrategy.Bubble,
						typeof(RoutedEventHandler),
						typeof(WizardButtons)
						);
		public static readonly RoutedEvent FinishButtonClickEvent =
					EventManager.RegisterRoutedEvent(
						"FinishButtonClick",
						RoutingStrategy.Bubble,
						typeof(RoutedEventHandler),
						typeof(WizardButtons)
						);
		public static readonly RoutedEvent CancelButtonClickEvent =
					EventManager.RegisterRoutedEvent(
						"CancelButtonClick",
						RoutingStrategy.Bubble,
						typeof(RoutedEventHandler),
						typeof(WizardButtons)
						);

		/// <summary>
		/// The fields are set before InitializeComponent so that any binding evaluated while the
		/// markup is built reads true rather than the default false.
		/// </summary>
		public WizardButtons()
		{
			// by default, all buttons are visible and enabled
			_btnBackVisible = _btnNextVisible = _btnFinishVisible = _btnCancelVisible = true;
			_btnBackEnabled = _btnNextEnabled = _btnFinishEnabled = _btnCancelEnabled = true;

			InitializeComponent();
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
		// Event handlers
		//

		void OnBack(object sender, RoutedEventArgs e)
		{
			// The new args name only the routed event and leave the source to RaiseEvent, which
			// sets it to this control rather than to the inner button that was clicked.
			this.RaiseEvent(new RoutedEventArgs(BackButtonClickEvent));
		}
		void OnNext(object sender, RoutedEventArgs e)
		{
			this.RaiseEvent(new RoutedEventArgs(NextButtonClickEvent));
		}
		void OnFinish(object sender, RoutedEventArgs e)
		{
			this.RaiseEvent(new RoutedEventArgs(FinishButtonClickEvent));
		}
		void OnCancel(object sender, RoutedEventArgs e)
		{
			this.RaiseEvent(new RoutedEventArgs(CancelButtonClickEvent));
		}

		// event accessors

		public event RoutedEventHandler BackButtonClick
		{
			// These custom accessors store handlers in the element's routed-event table instead of
			// a delegate field. That is what lets the markup attach them by event name and lets
			// RaiseEvent find them.
			add { this.AddHandler(BackButtonClickEvent, value); }
			remove { this.RemoveHandler(BackButtonClickEvent, value); }
		}
		public event RoutedEventHandler NextButtonClick
		{
			add { this.AddHandler(NextButtonClickEvent, value); }
			remove { this.RemoveHandler(NextButtonClickEvent, value); }
		}
		public event RoutedEventHandler FinishButtonClick
		{
			add { this.AddHandler(FinishButtonClickEvent, value); }
			remove { this.RemoveHandler(FinishButtonClickEvent, value); }
		}
		public event RoutedEventHandler CancelButtonClick
		{
			add { this.AddHandler(CancelButtonClickEvent, value); }
			remove { this.RemoveHandler(CancelButtonClickEvent, value); }
		}

		// properties

		public bool IsBackButtonVisible
		{
			get { return _btnBackVisible; }
			// Every setter raises the notification even when the value is unchanged, so a binding
			// re-reads it on each assignment.
			set { _btnBackVisible = value; OnPropertyChanged("IsBackButtonVisible"); }
		}
		public bool IsNextButtonVisible
		{
			get { return _btnNextVisible; }
			set { _btnNextVisible = value; OnPropertyChanged("IsNextButtonVisible"); }
		}
		public bool IsFinishButtonVisible
		{
			get { return _btnFinishVisible; }
			set { _btnFinishVisible = value; OnPropertyChanged("IsFinishButtonVisible"); }
		}
		public bool IsCancelButtonVisible
		{
			get { return _btnCancelVisible; }
			set { _btnCancelVisible = value; OnPropertyChanged("IsCancelButtonVisible"); }
		}

		public bool IsBackButtonEnabled
		{
			get { return _btnBackEnabled; }
			set { _btnBackEnabled = value; OnPropertyChanged("IsBackButtonEnabled"); }
		}
		public bool IsNextButtonEnabled
		{
			get { return _btnNextEnabled; }
			set { _btnNextEnabled = value; OnPropertyChanged("IsNextButtonEnabled"); }
		}
		public bool IsFinishButtonEnabled
		{
			get { return _btnFinishEnabled; }
			set { _btnFinishEnabled = value; OnPropertyChanged("IsFinishButtonEnabled"); }
		}
		public bool IsCancelButtonEnabled
		{
			get { return _btnCancelEnabled; }
			set { _btnCancelEnabled = value; OnPropertyChanged("IsCancelButtonEnabled"); }
		}
		bool _btnBackVisible;
		bool _btnNextVisible;
		bool _btnFinishVisible;
		bool _btnCancelVisible;
		bool _btnBackEnabled;
		bool _btnNextEnabled;
		bool _btnFinishEnabled;
		bool _btnCancelEnabled;
	}
}
