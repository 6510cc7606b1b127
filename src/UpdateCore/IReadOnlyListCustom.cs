/*
 * Lets subclasses supply only an indexer and Count. Enumeration copies every element into a new
 * List first, so it walks a snapshot taken when GetEnumerator is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static UpdaterCsCore.Utility;

namespace UpdateCore
{
    public abstract class IReadOnlyListCustom<T> : IReadOnlyList<T>
    {
        public abstract T this[int index] { get; }
        public abstract int Count { get; }
        public virtual IEnumerator<T> GetEnumerator()
        {
            var result = new List<T>(this.Count);
            // A List created with a positive capacity has exactly that Capacity, and nothing is
            // added before this loop, so the bound equals Count.
            for (int i = 0; i < result.Capacity; i++)
            {
                result.Add(this[i]);
            }
            return result.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
