/*
 * Writes and reads a stroke's drawing attributes and stylus points as XML. Numbers and booleans go
 * through XmlConvert's culture-independent form, so the writer's output reads back the same on any
 * locale. The reader expects exactly the element layout the writer produces.
 */
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace Fenbera.Applications.DrawAnywhere.Utils
{
    /// <summary>
    /// Writes a stroke as one Stroke element: its drawing attributes as attributes and each stylus
    /// point as a Point element.
    /// </summary>
    public static class StrokeXmlSerialization
    {
        public static void WriteStrokeXml(XmlWriter writer, Stroke stroke)
        {
            DrawingAttributes attributes = stroke.DrawingAttributes;
            writer.WriteStartElement("Stroke");
            // Color.ToString gives the #AARRGGBB form that ColorConverter parses back when
            // reading.
            writer.WriteAttributeString("Color", attributes.Color.ToString());
            writer.WriteAttributeString("Width", XmlConvert.ToString(attributes.Width));
            writer.WriteAttributeString("Height", XmlConvert.ToString(attributes.Height));
            writer.WriteAttributeString("FitToCurve", XmlConvert.ToString(attributes.FitToCurve));
            writer.WriteAttributeString("IsHighlighter", XmlConvert.ToString(attributes.IsHighlighter));
            foreach (StylusPoint point in stroke.StylusPoints)
            {
                writer.WriteStartElement("Point");
                writer.WriteAttributeString("X", XmlConvert.ToString(point.X));
                writer.WriteAttributeString("Y", XmlConvert.ToString(point.Y));
                // Only X, Y and pressure are written, so any other stylus point properties are not
                // kept.
                writer.WriteAttributeString("Pressure", XmlConvert.ToString(point.PressureFactor));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the Stroke element the reader stands on, and leaves the reader after its end tag.
        /// </summary>
        public static Stroke ReadStrokeXml(XmlReader reader)
        {
            // The attributes are read while the reader is still on the Stroke start tag, because
            // GetAttribute only sees the current element. If an attribute is missing, the
            // conversion throws.
            DrawingAttributes attributes = new DrawingAttributes
            {
                Color = (Color)ColorConverter.ConvertFromString(reader.GetAttribute("Color")),
                Width = XmlConvert.ToDouble(reader.GetAttribute("Width")),
                Height = XmlConvert.ToDouble(reader.GetAttribute("Height")),
                FitToCurve = XmlConvert.ToBoolean(reader.GetAttribute("FitToCurve")),
                IsHighlighter = XmlConvert.ToBoolean(reader.GetAttribute("IsHighlighter"))
            };
            StylusPointCollection points = new StylusPointCollection();
            // IsEmptyElement has to be read before ReadStartElement. A self-closing Stroke has no
            // end tag, so calling ReadEndElement on it would fail.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement("Stroke");
            if (!isEmpty)
            {
                // MoveToContent skips whitespace and comments. The loop stops at the first node
                // that is not a Point element, which is normally the Stroke end tag.
                while (reader.MoveToContent() == XmlNodeType.Element && reader.Name == "Point")
                {
                    points.Add(new StylusPoint(
                        XmlConvert.ToDouble(reader.GetAttribute("X")),
                        XmlConvert.ToDouble(reader.GetAttribute("Y")),
                        XmlConvert.ToSingle(reader.GetAttribute("Pressure"))));
                    // Skip moves past the whole Point element, including any children, to the next
                    // node.
                    reader.Skip();
                }
                reader.ReadEndElement();
            }
            // A Stroke element with no points gives an empty collection, and the Stroke
            // constructor throws on that.
            return new Stroke(points, attributes);
        }
    }
}
