// Stand-in for the MahApps.Metro package, which can't be had here: only the controls that the
// windows use, as plain WPF controls.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
	public class MetroWindow : Window
	{
	}

	public class Tile : Button
	{
		public string Title
		{
			get { return Content as string; }
			set { Content = value; }
		}
	}
}
