/*
 * Caches the widget XML serializers before the base application startup runs.
 */
using System.Windows;
using Fenbera.Applications.DrawAnywhere.Widgets;

namespace Fenbera.Applications.DrawAnywhere
{
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			Widget.CacheXmlSerializers();
			base.OnStartup(e);
		}
	}
}
