using System;
namespace Fenbera.Applications.DrawAnywhere.Widgets
{
    /// <summary>
    /// Marks a widget property that is saved with the widget and read back.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WidgetValueAttribute : Attribute
    {
        public string Category { get; set; }
    }
}
