using System.Collections.Generic;
using System.Windows.Controls;

namespace Fenbera.Applications.DrawAnywhere
{
    /// <summary>
    /// The layers of a canvas, stacked in its panel; the current one lies on top and is the only
    /// one that takes input.
    /// </summary>
    public class Layers : List<Layer>
    {
        private readonly Panel layersPanel;

        public Layers(Panel layersPanel)
        {
            this.layersPanel = layersPanel;
        }

        public Layer Current { get; private set; }

        public void New(Layer layer)
        {
            layer.OwnerLayers = this;
            Add(layer);
            layersPanel.Children.Add(layer);
        }

        /// <summary>
        /// The pen of the layer left behind goes on drawing on the new current layer.
        /// </summary>
        public void GoTo(Layer layer)
        {
            if (Current != null)
                layer.InkCanvasExt.DefaultDrawingAttributes = Current.InkCanvasExt.DefaultDrawingAttributes;
            Current = layer;
            foreach (Layer other in this)
            {
                Panel.SetZIndex(other, other == layer ? 1 : 0);
                other.IsHitTestVisible = other == layer;
            }
        }
    }
}
