/*
 * Recognizes a stroke as a straight line and replaces it with a two-point stroke. Fit scores the
 * stroke by fitting a least-squares line through all its points and checking whether a thick band
 * along that line encloses the whole stroke. Convert, used by the base class's Replace, builds the
 * replacement from the raw first and last points instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using Fenbera.Applications.DrawAnywhere.Utils;
namespace Fenbera.Applications.DrawAnywhere.StrokeFits
{
    public class LineFit : StrokeFit
    {
        /// <summary>
        /// When true, Fit also adds its test band to the canvas as a blue highlighter stroke so it
        /// can be seen.
        /// </summary>
        bool debug = false;
        public LineFit(Layer layer) : base(layer) {}
        public override object Convert(Stroke stroke)
        {
            return ConvertToLineByEnds(stroke);
        }

        /// <summary>
        /// Swaps the original stroke in the canvas collection for the converted one and always
        /// reports success.
        /// </summary>
        protected override bool replace(Stroke convertedStroke, object convertedObject)
        {
            layer.InkCanvasExt.Strokes.Replace(convertedStroke, new StrokeCollection(new Stroke[] { convertedObject as Stroke }));
            return true;
        }

        /// <summary>
        /// Returns only 0 or 1: 0 when the stroke has fewer than two points or sticks out of the
        /// band, and 1 when the band encloses it.
        /// </summary>
        public override double Fit(Stroke stroke)
        {
            Stroke line;
            try
            {
                line = ConvertToLineByRegression(stroke);
            }
            catch (NotConvertibleException)
            {
                return 0;
            }
            Rect bound = stroke.GetBounds();
            StylusPoint begin = line.StylusPoints[0];

            // Band width is a tenth of the fitted segment's length capped at 40. For example,
            // length 200 gives 20 and length 1000 gives 40; below that it is floored at the
            // DrawingAttributes minimum.
            double width = Math.Min(MathExt.DistanceOfPoints(begin.ToPoint(), line.StylusPoints[1].ToPoint()) / 10, 40);

            Stroke bigLine = line.Clone();
            bigLine.DrawingAttributes = new DrawingAttributes
            {
                Width = Math.Max(width, DrawingAttributes.MinWidth),
                Height = Math.Max(width, DrawingAttributes.MinHeight),
                Color = Colors.Blue,
                IsHighlighter = true
            };
            if (debug)
                layer.InkCanvasExt.Strokes.Add(bigLine);
            // Compares filled geometries, so every part of the drawn stroke, including its own
            // thickness, must lie inside the band.
            if (!bigLine.GetGeometry().FillContains(stroke.GetGeometry()))
                return 0;
            return 1;
        }

        public static Stroke ConvertToLineByEnds(Stroke stroke)
        {
            if (stroke.StylusPoints.Count < 2) throw new NotConvertibleException("There must be at least two points to make a line.");

            StylusPoint first = stroke.StylusPoints[0];
            StylusPoint last = stroke.StylusPoints.Last();

            return new Stroke(new StylusPointCollection(new StylusPoint[] { first, last }), stroke.DrawingAttributes);
        }

        /// <summary>
        /// Projects the first and last points onto the regression line, so the segment keeps the
        /// stroke's extent but follows its overall direction.
        /// </summary>
        public static Stroke ConvertToLineByRegression(Stroke stroke)
        {
            if (stroke.StylusPoints.Count < 2) throw new NotConvertibleException("There must be at least two points to make a line.");

            List<Point> pointList = new List<Point>();
            foreach (StylusPoint v in stroke.StylusPoints)
                pointList.Add(v.ToPoint());

            MathExt.LinearRegressionResult result = MathExt.LinearRegression(pointList.ToArray());
            Point end = pointList.Last();
            Point begin = pointList[0];

            Point linearBegin = MathExt.ClosestPointInLine(begin, result.ToMathLine());
            Point linearEnd = MathExt.ClosestPointInLine(end, result.ToMathLine());

            // If all points share one X, the regression breaks down and a projection can come out
            // NaN; the raw endpoint is then used.
            if (Double.IsNaN(linearBegin.X) || Double.IsNaN(linearBegin.Y)) linearBegin = begin;
            if (Double.IsNaN(linearEnd.X) || Double.IsNaN(linearEnd.Y)) linearEnd = end;

            return new Stroke(new StylusPointCollection(new Point[] { linearBegin, linearEnd }), stroke.DrawingAttributes);
        }
    }
}
