/*
 * Backs the page where detected special fields get their values: a generated password for an SPG
 * field, and an OTP token id, with an optional user id, for OTP fields. The constructor records
 * the text each field held when detected, and turning a feature off writes that text back. Radio
 * buttons, selection indexes and the user-id switch feed setters that write directly into the
 * detected field objects on the shared WizardContext and raise PropertyChanged for the bindings.
 * RefreshOtpPwdField and RefreshOtpNameField rebuild the OTP fields from the radio state, token
 * index and switch, and they are rerun from the setters and the handler that change those inputs.
 */
namespace VistaReg {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using System.ComponentModel;
    using ControlCenter;
    using ControlCenter.SpgSelector;
    using ControlCenter.OtpSelector;
    using QlClr.Otp;

    /// <summary>
    /// Interaction logic for Page2a.xaml
    /// </summary>
    public partial class Page2a : Page, INotifyPropertyChanged
    {
        private WizardContext _context;
        /// <summary>
        /// Both indexes start at 0, so the first password and the first token are preselected.
        /// </summary>
        private int _spgSelected;
        private int _otpSelected;
        private string _filledPassword;
        private string _filledValueInOtpField;
        private string _filledValueInOtpUserIdField;
        private bool _otpUserIdUsed;

        public Page2a(WizardContext context)
        {
            _context = context;
			// These are snapshots taken before any choice is written into the fields. An
			// undetected field gives "", so the Length checks below do not meet null at the start.
			_filledPassword = _context.DetectedSpgField != null ? _context.DetectedSpgField.mFieldText : "";
			_filledValueInOtpField = _context.DetectedOtpField != null ? _context.DetectedOtpField.mFieldText : "";
			_filledValueInOtpUserIdField = _context.DetectedOtpNameField != null ? _context.DetectedOtpNameField.mFieldText : "";
            // By default the token's own user id replaces the typed one.
            _otpUserIdUsed = true;
            InitializeComponent();

            wizardBtns.IsFinishButtonVisible = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #region SPG
        public bool IsSpgDetected
        {
            get
            {
                return _context.DetectedSpgField != null;
            }
        }

        public bool IsSpgUsed
        {
            get
            {
                return radioSpg.IsChecked == true;
            }
        }

        public string SpgNotification
        {
            get
            {
                return InfraTools.GetString("PbrSpgNotification");
            }
        }

        public string FilledPassword
        {
            get
            {
                return _filledPassword;
            }
            set
            {
                // Setting this does not write the field itself. OnRadioSpgChanged copies it into
                // the field when SPG is switched off.
                _filledPassword = value;
                OnPropertyChanged("FilledPassword");
            }
        }

        public bool IsDetectedPasswordFilled
        {
            get
            {
                return FilledPassword.Length > 0;
            }
        }

        public PasswordsData SpgPasswords
        {
            get
            {
                return _context.SpgPasswords;
            }
        }

        public int SpgSelected
        {
            get
            {
                return _spgSelected;
            }
            // OnRadioSpgChanged reapplies the current index when the SPG radio is checked again.
            // An index outside SpgPasswords (for example -1) updates the property
            // but leaves the field text unchanged.
            set
            {
                _spgSelected = value;
                OnPropertyChanged("SpgSelected");
                if (_spgSelected >= 0 && SpgPasswords.Count > _spgSelected)
                {
                    // DetectedSpgField must be non-null whenever the index is in range. For
                    // example, with three passwords, index 2 writes SpgPasswords[2].Password into
                    // the field.
                    _context.DetectedSpgField.mFieldText = SpgPasswords[_spgSelected].Password;
                }
            }
        }
        #endregion
        #region OTP

        public bool IsOtpDetected
        {
            get
            {
                return _context.DetectedOtpField != null;
            }
        }

        public bool IsOtpUserIdDetected
        {
            get
            {
                return _context.DetectedOtpNameField != null;
            }
        }

        public string OtpNotification
        {
            get
            {
                return InfraTools.GetString("PbrOtpNotification");
            }
        }

        public string FilledValueInOtpField
        {
            get
            {
                return _filledValueInOtpField;
            }
            set
            {
                _filledValueInOtpField = value;
                OnPropertyChanged("FilledValueInOtpField");
                // IsDetectedOtpFieldFilled depends on this text, so it is notified as well.
                OnPropertyChanged("IsDetectedOtpFieldFilled");
                // While OTP is on, the refresh keeps the token id in the field. The typed value
                // returns to the field only when OTP is switched off.
                RefreshOtpPwdField();
            }
        }

        public string FilledValueInOtpUserIdField
        {
            get
            {
                return _filledValueInOtpUserIdField;
            }
            set
            {
                _filledValueInOtpUserIdField = value;
                OnPropertyChanged("FilledValueInOtpUserIdField");
                OnPropertyChanged("IsDetectedOtpUserIdFieldFilled");
                // With OTP off, the refresh writes the new typed value into the name field right
                // away.
                RefreshOtpNameField();
            }
        }

        public bool IsDetectedOtpFieldFilled
        {
            get
            {
                return FilledValueInOtpField.Length > 0;
            }
        }

        public bool IsDetectedOtpUserIdFieldFilled
        {
            get
            {
                return FilledValueInOtpUserIdField.Length > 0;
            }
        }

        public TokenInfoData OtpTokens
        {
            get
            {
                return _context.OtpTokens;
            }
        }

        public int OtpSelected
        {
            get
            {
                return _otpSelected;
            }
            set
            {
                _otpSelected = value;
                OnPropertyChanged("OtpSelected");
                // OtpUserId and IsOtpUserIdContained depend on the selected token, so bindings on
                // them are refreshed as well.
                OnPropertyChanged("OtpUserId");
                OnPropertyChanged("IsOtpUserIdContained");

                RefreshOtpPwdField();
                RefreshOtpNameField();
            }
        }

        public bool IsOtpUsed
        {
            get
            {
                return  radioOtp.IsChecked == true;
            }
        }

        public bool IsOtpUserIdUsed
        {
            get
            {
                return _otpUserIdUsed;
            }
            set
            {
                _otpUserIdUsed = value;
                OnPropertyChanged("IsOtpUserIdUsed");
                RefreshOtpNameField();
            }
        }

        public bool IsOtpUserIdContained
        {
            get
            {
                // Example: with two tokens and _otpSelected set to 1, this is true only if the OTP
                // radio is checked and token 1's module is OTPT_OATH_HOTP. Index 2 or -1 gives
                // false without touching the list.
                return IsOtpUsed && _otpSelected >= 0 && OtpTokens.Count > _otpSelected && OtpTokens[_otpSelected].OtpToken.OtpModule.Type == ModuleType.OTPT_OATH_HOTP;
            }
        }

        /// <summary>
        /// Writes the token id, not a password, with FILL_TYPE_OTP. It does nothing when OTP is off, the
        /// index is out of range or no OTP field was detected, so the field keeps its last content.
        /// </summary>
        private void RefreshOtpPwdField()
        {
            if (IsOtpUsed && OtpSelected >= 0 && OtpTokens.Count > OtpSelected && _context.DetectedOtpField != null)
            {
                _context.DetectedOtpField.mFillType = PasswordBankClr.FillType.FILL_TYPE_OTP;
                _context.DetectedOtpField.mFieldText = OtpTokens[OtpSelected].OtpToken.Id.ToString();
            }
        }

        /// <summary>
        /// Changes the name field only for an HOTP token, or when OTP is off. It uses the token's
        /// user id when IsOtpUserIdUsed is set, otherwise the value originally found on the page.
        /// </summary>
        private void RefreshOtpNameField()
        {
            // Example: with OTP on and a non-HOTP token, both conditions fail and the name field
            // keeps its last text. With OTP off, the typed value is written back.
            if (_context.DetectedOtpNameField != null && (IsOtpUserIdContained || !IsOtpUsed))
            {
                _context.DetectedOtpNameField.mFillType = PasswordBankClr.FillType.FillString;
                // The condition reads as (IsOtpUsed && IsOtpUserIdUsed). Inside this branch, OTP
                // on already implies an HOTP token.
                _context.DetectedOtpNameField.mFieldText = IsOtpUsed && IsOtpUserIdUsed ? OtpUserId : FilledValueInOtpUserIdField;
            }
        }

        public string OtpUserId
        {
            get
            {
                // The user id is taken from Details[1], so an HOTP token needs at least two detail
                // entries.
                if (IsOtpUserIdContained)
                    return OtpTokens[_otpSelected].OtpToken.Details[1].mPropertyValue;
                else
                    return "";
            }
        }
        #endregion
        #region Variable

        /// <summary>
        /// The e-wallet and variable members only report what was detected. This page writes
        /// nothing into those fields.
        /// </summary>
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

        #endregion
        private void OnBack(object sender, RoutedEventArgs e)
        {
            // Back goes to Page1 even if Page2 exists.
            this.NavigationService.Navigate(_context._page1);
        }

        private void OnNext(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(_context._page3);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _context.CancelDlg();
        }

        /// <summary>
        /// Checked fires only on the radio becoming checked, so the else branch runs when
        /// radioNoSpg is chosen. It puts back the original password. Reapplying the current index
        /// writes its generated password again.
        /// </summary>
        private void OnRadioSpgChanged(object sender, RoutedEventArgs e)
        {
            if (radioSpg.IsChecked == true)
            {
                SpgSelected = _spgSelected;
            }
            else {
                // DetectedSpgField must be non-null here, just as in the SpgSelected setter.
                _context.DetectedSpgField.mFieldText = FilledPassword;
            }

            // IsSpgUsed reads the radio directly, so its bindings need this notification after
            // every toggle.
            OnPropertyChanged("IsSpgUsed");
        }

        private void OnRadioOtpChanged(object sender, RoutedEventArgs e)
        {
            // Reapplying the current index runs both refreshes. They run again below, after
            // IsOtpUsed has been notified. When OTP is off, both fields get back what was typed,
            // and the OTP field fills as a plain string again.
            if (radioOtp.IsChecked == true)
            {
                OtpSelected = _otpSelected;
            }
            else
            {
                _context.DetectedOtpField.mFieldText = FilledValueInOtpField;
                _context.DetectedOtpField.mFillType = PasswordBankClr.FillType.FillString;
            }

            // These three properties read radioOtp, so their bindings are renotified after it
            // changes.
            OnPropertyChanged("IsOtpUsed");
            OnPropertyChanged("IsOtpUserIdContained");
            OnPropertyChanged("OtpUserId");
            RefreshOtpPwdField();
            RefreshOtpNameField();
        }
    }
}
