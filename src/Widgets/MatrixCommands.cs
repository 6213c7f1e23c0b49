using System.Windows.Input;

namespace Fenbera.Applications.DrawAnywhere.Widgets
{
    public static class MatrixCommands
    {
        /// <summary>
        /// Routed commands bound in the Matrix constructor; no key gestures are attached here.
        /// </summary>
        public static RoutedCommand ShowSizeChooser = new RoutedCommand();
        public static RoutedCommand HideSizeChooser = new RoutedCommand();
    }
}
