namespace Fenbera.Applications.DrawAnywhere.Widgets
{
    /// <summary>
    /// Base class for the widgets that show text.
    /// </summary>
    public class TextBase : Widget
    {
    }
}
