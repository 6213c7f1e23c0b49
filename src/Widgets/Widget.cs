using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
namespace Fenbera.Applications.DrawAnywhere.Widgets {
/// <summary>
/// Base class for all widgets.
/// </summary>
[WidgetValuePropertyAttribute("ForegroundColorProperty", Category = "Appearance")]
[WidgetValuePropertyAttribute("BackgroundColorProperty", Category = "Appearance")]
[WidgetValuePropertyAttribute("DrawingThicknessProperty", Category = "Appearance")]
public class Widget : UserControl, IXmlSerializable, ICloneable
{
	#region Properties and Dependency Properties

	/// <summary>
	/// The position of the widget on the (InkCanvas) canvas
	/// </summary>
	[WidgetValueAttribute(Category = "Layout")]
	public Point WidgetPosition {
		// An unset position reads as NaN, since the attached InkCanvas.Left and Top default to
		// NaN.
		get {
			return new Point(
				InkCanvas.GetLeft(this),
				InkCanvas.GetTop(this)
			);
		}
		set {
			InkCanvas.SetTop(this, value.Y);
			InkCanvas.SetLeft(this, value.X);
		}
	}

	/// <summary>
	/// The size of the widget on the (InkCanvas) canvas
	/// </summary>
	[WidgetValueAttribute(Category = "Layout")]
	public Size WidgetSize
	{
		get
		{
			// Width and Height are NaN until set, so an unsized widget reports a NaN x NaN size.
			return new Size(this.Width, this.Height);
		}
		set
		{
			this.Width = value.Width;
			this.Height = value.Height;
		}
	}

	/// <summary>
	/// The foreground color of the widget
	/// </summary>
	public static readonly DependencyProperty ForegroundColorProperty = DependencyProperty.Register("ForegroundColor", typeof(Color), typeof(Widget));
	public Color ForegroundColor {
		get {
			return (Color) this.GetValue(ForegroundColorProperty);
		}
		set {
			SetValue(ForegroundColorProperty, value);
		}
	}

	/// <summary>
	/// The background color of the widget
	/// </summary>
	public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register("BackgroundColor", typeof(Color), typeof(Widget));
	public Color BackgroundColor {
		get {
			return (Color) this.GetValue(BackgroundColorProperty);
		}
		set {
			SetValue(BackgroundColorProperty, value);
		}
	}

	/// <summary>
	/// The drawing thickness of the widget
	/// </summary>
	public static readonly DependencyProperty DrawingThicknessProperty =
		DependencyProperty.Register("DrawingThickness", typeof(Thickness), typeof(Widget), new FrameworkPropertyMetadata(new Thickness(3.0)));
	public Thickness DrawingThickness {
		get {
			return (Thickness) this.GetValue(DrawingThicknessProperty);
		}
		set {
			SetValue(DrawingThicknessProperty, value);
		}
	}

	#endregion Properties and Dependency Properties

	#region IsSelected DependencyProperty
	public Widget()
	{
	}

	/// <summary>
	/// Property reporting if a widget is selected or not. If not selected, the widget should not be resizable or draggable.
	/// </summary>
	/// <returns>true if selected.</returns>
	public static readonly DependencyProperty IsSelectedProperty =
		DependencyProperty.Register("IsSelected", typeof(bool), typeof(Widget), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnIsSelectedChanged)));

	public static readonly RoutedEvent IsSelectedChangedEvent = EventManager.RegisterRoutedEvent("IsSelectedChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(Widget));

	public bool IsSelected {
		get {
			return (bool) this.GetValue(IsSelectedProperty);
		}
		set {
			this.SetValue(IsSelectedProperty, value);
		}
	}

	/// <summary>
	/// Bridges the static dependency-property callback to the overridable instance method, so
	/// subclasses react without registering their own metadata.
	/// </summary>
	private static void OnIsSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
	{
		var widget = (Widget) obj;
		var e = new RoutedPropertyChangedEventArgs<bool>((bool) args.OldValue, (bool) args.NewValue, Widget.IsSelectedChangedEvent);
		// IsSelectedChangedArgs takes the new value first, then the old one.
		widget.OnIsSelectedChanged(new IsSelectedChangedArgs(e.NewValue, e.OldValue));
	}

	/// <summary>
	/// Overrides must call this base method, or IsSelectedChanged subscribers are never notified.
	/// </summary>
	protected virtual void OnIsSelectedChanged(IsSelectedChangedArgs args)
	{
		if (IsSelectedChanged != null)
			IsSelectedChanged(this, args);
	}

	#endregion IsSelected DependencyProperty

	/// <summary>
	/// Event raised when `IsSelectedProperty` has changed.
	/// </summary>
	public event IsSelectedChangedHandler IsSelectedChanged;

	/// <summary>
	/// Creates a new widget. T must be of type Widget.
	/// </summary>
	/// <param name="layer">The layer containing the selected strokes which will be converted into a Widget.</param>
	/// <returns>The widgets.</returns>
	public static WidgetList CreateFromLayer<T>(Layer layer) where T : Widget, new()
	{
		var widgets = new WidgetList();
		// Each converted stroke is removed from the canvas so the ink and its widget are not both
		// shown. No strokes gives an empty list.
		foreach (var stroke in layer.GetSelectedOrLastStrokes()) {
			widgets.Add(CreateFromStroke<T>(stroke));
			layer.InkCanvasExt.Strokes.Remove(stroke);
		}
		return widgets;
	}

	/// <summary>
	/// Converts the given stroke into a widget.
	/// The stroke is expected to be based on a rectangular-shape between two points.
	/// </summary>
	/// <param name="stroke">The source stroke</param>
	/// <returns>The widget</returns>
	public static T CreateFromStroke<T>(Stroke stroke) where T : Widget, new()
	{
		// Stroke.GetBounds includes the pen width, so the widget covers the drawn ink, not just
		// the raw stylus points.
		var bounds = stroke.GetBounds();
		// The pen width becomes an even thickness on all four sides, e.g. width 2 gives
		// Thickness(2,2,2,2).
		return new T	{
			WidgetPosition = bounds.TopLeft,
			WidgetSize = bounds.Size,
			DrawingThickness = new Thickness(stroke.DrawingAttributes.Width),
			ForegroundColor = stroke.DrawingAttributes.Color
		};
	}

	/// <summary>
	/// Event raised just after the user has placed a widget on the canvas; not when loaded from XML !
	/// </summary>
	public event EventHandler Placed;

	public Layer OwnerLayer;

	/// <summary>
	/// Call it just after the user has placed a widget on the canvas; not when loaded from XML !
	/// </summary>
	public virtual void OnPlaced(EventArgs args)
	{
		if (Placed != null) {
			Placed(this, args);
		}
	}

	/// <summary>
	/// Event raised when the widget has fully loaded all its properties from an XML file.
	/// </summary>
	public event EventHandler LoadedFromFile;

	protected virtual void OnLoadedFromFile(EventArgs args)
	{
		if (LoadedFromFile != null) {
			LoadedFromFile(this, args);
		}
	}

	/// <summary>
	/// Returns all widgets of type the given widgetName.
	/// </summary>
	/// <param name="widgetName">The name of the widget to return. Must be a widget that inherits from Widget.</param>
	/// <param name="layer">The layer which contains selected strokes to be able to convert them into widgets, if possible</param>
	/// <returns>List of widgets, eventually empty.</returns>
	public static WidgetList GetWidgets(string widgetName, Layer layer)
	{
		// Type.GetType with no assembly name only searches this assembly and mscorlib, so widgets
		// must live in this assembly and namespace.
		string fullyQualifiedName = string.Format("Fenbera.Applications.DrawAnywhere.Widgets.{0}", widgetName);
		Type widgetType = Type.GetType(fullyQualifiedName);
		if (widgetType == null) {
			throw new NotSupportedException(string.Format("Given widget `{0}` is not supported, it does not exist.", widgetName));
		}
		// IsSubclassOf is false for Widget itself, so "Widget" is rejected here too.
		if (!widgetType.IsSubclassOf(typeof(Widget))) {
			throw new NotSupportedException(string.Format("Given widget `{0}` is not supported, it does not inherit from Widget.", widgetName));
		}
		// Without FlattenHierarchy this only finds a CreateFromLayer declared on the type itself.
		// If one exists, it must be non-generic, have no overloads and take a single Layer.
		MethodInfo methodCreateFromLayer = widgetType.GetMethod(
		                                   	"CreateFromLayer",
		                                   	BindingFlags.Public|BindingFlags.Static);
		if (methodCreateFromLayer == null) {	// Attempt to use Widget.CreateFromLayer if the widget doesn't define its own CreateFromLayer
			MethodInfo methodInfo = typeof(Widget).GetMethod(
			                        	"CreateFromLayer",
			                        	BindingFlags.Public|BindingFlags.Static);
			// Closing the generic requires a public parameterless constructor (the new()
			// constraint), otherwise MakeGenericMethod throws.
			MethodInfo method = methodInfo.MakeGenericMethod(widgetType);
			return (WidgetList)method.Invoke(null, new object[] { layer } );
		}
		return (WidgetList)methodCreateFromLayer.Invoke(null, new object[] { layer });
	}

	#region IXmlSerializable members

	public virtual System.Xml.Schema.XmlSchema GetSchema()
	{
		return (null);
	}


	#region XmlSerializer caching
	/// <summary>
	/// Contains the widget -> property -> XmlSerializer dictionnary cache
	/// Doesn't need to be thread safe
	/// Doesn't need to implement cache age limit either (is it a matter ?)
	/// </summary>
	private static Dictionary< string, Dictionary<string, XmlSerializer> > xmlSerializers = new Dictionary<string, Dictionary<string, XmlSerializer>>();

	/// <summary>
	/// Retrieves the XmlSerializer associated with the given widget's property, registered in the cache.
	/// </summary>
	/// <returns>The XmlSerializer</returns>
	protected static XmlSerializer getXmlSerializer(string WidgetName, string PropertyName, Type PropertyType)
	{
		// Keys are the type's short Name, so two widget types with the same Name in different
		// namespaces share one entry.
		if (xmlSerializers.Keys.Contains(WidgetName)) {
			if (xmlSerializers[WidgetName].Keys.Contains(PropertyName)) {
				return xmlSerializers[WidgetName][PropertyName];
			}
		} else {
			xmlSerializers[WidgetName] = new Dictionary<string, XmlSerializer>();
		}
		// The XmlRootAttribute makes each property's element name equal the property name, which
		// ReadXml relies on. Serializers built with a root override are costly to create, which is
		// why they are kept here.
		xmlSerializers[WidgetName][PropertyName] = new XmlSerializer(PropertyType, new XmlRootAttribute(PropertyName));
		return xmlSerializers[WidgetName][PropertyName];
	}

	/// <summary>
	/// Throws KeyNotFoundException unless the entry was populated first.
	/// </summary>
	protected static XmlSerializer getXmlSerializer(string WidgetName, string PropertyName)
	{
		return xmlSerializers[WidgetName][PropertyName];
	}

	/// <summary>
	/// Thread which caches XmlSerializers.
	/// </summary>
	/// <remarks>
	/// Better than calling the simple `Application.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle,...`
	/// as parsing all XmlTags sequentially then is faster when we count `Dispatcher.Invoke`s spare-process
	/// latency.
	/// </remarks>
	private static System.Threading.Thread cachingXmlSerializersThread;
	/// <summary>
	/// Types not listed here are populated lazily on their first ReadXml.
	/// </summary>
	private static System.Threading.ThreadStart cache_thread_runDelegate = new System.Threading.ThreadStart(
        delegate() {
        	populateXmlSerializers(typeof(Widget));
        	populateXmlSerializers(typeof(Matrix));
        	populateXmlSerializers(typeof(TextBase));
        	populateXmlSerializers(typeof(SimpleText));
        	populateXmlSerializers(typeof(EllipseText));
        	populateXmlSerializers(typeof(RectangleText));
        	populateXmlSerializers(typeof(EmptyText));
        	return;
    	}
    );
	/// <summary>
	/// To call before starting the App to speed up things.
	/// </summary>
	public static void CacheXmlSerializers()
	{
		// Only the first call starts the thread; later calls do nothing, even after it has
		// finished.
		if (cachingXmlSerializersThread != null) {
			return;
		}
		cachingXmlSerializersThread = new System.Threading.Thread(cache_thread_runDelegate);
		// A default thread is a foreground thread, so the process stays alive until caching ends.
		cachingXmlSerializersThread.Start();
	}


	protected static void populateXmlSerializers(Type WidgetType)
	{
		var WidgetName = WidgetType.Name;
		// A type with no [WidgetValue] or [WidgetValueProperty] members never gets a key, so its
		// attributes are rescanned on every call.
		if (xmlSerializers.Keys.Contains(WidgetName)) {
			return;
		}
		// No callback: this pass only fills the cache.
		loopWidgetValueAttributes(WidgetType, null);
		loopWidgetValuePropertyAttributes(WidgetType, null);
	}
	#endregion XmlSerializer caching


	/// <summary>
	/// Restores the widget as it was when it was saved.
	/// </summary>
	public virtual void ReadXml(System.Xml.XmlReader reader)
	{
		// The cache dictionary has no locking, so wait for the background population before
		// reading it.
		if ((cachingXmlSerializersThread != null) && (cachingXmlSerializersThread.IsAlive)) {
			cachingXmlSerializersThread.Join();
		}
		Type WidgetType = this.GetType();
		string WidgetName = WidgetType.Name;
		populateXmlSerializers(WidgetType);
		// The widget element is named after the runtime type's short name. A self-closing element
		// has no end tag, so the loop meets the parent's end element and throws.
		reader.ReadStartElement(WidgetName);
		while (true) {
			if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == WidgetName)) {
				break;
			}
			// Any other node the reader reports, such as whitespace or a comment, is rejected.
			if (reader.NodeType != XmlNodeType.Element) {
				throw new FormatException("Widget reader expects properties as elements...");
			}
			// Element names must be cached property names; an unknown one throws
			// KeyNotFoundException. Deserialize consumes the whole element and moves the reader
			// on.
			XmlSerializer xmlSerializer = getXmlSerializer(WidgetName, reader.Name);
			// Dependency-property values are set through their CLR wrapper, so a wrapper named
			// like the field minus "Property" must exist.
			WidgetType.GetProperty(reader.Name).SetValue(this, xmlSerializer.Deserialize(reader), null);
		}
		reader.ReadEndElement();

		// LoadedFromFile waits until the widget is in the visual tree. Loaded fires each time the
		// element enters a tree, so the handler detaches itself after the first time.
		this.Loaded += Widget_Loaded;
	}

	void Widget_Loaded(object sender, RoutedEventArgs e)
	{
		this.Loaded -= Widget_Loaded;
		OnLoadedFromFile(new EventArgs());
	}

	/// <summary>
	/// Calls callbackLoopNormalProperty(PropertyInfo property, XmlSerializer xmlSerializer) for each [WidgetValue] property,
	/// after having retrieved the associated XmlSerializer from the cache, if it exists.
	/// If it doesn't exists, creates it.
	/// WidgetCallbackLoop is used to prevent the method from having to loop twice on Widget's properties, one to construct
	/// XmlSerializers, the second to use them.
	/// </summary>
	/// <param name="WidgetType">Type of the widget.</param>
	/// <param name="callback">The callback applied to each property type of WidgetType.</param>
	/// <remarks>
	/// Expects to be run within a Dispatcher.Invoke() function
	/// </remarks>
	private static void loopWidgetValueAttributes(Type WidgetType, callbackOnWidgetValueAttribute callbackLoopNormalProperty)
	{
		var WidgetName = WidgetType.Name;
		var props = WidgetType.GetProperties();
		foreach (var p in props) {
			// Parse [WidgetValueAttribute]-enabled properties
			WidgetValueAttribute widgetValueAttribute = (WidgetValueAttribute)System.Attribute.GetCustomAttribute(p, typeof(WidgetValueAttribute));
			if (widgetValueAttribute != null) {
				XmlSerializer xmlSerializer = getXmlSerializer(WidgetName, p.Name, p.PropertyType);
				if (callbackLoopNormalProperty != null) {
					callbackLoopNormalProperty(p, xmlSerializer);
				}
			}
		}
	}


	/// <summary>
	/// Calls callbackLoopDependencyProperty(DependencyProperty dependencyProperty, XmlSerializer xmlSerializer) for each [WidgetValueProperty] property
	/// after having retrieved the associated XmlSerializer from the cache, if it exists.
	/// If it doesn't exist, creates it.
	/// </summary>
	/// <param name="WidgetType">Type of the widget.</param>
	/// <param name="callback">The callback applied to each propoerty type of WidgetType.</param>
	/// <remarks>
	/// Expects to be run within a Dispatcher.Invoke() function
	/// </remarks>
	private static void loopWidgetValuePropertyAttributes(Type WidgetType, callbackOnWidgetValuePropertyAttribute callbackLoopDependencyProperty)
	{
		string WidgetName = WidgetType.Name;
		Attribute[] widgetAttributes = System.Attribute.GetCustomAttributes(WidgetType, typeof(WidgetValuePropertyAttribute));
		foreach (Attribute at in widgetAttributes) {
			WidgetValuePropertyAttribute widgetAt = (WidgetValuePropertyAttribute)at;
			string dpName = widgetAt.DependencyPropertyName;
			if (!dpName.EndsWith("Property")) {
				throw new FormatException(string.Format("Dependency property `{0}` should end with name `Property`", dpName));
			}
			// "ForegroundColorProperty" gives "ForegroundColor", the element and wrapper name.
			string PropertyName = dpName.Remove(dpName.Length - "Property".Length);
			// FlattenHierarchy is needed because fields such as ForegroundColorProperty are
			// declared on Widget, not the subclass. A missing field makes dependencyPropertyField
			// null and GetValue throws.
			FieldInfo dependencyPropertyField = WidgetType.GetField(dpName, BindingFlags.Static|BindingFlags.Public|BindingFlags.FlattenHierarchy);
			DependencyProperty dependencyProperty = (DependencyProperty) dependencyPropertyField.GetValue(null);
			XmlSerializer xmlSerializer = getXmlSerializer(WidgetName, PropertyName, dependencyProperty.PropertyType);
			if (callbackLoopDependencyProperty != null) {
				callbackLoopDependencyProperty(dependencyProperty, xmlSerializer);
			}
		}
	}


	/// <summary>
	/// Method to write the Widget as an Xml
	/// </summary>
	/// <remarks>
	/// Expects to be run within a Dispatcher.Invoke() function
	/// </remarks>
	public virtual void WriteXml(XmlWriter writer)
	{
		// Same wait as in ReadXml, for the same unlocked cache.
		if ((cachingXmlSerializersThread != null) && (cachingXmlSerializersThread.IsAlive)) {
			cachingXmlSerializersThread.Join();
		}
		var type = this.GetType();

		// The enclosing element is written by the caller; only property elements go out here.
		// Element order does not matter to ReadXml, which dispatches by name.
		loopWidgetValuePropertyAttributes(type, delegate(DependencyProperty dp, XmlSerializer xmls) {
				var value = this.ReadLocalValue(dp);
				// Only locally set values are written. A DrawingThickness left at its default of 3
				// is not written and stays at the default on reading.
				if (value != DependencyProperty.UnsetValue) {
					xmls.Serialize(writer, value);
				}
				return;
			}
		);

		loopWidgetValueAttributes(type, delegate(PropertyInfo property, XmlSerializer xmls) {
				xmls.Serialize(writer, property.GetValue(this, null));
				return;
			}
		);
	}


	/// <summary>
	/// Using XML serialization/deserialization; for WPF objects serializing them themselves isn't possible, that's annoying :\
	/// => See : http://social.msdn.microsoft.com/Forums/en-US/wpf/thread/c75edc97-0078-4fb0-b746-f77500950988
	/// </summary>
	public object Clone()
	{
		// The copy is built through this type's own ReadXml and WriteXml, so event handlers and
		// OwnerLayer are not carried over.
		XmlSerializer serializer = new XmlSerializer(this.GetType());
		using (var stream = new MemoryStream()) {
			serializer.Serialize(stream, this);
			stream.Flush();
			// Rewind before reading; otherwise Deserialize starts at the end of the stream.
			stream.Position = 0;
			return serializer.Deserialize(stream);
		}
	}

	/// <summary>
	/// Callback optimizing, as it is process critical (read/writes)
	/// </summary>
	/// <param name="property"></param>
	/// <param name="xmlSerializer"></param>
	private delegate void callbackOnWidgetValueAttribute(System.Reflection.PropertyInfo property, System.Xml.Serialization.XmlSerializer xmlSerializer);
	/// <summary>
	/// Callback optimizing, as it is process critical (read/writes)
	/// </summary>
	/// <param name="dependencyProperty"></param>
	/// <param name="xmlSerializer"></param>
	private delegate void callbackOnWidgetValuePropertyAttribute(DependencyProperty dependencyProperty, XmlSerializer xmlSerializer);
	private delegate void Empty();
	#endregion IXmlSerializable members
}
}
