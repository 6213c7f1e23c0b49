using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using Fenbera.Applications.DrawAnywhere.Utils;
namespace Fenbera.Applications.DrawAnywhere.StrokeFits
{
    /// <summary>
    /// A fitter whose Convert redraws the stroke as a closed shape over the extent of its stylus
    /// points.
    /// </summary>
    public abstract class ShapeFit : StrokeFit
    {
        public ShapeFit(Layer layer) : base(layer) {}

        protected override bool replace(Stroke convertedStroke, object convertedObject)
        {
            layer.InkCanvasExt.Strokes.Replace(convertedStroke, new StrokeCollection(new Stroke[] { convertedObject as Stroke }));
            return true;
        }

        /// <summary>
        /// Returns only 0 or 1, as LineFit does: 1 when the whole stroke lies inside a band drawn
        /// along the shape, a tenth of the shape's diagonal wide, at most 40, and the shape inside
        /// a band of that width along the stroke.
        /// </summary>
        public override double Fit(Stroke stroke)
        {
            Stroke shape;
            try
            {
                shape = (Stroke)Convert(stroke);
            }
            catch (NotConvertibleException)
            {
                return 0;
            }
            Rect extent = Extent(stroke);
            double width = Math.Min(MathExt.DistanceOfPoints(extent.TopLeft, extent.BottomRight) / 10, 40);

            Stroke band = shape.Clone();
            band.DrawingAttributes = new DrawingAttributes
            {
                Width = Math.Max(width, DrawingAttributes.MinWidth),
                Height = Math.Max(width, DrawingAttributes.MinHeight),
                FitToCurve = shape.DrawingAttributes.FitToCurve
            };
            // The shape must also lie inside a band of the same width along the stroke, so an open
            // stroke such as an L, which runs along only part of its shape, does not fit.
            Stroke strokeBand = stroke.Clone();
            strokeBand.DrawingAttributes = band.DrawingAttributes.Clone();
            strokeBand.DrawingAttributes.FitToCurve = stroke.DrawingAttributes.FitToCurve;
            if (!band.GetGeometry().FillContains(stroke.GetGeometry()) || !strokeBand.GetGeometry().FillContains(shape.GetGeometry()))
                return 0;
            return 1;
        }

        /// <summary>
        /// The rectangle spanned by the stroke's stylus points, without the pen's width; throws
        /// NotConvertibleException for fewer than two points.
        /// </summary>
        protected static Rect Extent(Stroke stroke)
        {
            if (stroke.StylusPoints.Count < 2) throw new NotConvertibleException("There must be at least two points to make a shape.");
            Rect extent = Rect.Empty;
            foreach (StylusPoint point in stroke.StylusPoints)
                extent.Union(point.ToPoint());
            return extent;
        }
    }
}
