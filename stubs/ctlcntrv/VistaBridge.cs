// Stand-in for the VistaBridge UI library, which is not to be had here: the system's stock icons.
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace VistaBridge.UI
{
	public static class StockIcons
	{
		public static BitmapSource Warning
		{
			get { return Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Warning.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()); }
		}
	}
}
