using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
namespace Fenbera.Applications.DrawAnywhere.StrokeFits
{
    public class RectangleFit : ShapeFit
    {
        public RectangleFit(Layer layer) : base(layer) {}

        /// <summary>
        /// A closed rectangle of five points; curve fitting is off so its corners stay sharp.
        /// </summary>
        public override object Convert(Stroke stroke)
        {
            Rect extent = Extent(stroke);
            DrawingAttributes drawingAttributes = stroke.DrawingAttributes.Clone();
            drawingAttributes.FitToCurve = false;
            return new Stroke(new StylusPointCollection(new Point[]
            {
                extent.TopLeft, extent.TopRight, extent.BottomRight, extent.BottomLeft, extent.TopLeft
            }), drawingAttributes);
        }
    }
}
