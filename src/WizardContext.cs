/*
 * Shared state for the registration wizard. The constructor loads the registration with the given
 * id, builds the data source from five page sources, binds the identified user and runs SPG and
 * OTP field detection before the pages are created. Pages read and write each other's state
 * through the public fields here, and detection results are properties that raise change
 * notifications. CancelDlg deletes the registration from the root folder. FinishDlg moves it into
 * the chosen or a newly created folder, saves it and stores a setting. Each of them closes the
 * window only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using PasswordBankClr;
using ControlCenter;

namespace VistaReg
{
	/// <summary>
	/// This is a central storage location for the management dialog.  Anything that
	/// needs to be shared between the pages goes here.
	/// </summary>
	public class WizardContext: INotifyPropertyChanged
	{
		public PbClrImpl _pbclr;
		public Registration _registration; // new one being added
		public DataSource _ds;
		public Page1 _page1;
		public Page2a _page2a;
		public Page2 _page2;
		public Page3 _page3;
		public Page4 _page4;
		public Page5 _page5;
		public Page5a _page5a;
		public Page6 _page6;
		public Page7 _page7;

		public WizardContext(MainWindow dlgWindow, string registrationId)
		{
			this._dlgWindow = dlgWindow;
			// Any exception from creating the bank object or reading the registration is
			// swallowed. The null check below then returns early, leaving _ds and every page field
			// null.
			try
			{
				_pbclr = new PbClrImpl();
				_registration = _pbclr.GetRegistration(registrationId);
			}
			catch (Exception)
			{
			}
			if (_registration == null)
			{
				// no dialog
				return;
			}

			List<DataSource.PageSource> listPages = new List<DataSource.PageSource>();
			List<string> ignore = new List<string>();
			listPages.Add(new DataSource.PageSource(Assembly.GetExecutingAssembly(), ignore));
			listPages.Add(new DataSource.PageSource("ctlcntrv", ignore));
			listPages.Add(new DataSource.PageSource("apwdbank", ignore));
			listPages.Add(new DataSource.PageSource("aspwdgen", ignore));
			listPages.Add(new DataSource.PageSource("aotp", ignore));
			_ds = new DataSource("pbregv", listPages);

			// The identified user has to be set before the detection calls, which read its
			// generated passwords and tokens.
			QlClr.BioFrame frame = QlClr.BioFrame.GetBioFrame();
			_ds.IdentifiedUser = frame.CurrentIdentifiedUser;

			AutoDetectSpg();
			AutoDetectOtp();
			AutoDetectEWallet();

			// create the pages on the main thread (this avoids an unresponsive dialog)
			_page1 = new Page1(this);
			// Pages two to seven are built later at Background priority, so those fields stay null
			// until this callback runs. Page2a is created only when the detection above found
			// something; otherwise it stays null.
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
			{
				_page2 = new Page2(this);
				if (this.IsSmartFeatureDetected)
					_page2a = new Page2a(this);
				_page3 = new Page3(this);
				_page4 = new Page4(this);
				_page5 = new Page5(this);
				_page5a = new Page5a(this);
				_page6 = new Page6(this);
				_page7 = new Page7(this);
				return null;
			}), null);
		}

		//
		// INotifyPropertyChanged members
		//

		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		public bool IsSmartFeatureDetected
		{
			get
			{
				// The two list getters always return new empty lists, so in effect this is true
				// only when an SPG or OTP field was detected.
				return (DetectedSpgField != null || DetectedOtpField != null
					|| DetectedEWalletFields.Count > 0
					|| DetectedVariableFields.Count > 0);
			}
		}

		public RegistrationField DetectedSpgField
		{
			get
			{
				return _detectedSpgField;
			}
			set
			{
				_detectedSpgField = value;
				OnPropertyChanged("DetectedSpgField");
				OnPropertyChanged("IsSmartFeatureDetected");
			}
		}
		public PasswordsData SpgPasswords
		{
			get
			{
				return _spgPasswords;
			}
			set
			{
				_spgPasswords = value;
				OnPropertyChanged("SpgPasswords");
			}
		}
		public RegistrationField DetectedOtpField
		{
			get
			{
				return _detectedOtpField;
			}
			set
			{
				_detectedOtpField = value;
				OnPropertyChanged("DetectedOtpField");
				OnPropertyChanged("IsSmartFeatureDetected");
			}
		}
		public TokenInfoData OtpTokens
		{
			get
			{
				return _otpTokens;
			}
			set
			{
				_otpTokens = value;
				OnPropertyChanged("OtpTokens");
			}
		}
		public RegistrationField DetectedOtpNameField
		{
			get
			{
				return _detectedOtpNameField;
			}
			set
			{
				_detectedOtpNameField = value;
				OnPropertyChanged("DetectedOtpNameField");
				OnPropertyChanged("IsSmartFeatureDetected");
			}
		}
		public List<RegistrationField> DetectedEWalletFields
		{
			get
			{
				return new List<RegistrationField>();
			}
		}
		public List<RegistrationField> DetectedVariableFields
		{
			get
			{
				return new List<RegistrationField>();
			}
		}
		/// <summary>
		/// Builds a new list on each read, holding the registration's fields of type
		/// FIELD_TYPE_LOTUS_NOTES_PASSWORD in field order.
		/// </summary>
		public List<RegistrationField> DetectedLotusFields
		{
			get
			{
				List<RegistrationField> fields = new List<RegistrationField>();
				foreach (RegistrationField field in this._registration.mFields)
				{
					if (field.mFieldType == FieldType.FIELD_TYPE_LOTUS_NOTES_PASSWORD)
						fields.Add(field);
				}
				return fields;
			}
		}

		/// <summary>
		/// Publishes an empty list first, so SpgPasswords is non-null even when detection fails.
		/// Only a registration with exactly one ASPW field qualifies.
		/// </summary>
		bool AutoDetectSpg()
		{
			ArrayList passwords = new ArrayList();
			this.SpgPasswords = CreateSpgList(passwords);
			ArrayList spgFields = new ArrayList();
			foreach (RegistrationField field in _registration.mFields)
			{
				if (field.mFieldType == FieldType.FIELD_TYPE_ASPW)
					spgFields.Add(field);
			}
			if (spgFields.Count == 0 || spgFields.Count > 1)
				return false;

			// For a web registration, a generated password is primary when the last two labels of
			// its site match those of the frame URL. Otherwise the primary passwords are those
			// with an empty site, and everything else is secondary.
			WebRegistration webReg = _registration as WebRegistration;
			ArrayList secondary = new ArrayList();
			foreach (QlClr.GenPwd.GeneratedPassword gp in this._ds.IdentifiedUser.GeneratedPasswords)
			{
				if (webReg != null)
				{
					if (GetDomainFromUrl(gp.WebSite, 2) == GetDomainFromUrl(webReg.mFrameUrl, 2))
						passwords.Add(gp);
					else
						secondary.Add(gp);
				}
				else
				{
					if (gp.WebSite == string.Empty)
						passwords.Add(gp);
					else
						secondary.Add(gp);
				}
			}
			// With no primary match, the secondary passwords are dropped and the empty list stays.
			if (passwords.Count == 0)
				return false;
			// The comparer compares y to x, so the newest primary password comes first. Secondary
			// passwords are appended after the primary ones without sorting.
			passwords.Sort(new PasswordTimeComparer());
			this.DetectedSpgField = (RegistrationField)spgFields[0];
			passwords.AddRange(secondary);
			this.SpgPasswords = CreateSpgList(passwords);
			return true;
		}
		class PasswordTimeComparer : IComparer
		{
			int IComparer.Compare(object x, object y)
			{
				return ((QlClr.GenPwd.GeneratedPassword)y).DateAndTime.CompareTo(((QlClr.GenPwd.GeneratedPassword)x).DateAndTime);
			}
		}
		/// <summary>
		/// Resets OtpTokens to an empty list. Detection then needs an available OTP module, at
		/// least one user token and the IS_OTP flag on the registration.
		/// </summary>
		bool AutoDetectOtp()
		{
			this.OtpTokens = new TokenInfoData();
			if (!QlClr.Otp.Module.IsSomeAvailable() || this._ds.IdentifiedUser.OtpTokens.Count == 0)
				return false;
			if ((_registration.mFlags & RegFlags.IS_OTP) != 0)
			{
				ArrayList passf = this._pbclr.GetOtpPassfieldNames();
				ArrayList userf = this._pbclr.GetOtpUserfieldNames();
				if (passf.Count > 0 && userf.Count > 0)
				{
					// Fields are scanned in order. The first one whose name is in the password
					// list becomes the OTP field. The name field is the first one, at or after
					// that field, whose name is in the user list, and finding it ends the scan. A
					// missing name field still counts as success.
					foreach (RegistrationField field in _registration.mFields)
					{
						if (DetectedOtpField == null && passf.Contains(field.mFieldName))
							DetectedOtpField = field;
						if (DetectedOtpField != null && userf.Contains(field.mFieldName))
						{
							DetectedOtpNameField = field;
							break;
						}
					}
					if (DetectedOtpField != null)
					{
						this.OtpTokens = CreateOtpList(this._ds.IdentifiedUser.OtpTokens);
						return true;
					}
				}
			}
			return false;
		}
		bool AutoDetectEWallet()
		{
			return false;
		}

		PasswordsData CreateSpgList(ArrayList passwords)
		{
			PasswordsData list = new PasswordsData();
			foreach (QlClr.GenPwd.GeneratedPassword gp in passwords)
				list.Add(new ControlCenter.SpgSelector.PasswordInfo(gp));
			return list;
		}
		static string GetDomainFromUrl(string url, int level)
		{
			//
			// Trim the extension
			//

			int index;
			index = url.IndexOf("://");
			if (index != -1)
				url = url.Substring(index + 3);
			// If there's still a / then remove it too
			index = url.IndexOf('/');
			if (index != -1)
				url = url.Substring(0, index);

			// It will now be something like www.domain.com
			string[] parts = url.Split('.');

			// Restore to required level
			if (level <= parts.Length)
			{
				url = "";

				for (int count = level; count > 0; count--)
				{
					url += parts[parts.Length - count];

					if (count > 1)
						url += ".";
				}
			}
			return url;
		}
		TokenInfoData CreateOtpList(List<QlClr.Otp.Token> tokens)
		{
			TokenInfoData list = new TokenInfoData();
			foreach (QlClr.Otp.Token t in tokens)
				list.Add(new ControlCenter.OtpSelector.TokenInfo(t));
			return list;
		}

		public void CancelDlg()
		{
			// _dlgWindow is cleared after the first Cancel or Finish, so later calls do nothing.
			// Without a registration (an id the bank does not hold) there is nothing to delete.
			if (this._dlgWindow == null || _registration == null)
				return;

			// delete this registration
			RegistrationFolder rootFolder = this._pbclr.GetRootFolder();
			// Counts the root folder's registrations up to the one with the same GUID. If that one
			// is the third, i is 2 and that index is deleted.
			uint i = 0;
			foreach (Registration reg in rootFolder.mRegistrations)
			{
				if (reg.mGuid == _registration.mGuid)
					break;
				++i;
			}
			this._pbclr.DeleteRegistration(rootFolder.mGuid, i);
			this._pbclr.WriteChanges();

			this._dlgWindow.Close();
			this._dlgWindow.Shutdown();
			this._dlgWindow = null;
		}
		public void FinishDlg()
		{
			if (this._dlgWindow == null)
				return;
			RegistrationFolder rootFolder = this._pbclr.GetRootFolder();
			RegistrationFolder folder = rootFolder;
			if (_page6.FolderSelection == Page6.FolderSelectionType.SelectFolder)
			{
				foreach (RegistrationFolder tryFolder in rootFolder.mSubfolders)
				{
					if (tryFolder.mName == _page6.FolderName)
					{
						folder = tryFolder;
						break;
					}
				}
				// A selected name with no matching direct subfolder of the root becomes a
				// new-folder request, so that folder is created below rather than the registration
				// landing in the root.
				if (folder == rootFolder)
				{
					// if the registration is added to the root folder, the selected folder is stored as the new folder (which will not exist)
					// we just adjust here to go through the new folder logic
					_page6.FolderSelection = Page6.FolderSelectionType.NewFolder;
					_page6.NewFolderName = _page6.SelectedFolderName;
				}
			}
			if (_page6.FolderSelection == Page6.FolderSelectionType.NewFolder)
			{
				// must try to uniquify onto the root folder
				string testFolderName = _page6.FolderName;
				// GetValidSubfolderName can change the name through ref to make it unique under
				// the root. The root is then read again so the move below sees the new subfolder.
				this._pbclr.GetValidSubfolderName(rootFolder.mGuid, "", ref testFolderName);
				folder = this._pbclr.CreateSubfolder(rootFolder.mGuid, testFolderName);
				rootFolder = this._pbclr.GetRootFolder();
			}

			bool isOtp = false;
			foreach (RegistrationField field in _registration.mFields)
			{
				if (field.mFillType == FillType.FILL_TYPE_OTP)
				{
					isOtp = true;
					break;
				}
			}
			if (isOtp)
				_registration.mFlags |= RegFlags.IS_OTP;
			else
				_registration.mFlags &= ~RegFlags.IS_OTP;
			this._registration.mName = _page6.RegistrationName;
			PasswordBankAsm.PasswordBank.ForceMoveRegistration(this._pbclr, rootFolder, this._registration, folder, -1);
			this._pbclr.WriteChanges();

			// Auto-export runs only after the changes are written.
			if (this._ds.CanAutoExportUser())
				this._ds.OnAutoExportUser(null, null);

			// store the value of _page1.IsFinishEnabled
			// Page1's IsFinishEnabled is saved as DWORD 1 or 0 under the current user's settings
			// key, which is created where it is missing and opened writable.
			Microsoft.Win32.RegistryKey settings = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Protector Suite QL\1.0\settings");
			settings.SetValue(
				"PbwizStatus",
				_page1.IsFinishEnabled ? 1 : 0,
				Microsoft.Win32.RegistryValueKind.DWord);
			settings.Close();

			// Clearing _dlgWindow makes any later Finish or Cancel return at once.
			this._dlgWindow.Close();
			this._dlgWindow.Shutdown();
			this._dlgWindow = null;
		}

		MainWindow _dlgWindow;
		RegistrationField _detectedSpgField;
		RegistrationField _detectedOtpField;
		RegistrationField _detectedOtpNameField;
		PasswordsData _spgPasswords;
		TokenInfoData _otpTokens;
	}
}
