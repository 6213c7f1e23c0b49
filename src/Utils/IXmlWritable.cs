namespace Fenbera.Applications.DrawAnywhere.Utils
{
    /// <summary>
    /// An object that XmlSerializationHelper reads from and writes to its own file.
    /// </summary>
    public interface IXmlWritable
    {
        string XMLFilePath { get; set; }
    }
}
