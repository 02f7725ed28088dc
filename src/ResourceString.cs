using System;
using System.Windows.Markup;

namespace VistaReg
{
	/// <summary>
	/// This class returns the string it holds.
	/// It does not inherit from string (since string is sealed) but acts like a string
	/// when passed to a string parameter.
	/// </summary>
	[MarkupExtensionReturnType(typeof(string))]
	[System.Windows.Localizability(System.Windows.LocalizationCategory.Text)]
	public class ResourceString: MarkupExtension
	{
		/// <summary>
		/// Null until Content is set. ProvideValue and the string conversion then both return null.
		/// </summary>
		string _string;
		
		/// <summary>
		/// This property is how we can use the class like a string.
		/// </summary>
		public string Content
		{
			set
			{
				_string = value;
			}
			get
			{
				return _string;
			}
		}

		/// <summary>
		/// Implementation of MarkupExtension.ProvideValue.  Called during compilation/parsing.
		/// Provides the actual text to be displayed.
		/// </summary>
		/// <param name="serviceProvider">Not used.</param>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// The service provider is ignored. The text comes only from Content.
			return _string;
		}

		/// <summary>
		/// Implicit conversion to a string.
		/// </summary>
		/// <returns>The string</returns>
		public static implicit operator string(ResourceString str)
		{
			return str.Content;
		}
	}
}
