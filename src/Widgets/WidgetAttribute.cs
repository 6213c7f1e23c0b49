using System;
namespace Fenbera.Applications.DrawAnywhere.Widgets
{
    /// <summary>
    /// The name and description a user sees for a widget that can be placed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class WidgetAttribute : Attribute
    {
        public WidgetAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Description { get; set; }
    }
}
