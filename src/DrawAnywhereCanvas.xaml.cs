/*
 * Holds the layer set, starting with one layer drawn with the first pen, and sends pen changes,
 * key presses and context-menu actions to whichever layer is current. Pens are picked from a fixed
 * array by a wrapping index, and the chosen attributes go onto the current layer's ink canvas. The
 * widget submenu is built by reflection from the assembly's types that carry [Widget], and each
 * item places a widget by its type name. Thumbnails show each layer live through a VisualBrush and
 * are rebuilt whenever one is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Fenbera.Applications.DrawAnywhere.Widgets;

namespace Fenbera.Applications.DrawAnywhere
{
	/// <summary>
	/// The drawing surface: the layers, their thumbnails, the pens, a status line and the context
	/// menu.
	/// </summary>
	public partial class DrawAnywhereCanvas : UserControl
	{
		/// <summary>
		/// The pens the mouse wheel steps through.
		/// </summary>
		private readonly DrawingAttributes[] pens = new DrawingAttributes[] {
			new DrawingAttributes { Color = Colors.Red, Width = 3, Height = 3, FitToCurve = true },
			new DrawingAttributes { Color = Colors.Blue, Width = 3, Height = 3, FitToCurve = true },
			new DrawingAttributes { Color = Colors.Black, Width = 3, Height = 3, FitToCurve = true },
			new DrawingAttributes { Color = Colors.Green, Width = 3, Height = 3, FitToCurve = true },
			new DrawingAttributes { Color = Colors.Yellow, Width = 10, Height = 20, IsHighlighter = true }
		};
		/// <summary>
		/// Index into pens; choosePen keeps it between 0 and pens.Length - 1.
		/// </summary>
		private int penIndex = 0;

		public DrawAnywhereCanvas()
		{
			InitializeComponent();
			Layers = new Layers(layersPanel);
			// The first layer is created, added and made current here, so CurrentLayer has a value
			// before any handler reads it.
			Layer layer = new Layer(pens[penIndex]);
			Layers.New(layer);
			Layers.GoTo(layer);

			// One item per widget class that carries [Widget].
			foreach (Type type in typeof(Widget).Assembly.GetTypes())
			{
				WidgetAttribute widgetAttribute = (WidgetAttribute)Attribute.GetCustomAttribute(type, typeof(WidgetAttribute));
				if (widgetAttribute == null)
					continue;
				MenuItem menuItem = new MenuItem { Header = widgetAttribute.Name, ToolTip = widgetAttribute.Description };
				// Each pass of foreach gets its own type variable, so every item places its own
				// widget class.
				menuItem.Click += (sender, e) => placeWidget(type.Name);
				menuItemWidgets.Items.Add(menuItem);
			}

			// Keys reach the window even when the focus is not inside the canvas.
			Loaded += (sender, e) => Window.GetWindow(this).PreviewKeyDown += window_PreviewKeyDown;
		}

		public Layers Layers { get; private set; }

		public Layer CurrentLayer
		{
			get { return Layers.Current; }
		}

		public void ShowStatusBarText(string text)
		{
			statusBar.Text = text;
			statusBar.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Shows a preview of every layer; clicking one goes to that layer.
		/// </summary>
		public void ShowThumbnails()
		{
			// Old thumbnails are cleared first, so repeated calls rebuild the strip rather than
			// add to it.
			thumbnailsPanel.Children.Clear();
			foreach (Layer layer in Layers)
			{
				// The current layer gets a red outline and the others gray. The VisualBrush draws
				// the live layer, so a preview follows later drawing.
				Border thumbnail = new Border {
					Width = 160,
					Height = 90,
					Margin = new Thickness(4),
					Background = Brushes.White,
					BorderBrush = layer == CurrentLayer ? Brushes.Red : Brushes.Gray,
					BorderThickness = new Thickness(2),
					Child = new Rectangle { Fill = new VisualBrush(layer) }
				};
				thumbnail.MouseLeftButtonDown += (sender, e) => {
					Layers.GoTo(layer);
					// Rebuilt after switching so that the red outline moves to the newly current
					// layer.
					ShowThumbnails();
					// Marks the click handled so it does not bubble further.
					e.Handled = true;
				};
				thumbnailsPanel.Children.Add(thumbnail);
			}
			thumbnailsPanel.Visibility = Visibility.Visible;
		}

		public void HideThumbnails()
		{
			thumbnailsPanel.Visibility = Visibility.Collapsed;
		}

		public void SelectAll()
		{
			CurrentLayer.SelectAll();
		}

		public void NextPen()
		{
			choosePen(penIndex + 1);
		}

		public void PreviousPen()
		{
			choosePen(penIndex - 1);
		}

		private void choosePen(int index)
		{
			// Adding pens.Length before the modulo wraps in both directions. With 5 pens, index -1
			// gives (-1 + 5) % 5 = 4, the highlighter, and index 5 gives 0.
			penIndex = (index + pens.Length) % pens.Length;
			// Only the current layer's ink canvas is updated.
			CurrentLayer.InkCanvasExt.DefaultDrawingAttributes = pens[penIndex];
		}

		private void window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+B releases the screenshot background.
			if (e.Key == Key.B && Keyboard.Modifiers == ModifierKeys.Control)
			{
				// Keyboard.Modifiers must equal Control exactly, so Ctrl+Shift+B does not match.
				// The background becomes a transparent brush, not null.
				CurrentLayer.Background = new SolidColorBrush(Colors.Transparent);
			}
		}

		private void placeWidget(string widgetName)
		{
			try
			{
				// NotSupportedException from placing a widget is shown in the status line; any
				// other exception still propagates out of the menu click.
				CurrentLayer.PlaceWidget(widgetName);
			}
			catch (NotSupportedException exception)
			{
				ShowStatusBarText(exception.Message);
			}
		}

		/// <summary>
		/// Each context-menu handler acts on whichever layer is current at the moment of the click.
		/// </summary>
		private void menuItemToLine_Click(object sender, RoutedEventArgs e)
		{
			CurrentLayer.ToLine();
		}

		private void menuItemToArrowEnding_Click(object sender, RoutedEventArgs e)
		{
			CurrentLayer.ToArrowEnding();
		}

		private void menuItemToArrowBeginning_Click(object sender, RoutedEventArgs e)
		{
			CurrentLayer.ToArrowBeginning();
		}

		private void menuItemDeleteSelecteds_Click(object sender, RoutedEventArgs e)
		{
			CurrentLayer.DeleteSelecteds();
		}

		private void menuItemClear_Click(object sender, RoutedEventArgs e)
		{
			CurrentLayer.Clear();
		}
	}
}
