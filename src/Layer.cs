/*
 * Layer hosts an InkCanvasExt as its content and passes background, strokes, child widgets and
 * selection through to it. Each newly drawn stroke is scored by a line, an ellipse and a rectangle
 * fitter, and the best-scoring shape replaces the stroke when its score clears FitterLimit.
 * Selection changes keep each widget's IsSelected flag in step with the canvas, and when nothing
 * is left selected the canvas goes back from Select to Ink mode after a short delay. WriteXml
 * emits Name and Background attributes, then a Strokes element, then a Widgets element, and
 * ReadXml expects exactly that order.
 */
namespace Fenbera.Applications.DrawAnywhere {
    using System;
    using System.Xml;
    using System.Windows;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Linq;
    using System.Windows.Controls;
    using Fenbera.Applications.DrawAnywhere.Widgets;
    using System.Windows.Input;
    using System.Xml.Serialization;
    using System.IO;
    using System.Threading;
    using Fenbera.Applications.DrawAnywhere.Utils;
    using Fenbera.Applications.DrawAnywhere.StrokeFits;

    public class Layer : ContentControl, IXmlSerializable, IXmlWritable {
        /// <summary>
        /// Holds the canvas that the constructor creates and installs as Content; every other
        /// member reaches strokes and children through it.
        /// </summary>
        public static readonly DependencyProperty InkCanvasExtProperty = DependencyProperty.Register("InkCanvasExt", typeof(InkCanvasExt), typeof(Layer));

        private Layers ownerLayers;

        /// <summary>
        /// Threshold the best fit's score must strictly exceed before the stroke is replaced: a
        /// best score of 0.4 replaces the stroke, while a score of exactly 0.35 leaves it as drawn.
        /// </summary>
        private double fitterLimit = 0.35;
        private LineFit lineStrokeFitter;
        /// <summary>
        /// Holds the fitters in the order line, ellipse, rectangle; the line fitter is also kept on
        /// its own field so ToLine can force a line without scoring.
        /// </summary>
        private StrokeFit[] strokeFitters;

        public double FitterLimit {
            get { return fitterLimit; } set { fitterLimit = value; }
        }
        public InkCanvasExt InkCanvasExt {
            get { return (InkCanvasExt)GetValue(InkCanvasExtProperty); }
            set { SetValue(InkCanvasExtProperty, value); }
        }
        /// <summary>
        /// Backed by the inherited NameProperty, so it shares its value with FrameworkElement.Name;
        /// WriteXml reads its Length, so it must not be null when saving.
        /// </summary>
        public string Name {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }
        /// <summary>
        /// Forwards to the canvas; the constructor makes the Layer's own control background
        /// transparent, so the canvas background is the one that shows.
        /// </summary>
        public System.Windows.Media.Brush Background {
            get { return InkCanvasExt.Background; } set { this.InkCanvasExt.Background = value; }
        }
        public Layers OwnerLayers {
            get { return ownerLayers; }
            set {
                // The owner can be set only once and only to a non-null value; passing null, or
                // setting it again, even to the same value, throws.
                if (ownerLayers == null && value != null) ownerLayers = value; else throw new NotSupportedException("You cannot reset the owner of layer.");
            }
        }

        public Layer() {
            base.Background = System.Windows.Media.Brushes.Transparent;
            this.FontSize = 30;

            InkCanvasExt = new InkCanvasExt();
            Content = InkCanvasExt;
            InkCanvasExt.SelectionChanged += new EventHandler(InkCanvasExt_SelectionChanged);
            InkCanvasExt.StrokeCollected += new InkCanvasStrokeCollectedEventHandler(InkCanvasExt_StrokeCollected);
            this.lineStrokeFitter = new LineFit(this);
            EllipseFit ellipseFitter = new EllipseFit(this);
            RectangleFit rectFitter = new RectangleFit(this);
            this.strokeFitters = new StrokeFit[] { this.lineStrokeFitter, ellipseFitter, rectFitter };
        }

        /// <summary>
        /// Runs for each stroke the user finishes; the fitters' Result calls sit outside the try,
        /// so only exceptions from BestFit or replace are caught.
        /// </summary>
        void InkCanvasExt_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e) {
            // A tap gives a stroke with fewer than two points; it is removed and never reaches the
            // fitters.
            if (e.Stroke.StylusPoints.Count < 2) {
                InkCanvasExt.Strokes.Remove(e.Stroke);
                return;
            }

            StrokeFitResults strokeFitResults = new StrokeFitResults();

            foreach (StrokeFit fitter in this.strokeFitters) {
                strokeFitResults.Add(fitter.Result(e.Stroke));
            }
            try {
                StrokeFitResult bestFit = strokeFitResults.BestFit();
                if (bestFit.result > FitterLimit) {
                    bestFit.replace();
                }
            } catch (OverflowException) {
                // An OverflowException while choosing or applying the fit leaves the stroke as
                // drawn.
                return;
            }
        }

        public Layer(DrawingAttributes defaultDrawingAttributes)
            : this() {
            this.InkCanvasExt.DefaultDrawingAttributes = defaultDrawingAttributes;
        }

        /// <summary>
        /// Parameterless delegate, used so that BeginInvoke can run a lambda on a thread-pool
        /// thread.
        /// </summary>
        private delegate void Empty();

        public bool HasSelecteds() {
            return GetSelectedElements().Count > 0 || GetSelectedStrokes().Count > 0;
        }

        private void InkCanvasExt_SelectionChanged(object sender, EventArgs e) {
            var selecteds = GetSelectedElements();
            // The foreach casts every canvas child to Widget, so this assumes the canvas holds
            // only widgets.
            foreach (Widget item in GetElements()) {
                item.IsSelected = selecteds.Contains(item);
            }
            if (SelectionChanged != null) {
                SelectionChanged(this, e);
            }
            if (!HasSelecteds()) {
                // The canvas is copied to a local because the InkCanvasExt property reads a
                // dependency property, which the background thread is not allowed to do; the
                // dispatcher is reached through the local instead.
                var inkCanvasExt = InkCanvasExt;
                new Empty(() => {
                    Thread.Sleep(20);
                    inkCanvasExt.Dispatcher.Invoke(new Empty(() => {
                        // Runs on the UI thread about 20 ms after the selection emptied; holding
                        // the right button keeps Select mode.
                        if (InkCanvasExt.EditingMode == InkCanvasEditingMode.Select && !(Mouse.RightButton == MouseButtonState.Pressed)) {
                            InkCanvasExt.EditingMode = InkCanvasEditingMode.Ink;
                        }
                    }));
                }).BeginInvoke(null, null);
            }
        }

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Determines whether no elements and strokes are contained in the Layer.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty() {
            if (InkCanvasExt.Children.Count == 0 &&
                InkCanvasExt.Strokes.Count == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Transforms the selected strokes into line.
        /// </summary>
        public void ToLine() {
            // With strokes selected, each one becomes a line; otherwise only the most recent
            // stroke with more than two points does, so two-point strokes are passed over here.
            StrokeCollection selectedStrokes = GetSelectedStrokes();
            if (selectedStrokes.Count > 0) {
                foreach (Stroke stroke in selectedStrokes) {
                    this.lineStrokeFitter.Replace(stroke);
                }
            } else {
                try {
                    Stroke lastStroke = InkCanvasExt.Strokes.Where(s => s.StylusPoints.Count > 2).Last();
                    this.lineStrokeFitter.Replace(lastStroke);
                } catch(System.InvalidOperationException) { 
                    // No line found.
                }
            }
        }

        /// <summary>
        /// Removes all strokes and elements contained in the layer.
        /// </summary>
        public void Clear() {
            this.InkCanvasExt.Strokes.Clear();
            this.InkCanvasExt.Children.Clear();
        }

        /// <summary>
        /// Removes all selected strokes and elements.
        /// </summary>
        public void DeleteSelecteds() {
            foreach (UIElement element in GetSelectedElements()) {
                InkCanvasExt.Children.Remove(element);
            }
            InkCanvasExt.Strokes.Remove(GetSelectedStrokes());
        }

        /// <summary>
        /// Transforms the selected strokes into arrow at end.
        /// </summary>
        public void ToArrowEnding() {
            // The arrowed copy is added next to the original rather than replacing it; a stroke
            // whose ArrowToEnd throws ArgumentOutOfRangeException is skipped.
            foreach (Stroke stroke in GetSelectedOrLastStrokes()) {
                try {
                    Stroke arrowedStroke = stroke.ArrowToEnd();
                    this.InkCanvasExt.Strokes.Add(arrowedStroke);
                } catch (System.ArgumentOutOfRangeException) {
                    // Invalid untransformed strokes.
                }
            }
        }

        /// <summary>
        /// Transforms the selected strokes into arrow at beginning.
        /// </summary>
        public void ToArrowBeginning() {
            foreach (Stroke stroke in GetSelectedOrLastStrokes()) {
                // There is no catch here, so an exception from ArrowToBegin ends the loop and
                // reaches the caller.
                this.InkCanvasExt.Strokes.Add(stroke.ArrowToBegin());
            }
        }

        /// <summary>
        /// Copies the selected strokes into a new collection; with nothing selected it holds the
        /// canvas's last stroke, and on an empty canvas Last() throws, which the bare catch turns
        /// into an empty result.
        /// </summary>
        public StrokeCollection GetSelectedOrLastStrokes() {
            StrokeCollection strokes = new StrokeCollection();
            foreach (Stroke stroke in GetSelectedStrokes()) {
                strokes.Add(stroke);
            }
            if (strokes.Count <= 0) {
                try {
                    strokes.Add(InkCanvasExt.Strokes.Last());
                } catch { }
            }
            return strokes;
        }

        public StrokeCollection GetSelectedStrokes() {
            return InkCanvasExt.GetSelectedStrokes();
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<UIElement> GetSelectedElements() {
            return InkCanvasExt.GetSelectedElements();
        }

        public System.Windows.Controls.UIElementCollection GetElements() {
            return InkCanvasExt.Children;
        }

        /// <summary>
        /// Adds each widget that GetWidgets returns and calls its OnPlaced once, the first time it
        /// loads; placed is declared before it is assigned so the lambda can unsubscribe itself.
        /// </summary>
        public void PlaceWidget(string widgetName) {
            try {
                foreach (Widget widget in Widget.GetWidgets(widgetName, this)) {
                    AddWidget(widget);
                    RoutedEventHandler placed = null;
                    placed = (sender, e) => {
                        widget.OnPlaced(new EventArgs());
                        widget.Loaded -= placed;
                    };
                    widget.Loaded += placed;
                }
            } catch (NotSupportedException) {
                throw;
            }
        }

        /// <summary>
        /// Used by both PlaceWidget and ReadXml; widgets start disabled and become enabled only
        /// while selected.
        /// </summary>
        public void AddWidget(Widget widget) {
            InkCanvasExt.Children.Add(widget);
            widget.IsEnabled = false;
            widget.OwnerLayer = this;
            widget.IsSelectedChanged += new IsSelectedChangedHandler(widget_IsSelectedChanged);
        }

        /// <summary>
        /// Rebuilds the canvas selection from the current selected elements plus or minus this
        /// widget, then reselects the current strokes with it so the stroke selection survives.
        /// </summary>
        void widget_IsSelectedChanged(object sender, IsSelectedChangedArgs args) {
            Widget widget = (Widget)sender;
            System.Collections.ObjectModel.Collection<UIElement> selectedElements
                = new System.Collections.ObjectModel.Collection<UIElement>();
            foreach (UIElement element in GetSelectedElements()) {
                selectedElements.Add(element);
            }
            if (args.IsSelected) {
                widget.IsEnabled = true;
                selectedElements.Add(widget);
            } else {
                widget.IsEnabled = false;
                selectedElements.Remove(widget);
            }
            InkCanvasExt.Select(GetSelectedStrokes(), selectedElements);
        }

        public void Save() {
            try {
                // Writes without a path; SaveAs sets XMLFilePath only after its write succeeds,
                // while SaveCopy leaves XMLFilePath unchanged.
                XmlSerializationHelper.Write(this);
            } catch (IOException) {
                throw;
            }
        }

        public void SaveAs(string XMLFilePath) {
            try {
                XmlSerializationHelper.Write(this, XMLFilePath);
                this.XMLFilePath = XMLFilePath;
            } catch (IOException) {
                throw;
            }
        }

        public void SaveCopy(string XMLFilePath) {
            try {
                XmlSerializationHelper.Write(this, XMLFilePath);
            } catch (IOException) {
                throw;
            }
        }

        public static Layer Open(string XMLFilepath) {
            return XmlSerializationHelper.Read<Layer>(XMLFilepath);
        }

        /// Required for file
        [System.Xml.Serialization.XmlIgnore]
        public string XMLFilePath {
            get;
            set;
        }

        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }

        /// <summary>
        /// Builds a new list on each read and skips children that are not widgets, so changing the
        /// list does not change the canvas.
        /// </summary>
        public WidgetList WidgetList {
            get {
                WidgetList widgetList = new WidgetList();
                foreach (object uiObj in InkCanvasExt.Children) {
                    if (uiObj is Widget) {
                        widgetList.Add((Widget)uiObj);
                    }
                }
                return widgetList;
            }
        }

        public void ReadXml(XmlReader reader) {
            StrokeCollection strokes = new StrokeCollection();
            WidgetList widgetList = new WidgetList();

            // Name and Background are attributes of the Layer element, so they have to be read
            // before ReadStartElement moves past that element.
            if (reader.MoveToAttribute("Name")) {
                this.Name = reader.ReadContentAsString();
            }
            if (reader.MoveToAttribute("Background")) {
                // Parses the color string that WriteXml produced from SolidColorBrush.ToString,
                // such as "#FF000000", and wraps it in a new brush.
                this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(reader.ReadContentAsString()));
            }

            reader.ReadStartElement("Layer");

            // Must be read before ReadStartElement moves past the element; an empty <Strokes/> has
            // no end tag, so ReadEndElement is called only in the non-empty case.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement("Strokes");
            if (!isEmpty) {
                while (reader.NodeType == XmlNodeType.Element && reader.Name == "Stroke") {
                    strokes.Add(StrokeXmlSerialization.ReadStrokeXml(reader));
                }
                reader.ReadEndElement(); // read end element
            }

            // For an empty <Widgets/>, ReadStartElement consumes it and the following
            // ReadEndElement closes Layer; the non-empty branch therefore relies on
            // WidgetList.ReadXml to consume the whole Widgets element.
            bool isWidgetsEmpty = reader.IsEmptyElement;
            if (!isWidgetsEmpty) {
                widgetList.ReadXml(reader);
            } else {
                reader.ReadStartElement("Widgets");
            }
            reader.ReadEndElement(); // read end element

            // Strokes and widgets are installed only after the whole element has parsed, and
            // widgets go through AddWidget so they are disabled and wired for selection.
            this.InkCanvasExt.Strokes = strokes;
            foreach (Widget widget in widgetList) {
                AddWidget(widget);
            }
        }

        public void WriteXml(XmlWriter writer) {
            // An empty name writes no attribute, so ReadXml then leaves Name at its current value.
            if (this.Name.Length > 0) {
                writer.WriteAttributeString("Name", this.Name);
            }
            // The cast requires the background to be a SolidColorBrush; any other brush throws
            // InvalidCastException.
            writer.WriteAttributeString("Background", ((SolidColorBrush)this.Background).ToString());

            writer.WriteStartElement("Strokes");
            foreach (Stroke stroke in this.InkCanvasExt.Strokes) {
                if (stroke.StylusPoints.Count > 0) { // Skipping empty strokes
                    StrokeXmlSerialization.WriteStrokeXml(writer, stroke);
                }
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Widgets");
            this.WidgetList.WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Selects all strokes and elements in the layer.
        /// </summary>
        public void SelectAll() {
            // Children are copied into a List because Select takes a generic enumerable of
            // UIElement, which UIElementCollection does not provide.
            if (IsEmpty()) return;
            System.Collections.Generic.List<UIElement> childrenList = new System.Collections.Generic.List<UIElement>();
            foreach (UIElement uiObj in InkCanvasExt.Children) {
                childrenList.Add(uiObj);
            }
            InkCanvasExt.Select(InkCanvasExt.Strokes, childrenList);
        }
    }
}
