/*
 * Adds a Text dependency property to TextBase and reports each change of it through TextChanged.
 * The static callback casts the changed object to SimpleText, packs the old and new strings into
 * routed-change args, and passes them to the overridable OnTextChanged, which calls TextChanged's
 * subscribers.
 */
using System;
using System.Windows;
// Required for TextChanged
using RoutedPropertyChangedEventHandler = System.Windows.RoutedPropertyChangedEventHandler<System.String>;
using RoutedPropertyChangedEventArgs = System.Windows.RoutedPropertyChangedEventArgs<System.String>;
namespace Fenbera.Applications.DrawAnywhere.Widgets
{
/// <summary>
///  Widget capable of handling a text.
/// </summary>
public class SimpleText : TextBase
{
	#region Text Property
	/// <summary>
	/// No default value is given, so Text starts as null.
	/// </summary>
	public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SimpleText), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnTextChanged)));

	/// <summary>
	/// The text content of the box
	/// </summary>
	[WidgetValue]
	public string Text {
		get {
			return (string) this.GetValue(TextProperty);
		}
		set {
			base.SetValue(TextProperty, value);
		}
	}

	public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler), typeof(SimpleText));

	private static void OnTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
	{
		var widget = (SimpleText) obj;
		// TextChangedEvent only tags these args here; OnTextChanged invokes the CLR TextChanged
		// event directly instead of routing it through the element tree.
		var e = new RoutedPropertyChangedEventArgs((string) args.OldValue, (string) args.NewValue, SimpleText.TextChangedEvent);
		widget.OnTextChanged(e);
	}

	protected virtual void OnTextChanged(RoutedPropertyChangedEventArgs args)
	{
		if (this.TextChanged != null) {
			TextChanged(this, args);
		}
	}
	#endregion Text Property

	/// <summary>
	/// Raised when the Text Property has changed.
	/// </summary>
	public event RoutedPropertyChangedEventHandler TextChanged;
}
}
