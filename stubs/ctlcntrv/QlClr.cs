// Stand-in for the suite's biometric framework (QlClr), which is not to be had here: no
// fingerprint device and no sign-in. The identified user, with the passwords generated for them
// and their OTP tokens, is read from user.xml in the program's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace QlClr
{
	public class User
	{
		public List<GenPwd.GeneratedPassword> GeneratedPasswords = new List<GenPwd.GeneratedPassword>();
		public List<Otp.Token> OtpTokens = new List<Otp.Token>();
	}

	public class BioFrame
	{
		static BioFrame _frame;

		BioFrame()
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "user.xml");
			using (FileStream stream = File.OpenRead(path))
				CurrentIdentifiedUser = (User)new XmlSerializer(typeof(User)).Deserialize(stream);
		}

		public static BioFrame GetBioFrame()
		{
			if (_frame == null)
				_frame = new BioFrame();
			return _frame;
		}

		public User CurrentIdentifiedUser { get; private set; }
	}
}

namespace QlClr.GenPwd
{
	public class GeneratedPassword
	{
		public string WebSite;
		public DateTime DateAndTime;
		public string Password;
	}
}

namespace QlClr.Otp
{
	public enum ModuleType { OTPT_OATH_HOTP, OTPT_OATH_TOTP }

	public class Module
	{
		public ModuleType Type { get; set; }

		/// <summary>
		/// Whether an OTP module is there for the identified user's tokens.
		/// </summary>
		public static bool IsSomeAvailable()
		{
			return BioFrame.GetBioFrame().CurrentIdentifiedUser.OtpTokens.Exists(token => token.OtpModule != null);
		}
	}

	public class TokenProperty
	{
		public string mPropertyValue;
	}

	public class Token
	{
		public Token()
		{
			Details = new List<TokenProperty>();
		}
		public uint Id { get; set; }
		public Module OtpModule { get; set; }
		public List<TokenProperty> Details { get; set; }
	}
}
