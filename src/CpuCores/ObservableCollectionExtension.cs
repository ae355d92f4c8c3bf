using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CpuCores
{
    public static class ObservableCollectionExtension
    {
        /// <summary>
        /// Sorts in place with Remove/Insert moves, so bound views see individual moves instead of
        /// a full reset.
        /// </summary>
        public static void Sort<T>(this ObservableCollection<T> observable)
      where T : IEquatable<T>, IComparable<T>
        {
            List<T> sorted = observable.OrderBy(x => x).ToList();

            for (int i = 0; i < sorted.Count; )
            {
                // i only advances once the slot holds the right item; with duplicate items IndexOf
                // returns the first match, which can keep this loop from finishing.
                if (!observable[i].Equals(sorted[i]))
                {
                    var old = observable[i];
                    observable.RemoveAt(i);
                    observable.Insert(sorted.IndexOf(old), old);
                }
                else
                {
                    i++;
                }
            }
        }
    }
}
