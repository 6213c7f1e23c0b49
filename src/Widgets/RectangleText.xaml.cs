using System.Windows.Controls;
namespace Fenbera.Applications.DrawAnywhere.Widgets {
/// <summary>
/// Interaction logic for RectangleText.xaml
/// </summary>
[WidgetAttribute("Rectangle", Description="Rectangle that can contain text.")]
public partial class RectangleText : SimpleText
{
	#region Constructor
	public RectangleText()
	{
		InitializeComponent();
	}
	#endregion Constructor

	protected override void OnIsSelectedChanged(IsSelectedChangedArgs args)
	{
		base.OnIsSelectedChanged(args);
		// Base runs first so IsSelectedChanged subscribers are notified before focus moves. Focus
		// is only taken when this is the sole selected element. OwnerLayer must be set by then.
		if (args.IsSelected && OwnerLayer.GetSelectedElements().IsOnlyItem(this)) {
			textBox.Focus();
		}
	}
}
}
