/*
 * Copies any sequence into a new ObservableCollection in enumeration order, running a deferred
 * query once; a null sequence throws when the loop starts.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace BelbeVik.Common
{
    public static class ExtensionMethods
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> data)
        {
            var target = new ObservableCollection<T>();
            foreach (T item in data)
                target.Add(item);
            return target;
        }
    }
}
