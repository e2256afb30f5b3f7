/*
 * Adds predicate-based removal to ObservableCollection, either removing every match or only the
 * first one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lanrinex.Support
{
    public static class ObservableCollectionExtensions
    {   
        public static void RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> condition)
        {
            // Walks backwards so that removing an index does not shift items not yet tested. Each
            // removal raises its own change event.
            for (var i = collection.Count - 1; i >= 0; i--)
            {
                if (condition(collection[i]))
                {
                    collection.RemoveAt(i);
                }
            }
        }


        public static void Remove<T>(this ObservableCollection<T> collection, Func<T, bool> condition)
        {
            // Removes only the first item that matches. Later matches stay.
            var itemToRemove = collection.FirstOrDefault(condition);

            if(itemToRemove != null)
            {
                collection.Remove(itemToRemove);
            }
        }
    }
}
