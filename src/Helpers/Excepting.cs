using System.Collections.Generic;
using System.Linq;

namespace Sudoku.Helpers
{
    public static class Excepting
    {
        // Gives all items but the one given.
        public static IEnumerable<T> Except<T>(this IEnumerable<T> items, T item)
        {
            // Removes every equal item, not only the first, using default equality.
            return items.Where(e => !EqualityComparer<T>.Default.Equals(e, item));
        }
    }
}
