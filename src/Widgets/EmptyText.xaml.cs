using System.Windows.Controls;
namespace Fenbera.Applications.DrawAnywhere.Widgets {
/// <summary>
/// Interaction logic for EmptyText.xaml
/// </summary>
[WidgetAttribute("Text", Description="Text with no frame.")]
public partial class EmptyText : SimpleText
{
	#region Constructor
	public EmptyText()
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
