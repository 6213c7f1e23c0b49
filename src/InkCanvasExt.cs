using System.Windows.Controls;
using System.Windows.Media;

namespace Fenbera.Applications.DrawAnywhere
{
    /// <summary>
    /// The InkCanvas of a Layer: transparent, and with a mouse mode that holds only while a key is
    /// held.
    /// </summary>
    public class InkCanvasExt : InkCanvas
    {
        /// <summary>
        /// The editing mode in force before StartMouseMode; null when no mouse mode is running.
        /// </summary>
        private InkCanvasEditingMode? modeBeforeMouseMode = null;

        public InkCanvasExt()
        {
            // An InkCanvas is white by default, which would hide the desktop.
            Background = new SolidColorBrush(Colors.Transparent);
        }

        public void StartMouseMode(InkCanvasEditingMode mode)
        {
            if (modeBeforeMouseMode == null)
                modeBeforeMouseMode = EditingMode;
            EditingMode = mode;
        }

        /// <summary>
        /// Ends the mouse mode; with restorePreviousMode the mode in force before it comes back,
        /// otherwise the mouse mode stays.
        /// </summary>
        public void EndMouseMode(bool restorePreviousMode)
        {
            if (modeBeforeMouseMode == null)
                return;
            if (restorePreviousMode)
                EditingMode = modeBeforeMouseMode.Value;
            modeBeforeMouseMode = null;
        }
    }
}
