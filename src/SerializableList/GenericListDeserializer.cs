using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
namespace SerializableList
{
    public class GenericListDeSerializer<T>
    {
        /// <summary>
        /// Static, so one cache per closed type T is shared by all instances and keyed by type
        /// name.
        /// </summary>
        private static Dictionary<string, XmlSerializer> serializers = new Dictionary<string, XmlSerializer>();

        public GenericListDeSerializer()
        {
        }

        public void Deserialize(XmlReader inputStream, List<T> interfaceList)
        {
            // The loop stops once the reader climbs back to this depth, i.e. at the list's end
            // tag.
            int depth = inputStream.Depth; // Remember the depth of this item
            if (inputStream.IsEmptyElement) // This is an empty list - nothing to do
                return;

            inputStream.Read(); // Read past the list element

            // Read until we find the end of the list
            while (inputStream.Depth > depth)
            {
                // Determine the type of element we're reading
                string typeName = inputStream.Name;
                // An AssemblyQualifiedName attribute names the item type explicitly. Otherwise the
                // name is built by putting the element name in place of the list type's name
                // within the list's assembly-qualified name.
                if (inputStream.GetAttribute("AssemblyQualifiedName") != null)
                {
                    typeName = inputStream.GetAttribute("AssemblyQualifiedName");
                }
                else
                {
                    typeName = interfaceList.GetType().AssemblyQualifiedName.Replace(interfaceList.GetType().Name + ",", inputStream.Name + ",");

                }


                // Get the serializer for the type we're reading
                XmlSerializer serializer = GetSerializerByTypeName(typeName);
                // Deserialize into the list
                interfaceList.Add((T)serializer.Deserialize(inputStream));
                // If the Deserializer didn't move us along, we need to read past this element.
                if (inputStream.NodeType==XmlNodeType.EndElement) inputStream.Read();

            }
        }

        private XmlSerializer GetSerializerByTypeName(string typeName)
        {
            XmlSerializer serializer = null;

            if (serializers.ContainsKey(typeName))
            {
                serializer = serializers[typeName];
            }

            if (serializer == null)
            {
                Type type = Type.GetType(typeName);
                // A resolved type that T cannot accept is rejected before a serializer is created
                // or cached.
                if (type != null && !typeof(T).IsAssignableFrom(type))
                    throw new InvalidOperationException(string.Format("Type {0} is not assignable to {1}.", typeName, typeof(T).FullName));
                serializer = new XmlSerializer(type);
                serializers.Add(typeName, serializer);
            }
            return serializer;
        }
    }
}
