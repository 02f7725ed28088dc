// Stand-in for the host's password bank (PasswordBankClr), which is not to be had here.
// The bank is the XML file passbank.xml in the program's folder; it also records the windows
// the host would watch live, so that the wizard's button selection and test have data to use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace PasswordBankClr
{
	public enum FieldType { FIELD_TYPE_TEXT, FIELD_TYPE_PASSWORD, FIELD_TYPE_ASPW, FIELD_TYPE_LOTUS_NOTES_PASSWORD }

	public enum FillType { FillString, FILL_TYPE_OTP }

	[Flags]
	public enum RegFlags : uint { IS_OTP = 0x1 }

	public enum AutoSubmitType { None, Manual, Automatic }

	[Flags]
	public enum DetailFlags { FLAG_BUTTON = 0x1, FLAG_IMAGE = 0x2 }

	/// <summary>
	/// Flags for TestRegistration and the results it returns.
	/// </summary>
	public static class TestResult
	{
		public const uint FLAG_CLEAR = 0x1;
		public const uint FLAG_NEWWIN = 0x2;
		public const uint SUCCESS = 0;
		public const uint WINDOW_NOT_FOUND = 0x100;
		public const uint CONTAINER_NOT_FOUND = 0x200;
	}

	public class RegistrationField
	{
		public string mFieldName;
		public string mFieldText;
		public FieldType mFieldType;
		public FillType mFillType;
	}

	[XmlInclude(typeof(WebRegistration)), XmlInclude(typeof(DlgRegistration))]
	public class Registration
	{
		public string mGuid;
		public string mName;
		public RegFlags mFlags;
		public List<RegistrationField> mFields = new List<RegistrationField>();
		public AutoSubmitType mAutoSubmit;
		public string mSubmitElementId;
		public uint mSubmitX;
		public uint mSubmitY;
	}

	public class WebRegistration : Registration
	{
		public string mFrameUrl;
		public int mFrameNumber;
		public string mFormName;
	}

	public class DlgRegistration : Registration
	{
		public string mCaption;
	}

	public class RegistrationFolder
	{
		public string mGuid;
		public string mName;
		public List<Registration> mRegistrations = new List<Registration>();
		public List<RegistrationFolder> mSubfolders = new List<RegistrationFolder>();
	}

	/// <summary>
	/// A form, button or image of a watched window; mRect is in screen coordinates.
	/// </summary>
	public class WinDetails
	{
		public string mId;
		public Rectangle mRect;
		public string mContainerId;
		public DetailFlags mFlags;
	}

	/// <summary>
	/// An open window of a registration. For a web page mForms holds its forms ("frame>form");
	/// a dialog is itself the container of its elements.
	/// </summary>
	public class RegistrationWindow
	{
		public string mId;
		public string mRegistrationGuid;
		public Rectangle mRect;
		public List<WinDetails> mForms = new List<WinDetails>();
		public List<WinDetails> mElements = new List<WinDetails>();
	}

	public class PasswordBankFile
	{
		public RegistrationFolder mRoot;
		public List<string> mOtpPassfieldNames = new List<string>();
		public List<string> mOtpUserfieldNames = new List<string>();
		public List<RegistrationWindow> mWindows = new List<RegistrationWindow>();
	}

	public class PbClrImpl
	{
		static readonly XmlSerializer _serializer = new XmlSerializer(typeof(PasswordBankFile));
		readonly string _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "passbank.xml");
		readonly PasswordBankFile _bank;

		/// <summary>
		/// Loads the bank; a missing file throws.
		/// </summary>
		public PbClrImpl()
		{
			using (FileStream stream = File.OpenRead(_path))
				_bank = (PasswordBankFile)_serializer.Deserialize(stream);
		}

		public void WriteChanges()
		{
			using (FileStream stream = File.Create(_path))
				_serializer.Serialize(stream, _bank);
		}

		public RegistrationFolder GetRootFolder()
		{
			return _bank.mRoot;
		}

		public Registration GetRegistration(string id)
		{
			return FindRegistration(_bank.mRoot, id);
		}

		static Registration FindRegistration(RegistrationFolder folder, string id)
		{
			Registration found = folder.mRegistrations.Find(reg => reg.mGuid == id);
			for (int i = 0; found == null && i < folder.mSubfolders.Count; i++)
				found = FindRegistration(folder.mSubfolders[i], id);
			return found;
		}

		static RegistrationFolder FindFolder(RegistrationFolder folder, string guid)
		{
			if (folder.mGuid == guid)
				return folder;
			foreach (RegistrationFolder subfolder in folder.mSubfolders)
			{
				RegistrationFolder found = FindFolder(subfolder, guid);
				if (found != null)
					return found;
			}
			return null;
		}

		public void DeleteRegistration(string folderGuid, uint index)
		{
			RegistrationFolder folder = FindFolder(_bank.mRoot, folderGuid);
			if (folder != null && index < folder.mRegistrations.Count)
				folder.mRegistrations.RemoveAt((int)index);
		}

		public RegistrationFolder CreateSubfolder(string parentGuid, string name)
		{
			RegistrationFolder folder = new RegistrationFolder();
			folder.mGuid = Guid.NewGuid().ToString("B");
			folder.mName = name;
			FindFolder(_bank.mRoot, parentGuid).mSubfolders.Add(folder);
			return folder;
		}

		/// <summary>
		/// Changes name to one that no subfolder of the parent has, but currentName (the folder's
		/// own name when it is renamed): "Work", "Work (2)", "Work (3)" ...
		/// </summary>
		public void GetValidSubfolderName(string parentGuid, string currentName, ref string name)
		{
			List<RegistrationFolder> subfolders = FindFolder(_bank.mRoot, parentGuid).mSubfolders;
			string baseName = name;
			string tryName = name;
			for (int count = 2; subfolders.Exists(f => f.mName == tryName && f.mName != currentName); count++)
				tryName = string.Format("{0} ({1})", baseName, count);
			name = tryName;
		}

		public ArrayList GetOtpPassfieldNames()
		{
			return new ArrayList(_bank.mOtpPassfieldNames);
		}

		public ArrayList GetOtpUserfieldNames()
		{
			return new ArrayList(_bank.mOtpUserfieldNames);
		}

		/// <summary>
		/// The ids of the registration's open windows; empty when none is open.
		/// </summary>
		public ArrayList GetWindowForRegistration(string guid)
		{
			ArrayList wnd = new ArrayList();
			foreach (RegistrationWindow window in _bank.mWindows)
				if (window.mRegistrationGuid == guid)
					wnd.Add(window.mId);
			return wnd;
		}

		RegistrationWindow FindWindow(ArrayList wnd)
		{
			if (wnd.Count == 0)
				return null;
			return _bank.mWindows.Find(window => window.mId == (string)wnd[0]);
		}

		public ArrayList GetFormDetails(ArrayList wnd)
		{
			RegistrationWindow window = FindWindow(wnd);
			return window == null ? new ArrayList() : new ArrayList(window.mForms);
		}

		/// <summary>
		/// The elements of that container whose kind is in flags. An empty containerId means the
		/// dialog itself, which then comes first.
		/// </summary>
		public ArrayList GetFieldDetails(ArrayList wnd, string containerId, DetailFlags flags)
		{
			ArrayList details = new ArrayList();
			RegistrationWindow window = FindWindow(wnd);
			if (window == null)
				return details;
			if (containerId == string.Empty)
			{
				WinDetails dialog = new WinDetails();
				dialog.mId = window.mId;
				dialog.mRect = window.mRect;
				details.Add(dialog);
			}
			foreach (WinDetails element in window.mElements)
				if (element.mContainerId == containerId && (element.mFlags & flags) != 0)
					details.Add(element);
			return details;
		}

		public uint TestRegistration(ArrayList wnd, Registration registration, uint flags)
		{
			RegistrationWindow window = FindWindow(wnd);
			if (window == null)
				return TestResult.WINDOW_NOT_FOUND;
			WebRegistration web = registration as WebRegistration;
			if (web != null && !window.mForms.Exists(form => form.mId == string.Format("{0}>{1}", web.mFrameNumber, web.mFormName)))
				return TestResult.CONTAINER_NOT_FOUND;
			return TestResult.SUCCESS;
		}
	}
}
