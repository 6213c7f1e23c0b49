/*
 * Shows a borderless, nearly transparent window that lays a drawing canvas over the primary
 * screen, with a tray icon, global hotkeys and a magnifier. The constructor wires the tray icon,
 * minimize-to-hide, topmost-while-active and command bindings. Loaded then starts a global
 * KeyboardListener whose hotkeys show or hide the window and put screenshots into the current
 * layer's background. Showing and hiding go through IsApplicationShown, which sets WindowState;
 * the StateChanged handler turns Minimized into Hide. Captures use screenshotArea, which must be
 * stored while the window still has its size and position, before it is minimized or shrunk.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Win32;
using Fenbera.Applications.DrawAnywhere.Utils;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using Thickness = System.Windows.Thickness;
using Cursors = System.Windows.Input.Cursors;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;

#endregion

namespace Fenbera.Applications.DrawAnywhere
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Changing this property runs OnIsFullScreenChanged, which resizes the window and raises
		/// the IsFullScreenChanged CLR event.
		/// </summary>
		public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(MainWindow), new FrameworkPropertyMetadata(OnIsFullScreenChanged));
		/// <summary>
		/// Used only as the RoutedEvent identifier inside the args passed to the
		/// IsFullScreenChanged CLR event.
		/// </summary>
		public static readonly RoutedEvent IsFullScreenChangedEvent = EventManager.RegisterRoutedEvent("IsFullScreenChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(MainWindow));

		#region Fields

		KeyboardListener keyboardListener;
		delegate void Empty();
		/// <summary>
		/// Holds the layer background that BeginZoom saves and EndZoom puts back while a zoom
		/// screenshot replaces it.
		/// </summary>
		Brush oldBackground = new SolidColorBrush(Color.FromArgb(4,0,0,0));
		/// <summary>
		/// Magnification ratio used by showMagnifier; the mouse wheel changes it in steps of 1 and
		/// keeps it at 2 or more.
		/// </summary>
		double zoomfactor = 2;
		/// <summary>
		/// Screen rectangle that takeScreenshot captures, filled in by determineScreenshotArea.
		/// </summary>
		Rect screenshotArea = new Rect();
		/// <summary>
		/// Key whose next key-up the global listener marks handled, because its key-down was
		/// consumed as a hotkey.
		/// </summary>
		Key? handleNextKeyUp = null;

		#endregion

		public MainWindow()
		{
			InitializeComponent();
			this.AllowsTransparency = true;
			this.WindowStyle = System.Windows.WindowStyle.None;
			// An alpha of 4 keeps the window almost invisible, while the nonzero alpha still lets
			// a transparent window take mouse input.
			this.Background = new SolidColorBrush(Color.FromArgb(4, 0, 0, 0));
			// Going from the default false to true runs the change callback, which sizes the
			// window to the primary screen.
			this.IsFullScreen = true;

			//Tray icon
			System.Windows.Controls.ContextMenu trayContextMenu = (System.Windows.Controls.ContextMenu)this.FindResource("TrayContextMenu");
			// Provide tray icon
			System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon()
			{
				Icon = new System.Drawing.Icon(Icon.ToIcon(), new System.Drawing.Size((int) (SystemParameters.SmallIconHeight), (int) (SystemParameters.SmallIconWidth))),
				Visible = true
			};
			notifyIcon.MouseClick+=(sender, e)=>{
				if(e.Button == System.Windows.Forms.MouseButtons.Right)
				{
					// Minimizing also hides the window through the StateChanged handler; the
					// window is then activated before the context menu opens.
					WindowState = System.Windows.WindowState.Minimized;
					Activate();
					trayContextMenu.IsOpen = true;
				}
				if(e.Button == System.Windows.Forms.MouseButtons.Left)
				{
					IsApplicationShown = true;
				}
			};
			this.Closed+=(sender,e)=>
			         	{
			         		// Hiding the icon on close takes it out of the notification area at
			         		// once.
			         		notifyIcon.Visible = false;
			         	};
			
			// With no taskbar button, the tray icon and the global hotkeys are the only ways back
			// to a hidden window.
			ShowInTaskbar = false;
			this.StateChanged += (sender2, e2) =>
				{
					if (this.WindowState == System.Windows.WindowState.Minimized)
					{
						// Every minimize becomes Hide, and showApplication restores Normal, which
						// comes back through Show.
						Hide();
					}
					else
					{
						Show();
					}
				};
			this.Activated +=
				(sender, e) =>
				{
					// The window stays above other windows only while it is active.
					Topmost = true;
				};
			this.Deactivated +=
				(sender, e) =>
				{
					Topmost = false;
				};
			CommandBindingHelper.AddCommandBindings(this.CommandBindings,
				new List<CommandBinding> {
					new CommandBinding(ApplicationCommands.Open, (x, ex) => Open()),
					new CommandBinding(ApplicationCommands.Save, (x, ex) => Save()),
					new CommandBinding(ApplicationCommands.Close, (x, ex) => this.Close()),
					new CommandBinding(ApplicationCommands.SaveAs, (x, ex) => SaveAs()),
					new CommandBinding(WindowCommands.ToggleFullScreen, (x, ex) => ToggleFullScreen()),
					new CommandBinding(WindowCommands.Show, (x, ex) => showApplication()),
					new CommandBinding(WindowCommands.Hide, (x, ex) => hideApplication())
				}
			);

			// The Viewbox is in absolute canvas units and is set by showMagnifier. The Viewport
			// fills the whole magnifier shape, so the chosen cutout is stretched to the
			// magnifier's size.
			magnifier.Fill = new VisualBrush(drawAnywhereCanvas) { ViewboxUnits = BrushMappingMode.Absolute, ViewportUnits = BrushMappingMode.RelativeToBoundingBox, Viewport = new Rect(0.0, 0.0, 1, 1) };
		}

		#region Magnifier methods

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(magnifier.Visibility == Visibility.Visible){
				showMagnifier(e.GetPosition(drawAnywhereCanvas));
			}
 			base.OnMouseMove(e);
		}
		private void showMagnifier()
		{
			showMagnifier(Mouse.GetPosition(drawAnywhereCanvas));
		}
		/// <summary>
		/// Centers the magnifier on pos and shows a cutout of the canvas that is 1/zoomfactor of
		/// the magnifier's size. Example: a 200x200 magnifier at (500,300) with zoomfactor 2 is
		/// placed at (400,200), and its Viewbox is (450,250) 100x100, drawn at 200x200 (2x).
		/// </summary>
		private void showMagnifier(Point pos)
		{
			magnifier.Visibility = Visibility.Visible;
			Canvas.SetTop(magnifier, pos.Y - magnifier.Height / 2);
			Canvas.SetLeft(magnifier, pos.X - magnifier.Width / 2);

			// Set magnification cutout
			double width = magnifier.Width / zoomfactor;
			double height = magnifier.Height / zoomfactor;
			VisualBrush visualBrush = magnifier.Fill as VisualBrush;
			visualBrush.Viewbox = new Rect(new Point(pos.X - width / 2, pos.Y - height / 2),
										   new Size(width, height));
		}
		private void hideMagnifier()
		{
			magnifier.Visibility = Visibility.Hidden;
		}
		private void MainWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// Start listening for keystrokes :)
			keyboardListener = new KeyboardListener(true);

			keyboardListener.KeyDown += keyboardListener_KeyDown;
			keyboardListener.KeyUp += keyboardListener_KeyUp;


			drawAnywhereCanvas.Focus();

			// Stores an area at start, for Ctrl+Oem5 while hidden before the window has lost the focus.
			determineScreenshotArea();
		}
		private void keyboardListener_KeyDown(object sender, RawKeyEventArgs args)
		{
			// Reset on every key-down, so only the key-up of the most recent consumed hotkey is
			// suppressed.
			handleNextKeyUp = null;
			// The "§" character toggles the window from any application.
			if (args.Character == "§")
			{
				IsApplicationShown = !IsApplicationShown;
				handleNextKeyUp = args.Key;
				args.Handled = true;
			}

			if (args.Key == Key.Oem5)
			{
				if (KeyboardListener.HasModifier(Key.LeftCtrl) || KeyboardListener.HasModifier(Key.RightCtrl))
				{
					// Take screen shot new area as background for Ctrl + 
					if (IsApplicationShown)
						TakeNewScreenShot();

					// Application is not shown... so take screenshot and show... 
					else
					{
						// While the window is hidden, the last stored area is captured before the
						// window is shown, so the window itself is not in the screenshot.
						takeScreenshot();
						IsApplicationShown = true;
					}
					// Action
					drawAnywhereCanvas.ShowStatusBarText("Screenshot taken... Press CTRL+B to release screenshot background.");

					handleNextKeyUp = args.Key;
					args.Handled = true;
				}
			}

		}

		/// <summary>
		/// Stores the area while the window still has its size, minimizes so the capture shows the
		/// screen beneath, and then shows the window again.
		/// </summary>
		private void TakeNewScreenShot()
		{
			determineScreenshotArea();
			IsApplicationShown = false;
			takeScreenshot();
			IsApplicationShown = true;
		}

		private void keyboardListener_KeyUp(object sender, RawKeyEventArgs args)
		{

			if (args.Key == handleNextKeyUp && handleNextKeyUp != null)
			{
				args.Handled = true;
			}
		}
		private void takeScreenshot()
		{

			// Stretch None with top-left alignment draws the capture at its natural size from the
			// layer's corner, lining it up with the screen it came from.
			ImageBrush imageBrush = new ImageBrush(CaptureScreenshot.Capture(screenshotArea));

			imageBrush.Stretch = Stretch.None;
			imageBrush.AlignmentX = AlignmentX.Left;
			imageBrush.AlignmentY = AlignmentY.Top;
			drawAnywhereCanvas.CurrentLayer.Background = imageBrush;

		}
		private void determineScreenshotArea()
		{

			// The canvas starts inside the border. Example: with Left 100 and a 5 px windowed
			// border, X is 105. Full screen has no border, so X is 0.
			Point pos = new Point(this.Left + border.BorderThickness.Left, this.Top + border.BorderThickness.Top);
			screenshotArea = new Rect(pos, new Size(drawAnywhereCanvas.layersPanel.ActualWidth, drawAnywhereCanvas.layersPanel.ActualHeight));

		}
		public bool IsApplicationShown
		{
			get
			{
				// An inactive but visible window counts as not shown, so the "§" toggle brings it
				// forward instead of hiding it.
				if (!IsActive)
					return false;
				return this.WindowState != System.Windows.WindowState.Minimized;
			}
			set
			{
				if (value)
					showApplication();
				else
					hideApplication();
			}
		}
		private void showApplication(){
			if(Visibility == Visibility.Hidden )
				Show();
			WindowState = System.Windows.WindowState.Normal;
			if (!IsActive)
			{
				// The delegate's BeginInvoke runs it off the UI thread. It waits 100 ms, then
				// sends Activate and Focus back to the UI thread through the Dispatcher.
				Empty activate = new Empty(delegate
				{
					Thread.Sleep(100);
					this.Dispatcher.BeginInvoke(new Empty(delegate
					{
						Activate(); 
						Focus();
					}));
				});
				activate.BeginInvoke(null, null);
			}
		}
		private void hideApplication(){
			WindowState = System.Windows.WindowState.Minimized;
		}

		#endregion

		#region Window Functionality

		/// <summary>
		/// Escape hides the window, and holding LeftCtrl shows thumbnails until its key-up. When
		/// nothing is selected, holding D or X starts an eraser mode and Ctrl+A selects all.
		/// IsRepeat checks keep auto-repeat from restarting a mode.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				IsApplicationShown = false;
			}

			if (e.Key == Key.LeftCtrl && e.IsRepeat == false)
			{
				drawAnywhereCanvas.ShowThumbnails();
			}
			if (!drawAnywhereCanvas.CurrentLayer.HasSelecteds())
			{
				if (e.Key == Key.D && e.IsRepeat == false)
				{
					drawAnywhereCanvas.CurrentLayer.InkCanvasExt.StartMouseMode(InkCanvasEditingMode.EraseByPoint);
				}
				if (e.Key == Key.X && e.IsRepeat == false)
				{
					drawAnywhereCanvas.CurrentLayer.InkCanvasExt.StartMouseMode(InkCanvasEditingMode.EraseByStroke);
				}
				if (e.Key == Key.A && (e.IsRepeat == false && Keyboard.Modifiers == ModifierKeys.Control))
				{
					drawAnywhereCanvas.SelectAll();
				}

			}

			base.OnPreviewKeyDown(e);
		}
		private void BeginZoom()
		{
			// The early return keeps a second call from saving the zoom screenshot as
			// oldBackground.
			if (magnifier.IsVisible)
				return;
			this.oldBackground = drawAnywhereCanvas.CurrentLayer.Background;
			// Puts a fresh capture of the screen in the background, so the magnifier shows the
			// desktop beneath the strokes.
			TakeNewScreenShot();
			showMagnifier();
		}

		private void EndZoom()
		{
			if (!magnifier.IsVisible)
				return;
			hideMagnifier();
			drawAnywhereCanvas.CurrentLayer.Background = oldBackground;
		}
		private void ToggleZoom()
		{
			if (magnifier.IsVisible)
			{
				EndZoom();
			}
			else
			{
				BeginZoom();
			}
		}


		protected override void OnPreviewKeyUp(KeyEventArgs e)
		{

			if (e.Key == Key.LeftCtrl)
			{
				drawAnywhereCanvas.HideThumbnails();
			}
			// The key-up side of the D and X erase modes started in OnPreviewKeyDown.
			if (!drawAnywhereCanvas.CurrentLayer.HasSelecteds())
			{
				if (e.Key == Key.D)
				{
					drawAnywhereCanvas.CurrentLayer.InkCanvasExt.EndMouseMode(true);
				}
				if (e.Key == Key.X)
				{
					drawAnywhereCanvas.CurrentLayer.InkCanvasExt.EndMouseMode(true);
				}

			}

			base.OnPreviewKeyUp(e);
		}

		protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
		{

			// While magnifying, the wheel changes zoomfactor and restarts the zoom, which takes a
			// new screenshot. Example: at 2, wheel down gives 1, which is raised back to 2. This
			// branch and the Ctrl branch return without calling the base handler.
			if (magnifier.Visibility == Visibility.Visible)
			{
				double delta = e.Delta > 0 ? 1 : -1;
				zoomfactor += delta;

				if (zoomfactor < 2)
					zoomfactor = 2;
				EndZoom();
				BeginZoom();
				return;
			}
			else
			{
				if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
				{
					ImageBrush imageBrush = drawAnywhereCanvas.CurrentLayer.Background as ImageBrush;
					if (imageBrush == null)
						return;

					TransformGroup t;
					
					if (imageBrush.RelativeTransform is TransformGroup)
					{
						t = imageBrush.RelativeTransform as TransformGroup;
					}
					else
					{
						// A new TransformGroup replaces any single transform that is not a group.
						imageBrush.RelativeTransform = new TransformGroup();
						t = imageBrush.RelativeTransform as TransformGroup;
					}


					if (e.Delta > 0)
					{
						Point p = e.GetPosition(drawAnywhereCanvas.CurrentLayer);
						// RelativeTransform centers are fractions of the brush bounds. Example:
						// the mouse at (400,300) on an 800x600 layer gives (0.5,0.5).
						double x = p.X / drawAnywhereCanvas.CurrentLayer.ActualWidth;
						double y = p.Y / drawAnywhereCanvas.CurrentLayer.ActualHeight;
						// Each wheel-up adds a 1.1x scale and each wheel-down removes the last
						// one. Example: three ups give 1.331x.
						t.Children.Add(new ScaleTransform(1.1, 1.1, x, y));
					}
					else
					{
						if (t.Children.Count > 0)
							t.Children.RemoveAt(t.Children.Count - 1);
					}
					return;
				}
				else
				{
					if (e.Delta > 0)
					{
						// A plain wheel, with no magnifier and no Ctrl, moves between pens.
						drawAnywhereCanvas.NextPen();
					}
					else
					{
						drawAnywhereCanvas.PreviousPen();
					}
				}
			}
			base.OnPreviewMouseWheel(e);
		}
		protected override void OnActivated(EventArgs e)
		{
			if (IsFullScreen)
			{
				// Restores the full-screen size that OnDeactivated set to zero.
				setFullscreen();
			}
			base.OnActivated(e);
		}
		protected override void OnDeactivated(EventArgs e)
		{
			if (this.WindowState != System.Windows.WindowState.Minimized && IsFullScreen)
			{
				// The area is stored before shrinking because it reads the current size of
				// layersPanel. The window is then resized to 0x0 so it no longer covers the
				// screen.
				determineScreenshotArea();
				Width = 0;
				Height = 0;
			}
			base.OnDeactivated(e);
		}


		public void ToggleFullScreen()
		{
			this.IsFullScreen = !this.IsFullScreen;
		}
		public void Open()
		{
			OpenFileDialog open = new OpenFileDialog();
			open.Filter = @"DrawAnywhere images|*.xmlda";
			open.Multiselect = true;
			
			if (open.ShowDialog(this).Value)
			{
				// Each file becomes a new current layer. If a file throws FormatException, it is
				// reported and the remaining files are still opened.
				foreach (string filename in open.FileNames)
				{
					try
					{
						Layer layer = Layer.Open(filename);
						drawAnywhereCanvas.Layers.New(layer);
						drawAnywhereCanvas.Layers.GoTo(layer);

						drawAnywhereCanvas.ShowStatusBarText(String.Format("Opened `{0}`...", filename));
					}
					catch (System.FormatException)
					{
						drawAnywhereCanvas.ShowStatusBarText(String.Format("Image file `{0}` is unreadable!", filename));
					}
				}
			}
			drawAnywhereCanvas.HideThumbnails();
		}
		public void SaveAs()
		{
			SaveFileDialog save = new SaveFileDialog();
			save.Filter = @"DrawAnywhere images|*.xmlda";
			
			if (save.ShowDialog(this).Value)
			{
				// The path is set before saving, so it stays on the layer even if Save throws
				// IOException, and a later Save reuses it.
				drawAnywhereCanvas.CurrentLayer.XMLFilePath = save.FileName;
				try
				{
					drawAnywhereCanvas.CurrentLayer.Save();
					drawAnywhereCanvas.ShowStatusBarText(String.Format("Saved to `{0}`...", drawAnywhereCanvas.CurrentLayer.XMLFilePath));
				}
				catch (System.IO.IOException)
				{
					drawAnywhereCanvas.ShowStatusBarText(String.Format("Could not save to file `{0}`.", drawAnywhereCanvas.CurrentLayer.XMLFilePath));
				}
			}
			drawAnywhereCanvas.HideThumbnails();
		}

		public void Save()
		{
			string filename = drawAnywhereCanvas.CurrentLayer.XMLFilePath;

			if (string.IsNullOrEmpty(filename))
			{
				// SaveAs hides the thumbnails itself, so this path returns early.
				SaveAs();
				return;
			}
			else
			{
				try
				{
					drawAnywhereCanvas.CurrentLayer.Save();
					drawAnywhereCanvas.ShowStatusBarText(String.Format("Saved to `{0}`...", drawAnywhereCanvas.CurrentLayer.XMLFilePath));
				}catch(System.IO.IOException){

					drawAnywhereCanvas.ShowStatusBarText(String.Format("Could not save to file `{0}`.", drawAnywhereCanvas.CurrentLayer.XMLFilePath));
				}
			}
			drawAnywhereCanvas.HideThumbnails();
		}


		public bool IsFullScreen
		{
			get { return (bool)GetValue(IsFullScreenProperty); }
			set { SetValue(IsFullScreenProperty, value); }
		}

		public event RoutedPropertyChangedEventHandler<bool> IsFullScreenChanged;

		static void OnIsFullScreenChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			MainWindow window = (MainWindow)obj;
			RoutedPropertyChangedEventArgs<bool> e = new RoutedPropertyChangedEventArgs<bool>((bool)args.OldValue, (bool)args.NewValue, MainWindow.IsFullScreenChangedEvent);
			// The static callback only casts and passes the old and new values to the instance
			// method.
			window.OnIsFullScreenChanged(e);
		}

		protected virtual void OnIsFullScreenChanged(RoutedPropertyChangedEventArgs<bool> args)
		{
			if (args.NewValue)
				setFullscreen();
			else
				unsetFullscreen();
			if (this.IsFullScreenChanged != null)
				this.IsFullScreenChanged(this, args);
		}

		private void setFullscreen()
		{
			// Covers only the primary screen, with no border, so the canvas starts at screen
			// (0,0).
			Height = System.Windows.SystemParameters.PrimaryScreenHeight;
			Width = System.Windows.SystemParameters.PrimaryScreenWidth;
			Top = 0;
			Left = 0;
			border.BorderThickness = new Thickness(0);
		}
		private void unsetFullscreen()
		{
			// Windowed mode is 640x480 at (100,100), with a 5 px border used to drag the window.
			Width = 640;
			Height = 480;
			Top = 100;
			Left = 100;
			border.BorderThickness = new Thickness(5, 5, 5, 5);
		}

		#endregion

		#region UserinterfaceStuff

		private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove is called only from this left-button-down handler on the border.
			DragMove();
		}

		
		private void menuItemShow_Click(object sender, RoutedEventArgs e)
		{
			IsApplicationShown = true;
		}

		private void menuItemExit_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		#endregion

		private void This_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// A double-click turns the magnifier on or off.
			ToggleZoom();
		}
	}
}
