/*
 * Reorders an observable collection in place to match a key-sorted copy, moving items one by one
 * so bound views see moves instead of a reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace WoteverCommon.Extensions
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Sorts in place with Move (stable), so bound lists follow without being rebuilt.
        /// </summary>
        public static void SortObservable<T, K>(this ObservableCollection<T> collection, Func<T, K> key)
        {
            var sorted = collection.OrderBy(key).ToList();
            for (var i = 0; i < sorted.Count; i++)
            {
                var from = i;
                // Slots before i already hold their sorted items, so the search starts at i and
                // finds sorted[i] among the remaining ones.
                while (!EqualityComparer<T>.Default.Equals(collection[from], sorted[i]))
                    from++;
                if (from != i)
                    collection.Move(from, i);
            }
        }
    }
}
