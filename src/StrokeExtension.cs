/*
 * Extension methods that reduce an ink stroke to a straight segment and build arrowhead strokes
 * for either end of it. EndAngle and BeginAngle take the direction of the last or first pair of
 * points through calculateAngle. ArrowToEnd and ArrowToBegin hand that angle and the end point to
 * ArrowHead, which returns a new stroke and leaves the source stroke's points untouched.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using Fenbera.Applications.DrawAnywhere.Utils;
namespace Fenbera.Applications.DrawAnywhere
{
    public static class StrokeExtension
    {
        /// <summary>
        /// Keeps only the first and last points, so a one-point stroke becomes two copies of that
        /// point and an empty stroke throws.
        /// </summary>
        public static void Line(this Stroke stroke)
        {
            StylusPoint first = stroke.StylusPoints.ElementAt(0);
            StylusPoint last = stroke.StylusPoints.Last();
            stroke.StylusPoints = new StylusPointCollection(new StylusPoint[] { first, last });
        }

        public static Stroke ArrowToEnd(this Stroke stroke)
        {
            return ArrowHead(stroke.StylusPoints.Last().ToPoint(), EndAngle(stroke), stroke.DrawingAttributes);
        }

        public static Stroke ArrowToBegin(this Stroke stroke)
        {
            return ArrowHead(stroke.StylusPoints[0].ToPoint(), BeginAngle(stroke), stroke.DrawingAttributes);
        }

        /// <summary>
        /// Direction runs from the second-last point to the last, so an arrowhead drawn with it
        /// points away from the stroke's end.
        /// </summary>
        public static double EndAngle(this Stroke stroke)
        {
            StylusPoint last;
            StylusPoint secondLast;
            try
            {
                last = stroke.StylusPoints.Last();
                secondLast = stroke.StylusPoints.GetPrevious(last);
            }
            catch (ArgumentOutOfRangeException)
            {
                throw;
            }
            return calculateAngle(secondLast.ToPoint(), last.ToPoint());


        }

        /// <summary>
        /// Measured from the second point back to the first, so the arrow at the start also points
        /// outward; fewer than two points throw ArgumentOutOfRangeException.
        /// </summary>
        public static double BeginAngle(this Stroke stroke)
        {
            StylusPoint first;
            StylusPoint second;
            try
            {
                first = stroke.StylusPoints[0];
                second = stroke.StylusPoints[1];
            }
            catch (ArgumentOutOfRangeException)
            {
                throw;
            }
            return calculateAngle(second.ToPoint(), first.ToPoint());
        }
        /// <summary>
        /// Returns degrees clockwise from the positive X axis in screen coordinates, from 0 up to
        /// 360; differenceInY is flipped so it is positive when the target is higher on screen.
        /// Example: from (0,0) to (10,-10) gives dx 10 and dy 10, base 45, then 90 - 45 + 270 =
        /// 315.
        /// </summary>
        private static double calculateAngle(Point from, Point to)
        {
            double differenceInX = to.X - from.X;
            double differenceInY = from.Y - to.Y;
            double phase = 0;

            double degree = Math.Atan(Math.Abs(differenceInY) / Math.Abs(differenceInX)) * (180 / Math.PI);
            if (differenceInX < 0)
            {
                // Example: from (0,0) to (-10,10) gives dx -10 and dy -10, so 90 - 45 + 90 = 135,
                // pointing down and left.
                if (differenceInY < 0)
                {
                    degree = 90 - degree;
                    phase = 90;
                }
                else
                {
                    phase = 180;
                }
            }
            else
            {
                if (differenceInY < 0)
                {
                    phase = 0;
                }
                else
                {
                    degree = 90 - degree;
                    phase = 270;
                }
            }
            degree += phase;

            return degree;
        }

        /// <summary>
        /// Builds an arrow shape whose tip is 20 units right of coordinates, rotates it about that
        /// tip by angle, then shifts it 20 left in screen X so the tip lands exactly on
        /// coordinates.
        /// </summary>
        public static Stroke ArrowHead(Point coordinates, double angle, DrawingAttributes drawingAttributes)
        {
            // Cloned so that turning off FitToCurve, which keeps the arrow's corners sharp, does
            // not alter the source stroke's attributes.
            DrawingAttributes drawingStyle = drawingAttributes.Clone();
            drawingStyle.FitToCurve = false;
            Stroke arrow = new Stroke(new StylusPointCollection(new Point[] 
            { 
                new Point( coordinates.X+15, coordinates.Y+0 ),
                new Point( coordinates.X+0, coordinates.Y+15 ),
                new Point( coordinates.X+20, coordinates.Y+0 ),
                new Point( coordinates.X+0, coordinates.Y-15 ),
                new Point( coordinates.X+15, coordinates.Y+0 )
            }), drawingStyle);
            arrow.Transform(new TranslateTransform(0, 0).Value, false);
            arrow.Transform(new RotateTransform(angle, coordinates.X + 20, coordinates.Y + 0).Value, false);
            arrow.Transform(new TranslateTransform(-20, 0).Value, false);
            return arrow;
        }
        
    }
}
