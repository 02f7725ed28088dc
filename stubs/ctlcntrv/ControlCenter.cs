// Stand-in for the suite's shared ControlCenter library, which is not to be had here: strings,
// skin, language, data source, the generated password and token lists, and the secret input box.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ControlCenter
{
	public static class InfraTools
	{
		/// <summary>
		/// The program's strings are resources of the running application.
		/// </summary>
		public static string GetString(string key)
		{
			return Application.Current.TryFindResource(key) as string;
		}

		public static void ShowError(Window owner, Exception exception)
		{
			if (owner == null)
				MessageBox.Show(exception.Message, GetString("DefaultCaption"), MessageBoxButton.OK, MessageBoxImage.Error);
			else
				MessageBox.Show(owner, exception.Message, GetString("DefaultCaption"), MessageBoxButton.OK, MessageBoxImage.Error);
		}

		/// <summary>
		/// There is no policy store here, so every policy has its default.
		/// </summary>
		public static T GetPolicy<T>(string name, T defaultValue)
		{
			return defaultValue;
		}

		public static string LimitString(string text, int length, bool ellipsis)
		{
			if (text.Length <= length)
				return text;
			return ellipsis ? text.Substring(0, length - 3) + "..." : text.Substring(0, length);
		}
	}

	/// <summary>
	/// The skin is the folder skin/ in the program's folder.
	/// </summary>
	public static class Skin
	{
		public static void LoadDefault()
		{
			if (!Directory.Exists(GetSkinPath()))
				throw new DirectoryNotFoundException("The skin folder is missing: " + GetSkinPath());
		}

		public static string GetSkinPath()
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skin");
		}
	}

	public static class UnmanagedUtils
	{
		static string _langId;

		public static void InfraInitialize()
		{
			_langId = CultureInfo.CurrentUICulture.Name;
		}

		/// <summary>
		/// The user's language, as read by InfraInitialize.
		/// </summary>
		public static string InfraGetLangId()
		{
			if (_langId == null)
				throw new InvalidOperationException("InfraInitialize was not called.");
			return _langId;
		}
	}

	/// <summary>
	/// The data the suite's pages share. The pages of the control center are not hosted here, so
	/// their sources are taken and not kept; only the identified user is.
	/// </summary>
	public class DataSource
	{
		public class PageSource
		{
			public PageSource(Assembly assembly, List<string> ignore)
			{
			}
			public PageSource(string assemblyName, List<string> ignore)
			{
			}
		}

		public DataSource(string name, List<PageSource> pages)
		{
		}

		public QlClr.User IdentifiedUser { get; set; }

		/// <summary>
		/// Exporting the user belongs to sign-in, which is not here: no export is offered.
		/// </summary>
		public bool CanAutoExportUser()
		{
			return false;
		}

		public void OnAutoExportUser(object sender, EventArgs e)
		{
		}
	}

	public class PasswordsData : ObservableCollection<SpgSelector.PasswordInfo>
	{
	}

	public class TokenInfoData : ObservableCollection<OtpSelector.TokenInfo>
	{
	}

	/// <summary>
	/// A box for a secret: masked, it shows dots only; unmasked, the clear text.
	/// </summary>
	public class PasswordInput : UserControl
	{
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text", typeof(string), typeof(PasswordInput),
			new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));
		public static readonly DependencyProperty IsMaskedProperty = DependencyProperty.Register(
			"IsMasked", typeof(bool), typeof(PasswordInput), new PropertyMetadata(true, OnIsMaskedChanged));

		PasswordBox _masked = new PasswordBox();
		TextBox _clear = new TextBox { Visibility = Visibility.Collapsed };

		public PasswordInput()
		{
			_masked.PasswordChanged += delegate { SetCurrentValue(TextProperty, _masked.Password); };
			_clear.TextChanged += delegate { SetCurrentValue(TextProperty, _clear.Text); };
			Grid grid = new Grid();
			grid.Children.Add(_masked);
			grid.Children.Add(_clear);
			Content = grid;
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public bool IsMasked
		{
			get { return (bool)GetValue(IsMaskedProperty); }
			set { SetValue(IsMaskedProperty, value); }
		}

		static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PasswordInput input = (PasswordInput)d;
			string text = (string)e.NewValue ?? "";
			if (input._masked.Password != text)
				input._masked.Password = text;
			if (input._clear.Text != text)
				input._clear.Text = text;
		}

		static void OnIsMaskedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PasswordInput input = (PasswordInput)d;
			input._masked.Visibility = input.IsMasked ? Visibility.Visible : Visibility.Collapsed;
			input._clear.Visibility = input.IsMasked ? Visibility.Collapsed : Visibility.Visible;
		}
	}
}

namespace ControlCenter.SpgSelector
{
	/// <summary>
	/// A generated password as the selector lists it.
	/// </summary>
	public class PasswordInfo
	{
		QlClr.GenPwd.GeneratedPassword _password;

		public PasswordInfo(QlClr.GenPwd.GeneratedPassword password)
		{
			_password = password;
		}

		public string WebSite { get { return _password.WebSite; } }
		public DateTime DateAndTime { get { return _password.DateAndTime; } }
		public string Password { get { return _password.Password; } }
	}
}

namespace ControlCenter.OtpSelector
{
	/// <summary>
	/// An OTP token as the selector lists it, with the skin's token icon.
	/// </summary>
	public class TokenInfo
	{
		public TokenInfo(QlClr.Otp.Token token)
		{
			OtpToken = token;
			Icon = new BitmapImage(new Uri(Skin.GetSkinPath() + "/token.png"));
		}

		public QlClr.Otp.Token OtpToken { get; private set; }
		public BitmapSource Icon { get; private set; }
	}
}
