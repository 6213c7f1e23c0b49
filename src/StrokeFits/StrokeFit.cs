/*
 * Base for shape recognizers working on a layer. Subclasses score a stroke with Fit, turn it into
 * a shape with Convert and put that shape into the layer with replace.
 */
using System;
using System.Windows.Ink;
namespace Fenbera.Applications.DrawAnywhere.StrokeFits
{
    public abstract class StrokeFit
    {
        protected Layer layer;

        public abstract object Convert(Stroke stroke);
        protected abstract bool replace(Stroke convertedStroke, object convertedObject);

        public abstract double Fit(Stroke stroke);

        public StrokeFit(Layer layer)
        {
            this.layer = layer;
        }

        /// <summary>
        /// Returns false instead of throwing when Convert reports NotConvertibleException.
        /// </summary>
        public bool Replace(Stroke stroke)
        {
            try
            {
                return replace(stroke, Convert(stroke));
            }
            catch (NotConvertibleException) { }
            return false;
        }

        /// <summary>
        /// Replace is not called here; it is wrapped in a lambda handed to Empty alongside the
        /// score.
        /// </summary>
        public StrokeFitResult Result(Stroke stroke)
        {
            double fitting = Fit(stroke);
            Console.WriteLine(GetType() + " Fitter: " + fitting);
            return new StrokeFitResult()
            {
                result = fitting,
                replace = new Empty(() => { Replace(stroke); })
            };
        }
    }
}
