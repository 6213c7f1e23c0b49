/*
 * Plane geometry helpers for strokes: distances, nearest and farthest points, centroids,
 * rectangles with a set aspect ratio, ellipse points and a least-squares line fit.
 * LinearRegression yields a slope and intercept, and ToMathLine turns them into the MathLine form
 * y = A x + B that ClosestPointInLine takes.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
namespace Fenbera.Applications.DrawAnywhere.Utils
{
    public static class MathExt
    {
        /// <summary>
        /// Line y = A x + B, so it cannot represent a vertical line.
        /// </summary>
        public struct MathLine {
            public double A;
            public double B;
            public double Calc(double x) {
                return A * x + B;
            }
        }
        /// <summary>
        /// Foot of the perpendicular from the point to the line, x = (x0 + a(y0 - b)) / (1 + a²).
        /// Example: line y = x and point (0,2) give x = 1, so the result is (1,1).
        /// </summary>
        public static Point ClosestPointInLine(Point pointOutside, MathLine line)
        {
            double x0 = pointOutside.X;
            double y0 = pointOutside.Y;

            double a = line.A;
            double b = line.B;

            double x = (a * (y0 - b) + x0) / (1 + Math.Pow(a, 2));
            double y = line.Calc(x);
            
            return new Point(x, y);
        }

        public static double DistanceOfPoints(Point a, Point b)
        {
            return Math.Sqrt(Math.Pow(Math.Abs(a.X - b.X), 2) + Math.Pow(Math.Abs(a.Y - b.Y), 2));
        }

        /// <summary>
        /// Seeds with the first element, so an empty array throws; the strict comparison keeps the
        /// earliest of equally near points.
        /// </summary>
        public static Point ClosestPoint(Point position, Point[] group){
            Point closestPoint = group[0];
            double minimalDistance = DistanceOfPoints(closestPoint, position);

            double distance;
            foreach (Point point in group)
            {
                distance = DistanceOfPoints(position, point);
                if (distance < minimalDistance)
                {
                    minimalDistance = distance;
                    closestPoint = point;
                }
            }

            return closestPoint;
        }

        /// <summary>
        /// Same scan as ClosestPoint with the comparison reversed; ties also keep the earliest
        /// point.
        /// </summary>
        public static Point FarthestPoint(Point position, Point[] group)
        {
            Point farthestPoint = group[0];
            double maxDistance = DistanceOfPoints(farthestPoint, position);

            double distance;
            foreach (Point point in group)
            {
                distance = DistanceOfPoints(position, point);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    farthestPoint = point;
                }
            }

            return farthestPoint;
        }

        /// <summary>
        /// Arithmetic mean of the points; an empty array gives NaN coordinates from 0/0.
        /// </summary>
        public static Point BalancePoint(Point[] group)
        {
            double sumX = 0, sumY = 0;
            foreach (Point v in group)
            {
                sumX += v.X;
                sumY += v.Y;
            }

            return new Point(sumX / group.Length, sumY / group.Length);
        }
        /// <summary>
        /// Rectangle centred on centerOfRect with width over height equal to aspectRatio, sized so
        /// the far point lies on its edge. Example: aspect 2, deltaX 10, deltaY 10: rate 1 is below
        /// 2, so height is 20 and width is 40.
        /// </summary>
        public static Rect SmallestRect(double aspectRatio, Point centerOfRect, Point furthestPoint)
        {
            double width, height;
            double deltaX = Math.Abs(centerOfRect.X - furthestPoint.X);
            double deltaY = Math.Abs(centerOfRect.Y - furthestPoint.Y);
            
            double rate = deltaX / deltaY;
            if(rate < aspectRatio){
                height = deltaY * 2;
                width = height * aspectRatio;
            } else
            {
                width = deltaX * 2;
                height = width / aspectRatio;
            }

            return new Rect(new Point(centerOfRect.X - width / 2, centerOfRect.Y - height / 2), new Size(width, height));
        }

        public static Point CenterPoint(Rect rect)
        {       
            return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }

        /// <summary>
        /// Parametric point at the given angle in radians from the +X axis; with screen Y pointing
        /// down, positive angles turn clockwise.
        /// </summary>
        public static Point GetPointInEllipse(EllipseGeometry ellipse, double radianAngle)
        {
            double x = ellipse.RadiusX * Math.Cos(radianAngle) + ellipse.Center.X;
            double y = ellipse.RadiusY * Math.Sin(radianAngle) + ellipse.Center.Y;
            return new Point(x, y);
        }

        public struct LinearRegressionResult
        {
            public double Intercept;
            public double Slope;

            public double Calc(double x) {
                return Slope * x + Intercept;
            }

            public MathLine ToMathLine() {
                return new MathLine { A = Slope, B = Intercept };
            }
        }

        /// <summary>
        /// Ordinary least squares of Y on X using the closed-form sums. Example: (0,1), (1,3),
        /// (2,5) give a denominator of 6, intercept 1 and slope 2.
        /// </summary>
        public static LinearRegressionResult LinearRegression(Point[] Data)
        {
            double sumX = 0, sumY = 0, sumXSquare = 0, sumXTimesY = 0;
            foreach (Point p in Data)
            {
                sumX += p.X;
                sumY += p.Y;
                sumXSquare += p.X * p.X;
                sumXTimesY += p.X * p.Y;
            }

            // Vanishes when every X is equal, for example with a single point, leaving slope and
            // intercept undefined.
            double denominator = Data.Length * sumXSquare - sumX * sumX;
            double intercept = (sumY * sumXSquare - sumXTimesY * sumX) / denominator;
            double slope = (Data.Length * sumXTimesY - sumY * sumX) / denominator;

            return new LinearRegressionResult { Intercept = intercept, Slope = slope };
        }

        
    }
}
