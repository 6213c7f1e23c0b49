/*
 * Replaces a stroke with an ellipse that fills the stroke's extent, sampled as a closed ring of
 * stylus points.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using Fenbera.Applications.DrawAnywhere.Utils;
namespace Fenbera.Applications.DrawAnywhere.StrokeFits
{
    public class EllipseFit : ShapeFit
    {
        /// <summary>
        /// Number of segments the ellipse is drawn with.
        /// </summary>
        private const int Segments = 72;

        public EllipseFit(Layer layer) : base(layer) {}

        public override object Convert(Stroke stroke)
        {
            Rect extent = Extent(stroke);
            EllipseGeometry ellipse = new EllipseGeometry(MathExt.CenterPoint(extent), extent.Width / 2, extent.Height / 2);
            StylusPointCollection points = new StylusPointCollection();
            // Runs Segments + 1 times, so the last point, at angle 2π, repeats the first and
            // closes the outline. With 72 segments, the points are 5 degrees apart.
            for (int i = 0; i <= Segments; i++)
            {
                Point point = MathExt.GetPointInEllipse(ellipse, 2 * Math.PI * i / Segments);
                points.Add(new StylusPoint(point.X, point.Y));
            }
            // The new stroke keeps the original stroke's drawing attributes.
            return new Stroke(points, stroke.DrawingAttributes);
        }
    }
}
