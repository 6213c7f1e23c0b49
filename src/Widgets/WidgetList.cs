using System.Collections.Generic;
using System.Xml;
namespace Fenbera.Applications.DrawAnywhere.Widgets
{
    /// <summary>
    /// Non-generic, and in the widgets' namespace, so that GenericListDeSerializer finds each
    /// widget type from its element name.
    /// </summary>
    public class WidgetList : List<Widget>
    {
        /// <summary>
        /// Reads the widgets of the list element the reader stands on, and leaves the reader after
        /// its end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            new SerializableList.GenericListDeSerializer<Widget>().Deserialize(reader, this);
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (Widget widget in this)
            {
                writer.WriteStartElement(widget.GetType().Name);
                widget.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
