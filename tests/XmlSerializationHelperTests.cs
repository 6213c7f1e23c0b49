/*
 * Tests XmlSerializationHelper's write-then-read round trip of an IXmlWritable document, and its
 * exceptions for a missing file and an empty path. Each test instance gets its own random
 * temporary directory, which Dispose deletes with its contents.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Fenbera.Applications.DrawAnywhere.Utils;
using Xunit;

namespace DrawAnywhere.Tests
{
    /// <summary>
    /// A document that keeps its own file, as Layer does.
    /// </summary>
    public class Note : IXmlWritable
    {
        public string Text;

        /// <summary>
        /// The path is not serialized, so the read must set it from the file it loaded.
        /// </summary>
        [XmlIgnore]
        public string XMLFilePath { get; set; }
    }

    public class XmlSerializationHelperTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
        }

        [Fact]
        public void AWrittenDocumentIsReadBackWithItsPath()
        {
            // The saved subfolder is never created here, so the round trip passes only if Write
            // creates it.
            string path = Path.Combine(directory, "saved", "note.xmlda");
            XmlSerializationHelper.Write(new Note { Text = "arrow", XMLFilePath = path });

            Note note = XmlSerializationHelper.Read<Note>(path);

            Assert.Equal("arrow", note.Text);
            Assert.Equal(path, note.XMLFilePath);
        }

        [Fact]
        public void AMissingFileIsUnreadable()
        {
            Directory.CreateDirectory(directory);
            // A missing file is expected to throw FormatException.
            Assert.Throws<FormatException>(() => XmlSerializationHelper.Read<Note>(Path.Combine(directory, "gone.xmlda")));
        }

        [Fact]
        public void AnEmptyPathCannotBeWritten()
        {
            // An empty XMLFilePath is expected to throw IOException.
            Assert.Throws<IOException>(() => XmlSerializationHelper.Write(new Note { Text = "arrow", XMLFilePath = "" }));
        }
    }
}
