using System;
namespace Fenbera.Applications.DrawAnywhere.Widgets
{
    /// <summary>
    /// Names a dependency property of the widget class that is saved with the widget and read
    /// back; subclasses inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class WidgetValuePropertyAttribute : Attribute
    {
        public WidgetValuePropertyAttribute(string dependencyPropertyName)
        {
            DependencyPropertyName = dependencyPropertyName;
        }

        public string DependencyPropertyName { get; private set; }

        public string Category { get; set; }
    }
}
