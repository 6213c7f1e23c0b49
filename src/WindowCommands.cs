/*
 * Routed commands for toggling full screen and for showing or hiding the window, bound in
 * MainWindow's constructor.
 */
using System.Windows.Input;

namespace Fenbera.Applications.DrawAnywhere
{
	public static class WindowCommands
	{
		public static RoutedCommand ToggleFullScreen = new RoutedCommand();
		public static RoutedCommand Show = new RoutedCommand();
		public static RoutedCommand Hide = new RoutedCommand();

	}
}
