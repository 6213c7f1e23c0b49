using System;
namespace Fenbera.Applications.DrawAnywhere.StrokeFits
{
    /// <summary>
    /// Thrown when a stroke cannot be converted into a fitter's shape.
    /// </summary>
    public class NotConvertibleException : Exception
    {
        public NotConvertibleException(string message) : base(message) {}
    }
}
