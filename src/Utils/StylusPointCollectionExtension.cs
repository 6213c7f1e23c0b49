using System;
using System.Windows.Input;

namespace Fenbera.Applications.DrawAnywhere.Utils
{
    public static class StylusPointCollectionExtension
    {
        /// <summary>
        /// The point just before the last occurrence of the given one; throws
        /// ArgumentOutOfRangeException when the point is first or not in the collection.
        /// </summary>
        public static StylusPoint GetPrevious(this StylusPointCollection stylusPoints, StylusPoint stylusPoint)
        {
            for (int i = stylusPoints.Count - 1; i > 0; i--)
            {
                if (stylusPoints[i] == stylusPoint)
                    return stylusPoints[i - 1];
            }
            throw new ArgumentOutOfRangeException("stylusPoint", "There is no point before the given one.");
        }
    }
}
