namespace Fenbera.Applications.DrawAnywhere.StrokeFits
{
    /// <summary>
    /// A fitter's score for one stroke, and the action that replaces the stroke with its shape.
    /// </summary>
    public class StrokeFitResult
    {
        public double result;
        public Empty replace;
    }
}
