using System.Collections;
using System.Collections.Generic;

namespace EvveVex
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Inserts the <paramref name="separator"/> between each item of the sequence.
        /// </summary>
        /// <returns>A modified sequence with separator.</returns>
        public static IEnumerable Sep(this IEnumerable objects, object separator)
        {
            // This flag keeps a separator from being emitted before the first item. As a result,
            // an empty sequence yields nothing and a single item yields no separator.
            bool first = true;
            // The method is an iterator, so the source is read lazily, once each time the result
            // is enumerated.
            foreach (var item in objects)
            {
                if (first)
                    first = false;
                else
                    yield return separator;

                // Every item is yielded after its separator, so n items produce n-1 separators.
                yield return item;
            }
        }
    }
}
