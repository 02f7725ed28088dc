// Stand-in for the host's password bank controls and helpers (PasswordBankAsm), which are not to
// be had here: the field editor of a registration, its summary list, and the move of a
// registration between folders.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using PasswordBankClr;

namespace PasswordBankAsm
{
	public class SummaryData : ObservableCollection<PwdbankRegfields.SummaryInfo>
	{
	}

	/// <summary>
	/// One row per field of the registration: its name and its editable value.
	/// </summary>
	public class PwdbankRegfields : UserControl
	{
		public class SummaryInfo
		{
			public SummaryInfo(string name, string value)
			{
				Name = name;
				Value = value;
			}
			public string Name { get; private set; }
			public string Value { get; private set; }
		}

		StackPanel _rows = new StackPanel();
		Registration _registration;

		public PwdbankRegfields()
		{
			Content = new ScrollViewer { Content = _rows };
		}

		public event EventHandler RegistrationChanged;

		/// <summary>
		/// A new instance each time the fields change; one handed out before is left as it is.
		/// </summary>
		public SummaryData Summary { get; private set; }

		public Registration Registration
		{
			get { return _registration; }
			set
			{
				_registration = value;
				_rows.Children.Clear();
				if (value == null)
					return;
				foreach (RegistrationField field in value.mFields)
					_rows.Children.Add(CreateRow(field));
				BuildSummary();
			}
		}

		DockPanel CreateRow(RegistrationField field)
		{
			DockPanel row = new DockPanel { Margin = new Thickness(0, 0, 0, 5) };
			TextBlock name = new TextBlock { Text = field.mFieldName, Width = 150 };
			TextBox value = new TextBox { Text = field.mFieldText };
			value.TextChanged += delegate
			{
				field.mFieldText = value.Text;
				BuildSummary();
				if (RegistrationChanged != null)
					RegistrationChanged(this, EventArgs.Empty);
			};
			row.Children.Add(name);
			row.Children.Add(value);
			return row;
		}

		void BuildSummary()
		{
			SummaryData summary = new SummaryData();
			foreach (RegistrationField field in _registration.mFields)
				summary.Add(new SummaryInfo(field.mFieldName, field.mFieldText));
			Summary = summary;
		}
	}

	public static class PasswordBank
	{
		/// <summary>
		/// Takes the registration out of whichever folder under root holds it and puts it into
		/// folder at index (-1: at the end).
		/// </summary>
		public static void ForceMoveRegistration(PbClrImpl pbclr, RegistrationFolder root, Registration registration, RegistrationFolder folder, int index)
		{
			RemoveRegistration(root, registration.mGuid);
			if (index < 0)
				folder.mRegistrations.Add(registration);
			else
				folder.mRegistrations.Insert(index, registration);
		}

		static void RemoveRegistration(RegistrationFolder folder, string guid)
		{
			folder.mRegistrations.RemoveAll(reg => reg.mGuid == guid);
			foreach (RegistrationFolder subfolder in folder.mSubfolders)
				RemoveRegistration(subfolder, guid);
		}
	}
}
