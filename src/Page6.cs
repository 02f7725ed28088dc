using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ControlCenter;
using PasswordBankClr;

namespace VistaReg
{
	/// <summary>
	/// Name of the registration and the folder it is stored in. FinishDlg and Page7 read what the
	/// user entered here.
	/// </summary>
	public partial class Page6: Page
	{
		public enum FolderSelectionType
		{
			NoFolder,
			SelectFolder,
			NewFolder
		}

		public Page6(WizardContext context)
		{
			//get the wizard context
			_context = context;
			_registrationName = _context._registration.mName;
			_folderSelection = FolderSelectionType.NoFolder;
			_newFolderName = "";
			_folderIcon = new BitmapImage(new Uri(Skin.GetSkinPath() + "/folder.png"));

			// the existing folders are the subfolders of the root; the first one is preselected
			_folderNames = new List<string>();
			foreach (RegistrationFolder folder in _context._pbclr.GetRootFolder().mSubfolders)
				_folderNames.Add(folder.mName);
			_selectedFolderName = _folderNames.Count > 0 ? _folderNames[0] : "";

			InitializeComponent();

			wizardBtns.IsFinishButtonVisible = false;
		}

		//
		// Properties
		//

		public string RegistrationName
		{
			get { return _registrationName; }
			set { _registrationName = value; }
		}

		public FolderSelectionType FolderSelection
		{
			get { return _folderSelection; }
			set { _folderSelection = value; }
		}

		/// <summary>
		/// Bound ahead of SelectedItem, so the preselected folder is found among the items.
		/// </summary>
		public List<string> FolderNames
		{
			get { return _folderNames; }
		}

		public string SelectedFolderName
		{
			get { return _selectedFolderName; }
			set { _selectedFolderName = value; }
		}

		public string NewFolderName
		{
			get { return _newFolderName; }
			set { _newFolderName = value; }
		}

		/// <summary>
		/// The folder the registration goes into: "" when it goes into no folder.
		/// </summary>
		public string FolderName
		{
			get
			{
				if (_folderSelection == FolderSelectionType.NewFolder)
					return _newFolderName;
				if (_folderSelection == FolderSelectionType.SelectFolder)
					return _selectedFolderName;
				return "";
			}
		}

		public BitmapSource FolderIcon
		{
			get { return _folderIcon; }
		}

		//
		// Methods
		//

		void OnFolderSelectionChecked(object sender, RoutedEventArgs e)
		{
			if (sender == radioSelectFolder)
				_folderSelection = FolderSelectionType.SelectFolder;
			else if (sender == radioNewFolder)
				_folderSelection = FolderSelectionType.NewFolder;
			else
				_folderSelection = FolderSelectionType.NoFolder;
		}

		void OnBack(object sender, RoutedEventArgs e)
		{
			this.NavigationService.Navigate(_context._page5);
		}

		void OnNext(object sender, RoutedEventArgs e)
		{
			this.NavigationService.Navigate(_context._page7);
		}

		void OnCancel(object sender, RoutedEventArgs e)
		{
			_context.CancelDlg();
		}

		WizardContext _context;
		string _registrationName;
		FolderSelectionType _folderSelection;
		List<string> _folderNames;
		string _selectedFolderName;
		string _newFolderName;
		BitmapSource _folderIcon;
	}
}
