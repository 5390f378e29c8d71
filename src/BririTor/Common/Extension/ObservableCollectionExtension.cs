using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BririTor.Common.Extension
{
    public static class ObservableCollectionExtension
    {
        /// <summary>
        /// Refills the collection in place with the items of source, so bindings to it stay.
        /// </summary>
        public static void Copy<T>(this ObservableCollection<T> collection, IEnumerable<T> source)
        {
            collection.Clear();
            foreach (T item in source)
            {
                collection.Add(item);
            }
        }
    }
}
