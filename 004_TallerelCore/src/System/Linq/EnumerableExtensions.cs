using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Linq
{
    /// <summary>
    /// Sequence helpers. <see cref="DistinctBy{TSource,TKey}(IEnumerable{TSource},Func{TSource,TKey})"/> stands in for the
    /// method that .NET 6 added to <see cref="Enumerable"/>; on such a framework the two would clash.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>Runs <paramref name="action"/> for each element, in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (action == null) throw new ArgumentNullException(nameof(action));

            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>A read-only copy of the sequence.</summary>
        public static ReadOnlyCollection<T> ToReadOnly<T>(this IEnumerable<T> source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            // ToList takes the copy here, so later changes to the source do not show in the
            // result.
            return new ReadOnlyCollection<T>(source.ToList());
        }

        /// <summary>A sequence holding just <paramref name="item"/>.</summary>
        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            // Nothing runs until the result is enumerated. A null item gives a sequence holding
            // one null.
            yield return item;
        }

        /// <summary>The first element of each group of elements with equal keys, in order.</summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));
            // The checks sit outside the iterator so that they throw at the call, not at the first
            // enumeration.
            return DistinctByIterator(source, keySelector);
        }

        private static IEnumerable<TSource> DistinctByIterator<TSource, TKey>(IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // Uses the key type's default equality. A null key counts once like any other key,
            // because HashSet accepts one null.
            var seen = new HashSet<TKey>();
            foreach (var item in source)
            {
                if (seen.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }
    }
}
