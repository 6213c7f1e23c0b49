/*
 * Checks MathExt's regression, projection, smallest-rectangle and closest/farthest-point helpers
 * against values worked out by hand.
 */
using System.Windows;
using Fenbera.Applications.DrawAnywhere.Utils;
using Xunit;

namespace DrawAnywhere.Tests
{
    public class MathExtTests
    {
        [Fact]
        public void LinearRegressionFitsTheLineThroughThePoints()
        {
            // The points lie exactly on y = 1 + 2x, so the fit must give intercept 1 and slope 2,
            // compared to nine decimal places.
            MathExt.LinearRegressionResult result = MathExt.LinearRegression(new[] { new Point(0, 1), new Point(1, 3), new Point(2, 5) });

            Assert.Equal(1, result.Intercept, 9);
            Assert.Equal(2, result.Slope, 9);
        }

        [Fact]
        public void ClosestPointInLineIsTheFootOfThePerpendicular()
        {
            // For the line y = x, the perpendicular from (2,0) meets the line at (1,1).
            Point foot = MathExt.ClosestPointInLine(new Point(2, 0), new MathExt.MathLine { A = 1, B = 0 });

            Assert.Equal(new Point(1, 1), foot);
        }

        [Fact]
        public void SmallestRectGrowsFromTheHeightWhenThePointIsTallerThanTheRatio()
        {
            // With width-to-height ratio 2, the point (1,1) needs a half-height of 1, which forces
            // a half-width of 2. That gives a 4 by 2 rectangle centred on (0,0).
            Rect rect = MathExt.SmallestRect(2, new Point(0, 0), new Point(1, 1));

            Assert.Equal(new Rect(-2, -1, 4, 2), rect);
        }

        [Fact]
        public void SmallestRectGrowsFromTheWidthWhenThePointIsWiderThanTheRatio()
        {
            // The point (4,1) needs a half-width of 4, and a half-height of 4 / 2 = 2 already
            // covers its y of 1. That gives an 8 by 4 rectangle.
            Rect rect = MathExt.SmallestRect(2, new Point(0, 0), new Point(4, 1));

            Assert.Equal(new Rect(-4, -2, 8, 4), rect);
        }

        [Fact]
        public void ClosestAndFarthestPointKeepTheEarlierPointOnATie()
        {
            // (1,0) and (-1,0) are both 1 away, and (5,0) and (-5,0) are both 5 away, so each
            // assertion passes only if the first of the tied points is kept.
            Point[] group = { new Point(5, 0), new Point(1, 0), new Point(-1, 0), new Point(-5, 0) };

            Assert.Equal(new Point(1, 0), MathExt.ClosestPoint(new Point(0, 0), group));
            Assert.Equal(new Point(5, 0), MathExt.FarthestPoint(new Point(0, 0), group));
        }
    }
}
