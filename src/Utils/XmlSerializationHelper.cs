/*
 * Loads and saves objects as XML files with XmlSerializer. For IXmlWritable results, Read records
 * the path they came from. The overloads that take only an IXmlWritable object can then reload it
 * or write it back to that same file.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace Fenbera.Applications.DrawAnywhere.Utils
{
    public static class XmlSerializationHelper
    {
        public static T Read<T>(string XMLFilePath, XmlAttributeOverrides xmlAttributeOverrides) where T : new()
        {
            try
            {
                // FileMode.Open needs an existing file.
                using (FileStream readFileStream = File.Open(XMLFilePath, FileMode.Open))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(T), xmlAttributeOverrides);
                    try
                    {
                        T returnObject = (T)xmlSerializer.Deserialize(readFileStream);
                        // Storing the path lets Write(T) and Read(T) work later without a path.
                        if (returnObject is IXmlWritable) ((IXmlWritable)returnObject).XMLFilePath = XMLFilePath;
                        return returnObject;
                    }
                    catch (System.InvalidOperationException)
                    {
                        throw;
                    }
                }
            }
            catch (FileNotFoundException) { }
            // Reached only when the file is missing, so a missing file surfaces as
            // FormatException, while malformed XML rethrows the serializer's
            // InvalidOperationException.
            throw new FormatException("Given XML File is not in right format");
        }

        public static T Read<T>(string XMLFilePath) where T : new()
        {
            return Read<T>(XMLFilePath, new XmlAttributeOverrides());
        }
        public static T Read<T>(T readObject) where T : IXmlWritable, new()
        {
            return Read<T>(readObject.XMLFilePath, new XmlAttributeOverrides());
        }

        private static void Write<T>(T serializedObject, string XMLFilePath, XmlAttributeOverrides xmlAttributeOverrides) where T : new()
        {
            // A null or empty path is rejected before any directory or file is touched.
            if (String.IsNullOrEmpty(XMLFilePath)) throw new IOException(string.Format("Write file location {0} is not correct...", XMLFilePath));
            string directory = Path.GetDirectoryName(XMLFilePath);
            // Creates missing parent folders; a bare file name has no directory part and skips
            // this.
            if (!String.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            // FileMode.Create makes a new file or overwrites an existing one.
            using (FileStream writeFileStream = File.Open(XMLFilePath, FileMode.Create))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T), xmlAttributeOverrides);
                try
                {
                    xmlSerializer.Serialize(writeFileStream, serializedObject);
                }
                catch (InvalidOperationException)
                {
                    // Serialization failures reach callers as IOException naming the target path.
                    throw new IOException(string.Format("There was an error during serialization of data to file in location {0}. Settings was not saved.", XMLFilePath));
                }
            }
        }

        public static void Write<T>(T serializedObject, string XMLFilePath) where T : new()
        {
            Write<T>(serializedObject, XMLFilePath, null);
        }

        /// <summary>
        /// Writes to the object's own XMLFilePath, such as the one Read stored.
        /// </summary>
        public static void Write<T>(T serializedObject) where T : IXmlWritable, new()
        {
            Write<T>(serializedObject, serializedObject.XMLFilePath, null);
        }
    }
}
