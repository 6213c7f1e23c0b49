using System.Collections.Generic;
using System.Linq;
namespace Fenbera.Applications.DrawAnywhere
{
    public static class EnumerableExtension
    {
        /// <summary>
        /// True when the collection holds the given item and no other.
        /// </summary>
        public static bool IsOnlyItem<T>(this IEnumerable<T> items, T item)
        {
            return items.Count() == 1 && items.Contains(item);
        }
    }
}
