/*
 * Tests GenericListDeSerializer on a small Shape hierarchy. An item's type comes from its element
 * name or from an AssemblyQualifiedName attribute, a type the list cannot hold throws, and an
 * empty list gives no items. Each test places the reader on a ShapeList inside a Layer wrapper, so
 * the reader's position after the list can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SerializableList;
using Xunit;

namespace DrawAnywhere.Tests
{
    public class Shape { public int Size; }
    public class Circle : Shape { }
    public class Square : Shape { }
    /// <summary>
    /// Not a Shape, so the tests use it to trigger the refusal.
    /// </summary>
    public class Label { }
    /// <summary>
    /// Non-generic, as WidgetList is, so that item types are found beside it.
    /// </summary>
    public class ShapeList : List<Shape> { }

    public class GenericListDeSerializerTests
    {
        /// <summary>
        /// The deserializer fills the list it is given, and this helper returns that list.
        /// </summary>
        private static ShapeList deserialize(XmlReader reader)
        {
            ShapeList list = new ShapeList();
            new GenericListDeSerializer<Shape>().Deserialize(reader, list);
            return list;
        }

        private static XmlReader readerOnList(string xml)
        {
            XmlReader reader = XmlReader.Create(new StringReader(xml));
            // ReadToDescendant leaves the reader on the ShapeList start tag, where Deserialize
            // begins.
            reader.ReadToDescendant("ShapeList");
            return reader;
        }

        [Fact]
        public void ItemTypesAreFoundFromTheElementNamesAndTheReaderLeavesTheList()
        {
            XmlReader reader = readerOnList("<Layer><ShapeList><Circle><Size>2</Size></Circle><Square><Size>3</Size></Square></ShapeList></Layer>");

            ShapeList list = deserialize(reader);

            Assert.IsType<Circle>(list[0]);
            Assert.Equal(2, list[0].Size);
            Assert.IsType<Square>(list[1]);
            Assert.Equal(3, list[1].Size);
            // The caller's next ReadEndElement closes the element around the list.
            Assert.Equal(XmlNodeType.EndElement, reader.NodeType);
            Assert.Equal("Layer", reader.Name);
        }

        [Fact]
        public void AnAssemblyQualifiedNameAttributeNamesATypeOutsideTheListsNamespace()
        {
            // Triangle sits in a different namespace from ShapeList, so the attribute carries its
            // full assembly-qualified name.
            string name = typeof(Other.Triangle).AssemblyQualifiedName;
            XmlReader reader = readerOnList("<Layer><ShapeList><Triangle AssemblyQualifiedName=\"" + name + "\"><Size>4</Size></Triangle></ShapeList></Layer>");

            ShapeList list = deserialize(reader);

            Assert.IsType<Other.Triangle>(Assert.Single(list));
            Assert.Equal(4, list[0].Size);
        }

        [Fact]
        public void ATypeTheListCannotHoldIsRefused()
        {
            XmlReader reader = readerOnList("<Layer><ShapeList><Label /></ShapeList></Layer>");

            // Label cannot go into a list of Shape, so the read must throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => deserialize(reader));
        }

        [Fact]
        public void AnEmptyListReadsNoItem()
        {
            XmlReader reader = readerOnList("<Layer><ShapeList /></Layer>");

            // A self-closing ShapeList must give an empty list without throwing.
            Assert.Empty(deserialize(reader));
        }
    }
}

namespace DrawAnywhere.Tests.Other
{
    /// <summary>
    /// Kept in its own namespace so that only the AssemblyQualifiedName attribute can name it.
    /// </summary>
    public class Triangle : DrawAnywhere.Tests.Shape { }
}
