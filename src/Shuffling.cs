/*
 * Shuffles a copied array in place, so the source stays untouched and the order is fixed when
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sudoku
{
    public static class Shuffling
    {
        // Gives the items in random order.
        public static IEnumerable<T> Shuffled<T>(this IEnumerable<T> items)
        {
            var result = items.ToArray();
            Random.Shared.Shuffle(result);
            return result;
        }
    }
}
