using System.Collections.Generic;
using System.Linq;

namespace JalneNix
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Pairs each item with its position: (a, 0), (b, 1), ...
        /// </summary>
        public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> source)
        {
            return source.Select((item, index) => (item, index));
        }
    }
}
