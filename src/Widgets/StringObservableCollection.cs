using System.Collections.ObjectModel;
namespace Fenbera.Applications.DrawAnywhere.Widgets
{
    /// <summary>
    /// The texts of a Matrix's cells, written and read by XmlSerializer.
    /// </summary>
    public class StringObservableCollection : ObservableCollection<string>
    {
    }
}
