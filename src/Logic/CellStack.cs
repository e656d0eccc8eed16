/*
 * Keeps a stack of cells taken off a grid, each with the grid's value at that moment, so Return
 * can hand the newest back first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sudoku.Logic
{
    /// <summary>
    /// Remembers the cells taken off a grid, so the newest can be given back.
    /// </summary>
    internal class CellStack
    {
        private readonly Grid _Grid;
        private readonly Stack<Cell> _Taken = new Stack<Cell>();

        public CellStack(Grid grid)
        {
            _Grid = grid;
        }

        // a random location that holds a value
        public Location RandomNonZero()
        {
            var clues = _Grid.Clues.ToArray();

            return clues[Random.Shared.Next(clues.Length)];
        }

        /// <summary>
        /// This is lazy, so cells are pushed only as the result is enumerated; repeated picks are
        /// skipped, so pick must produce at least n distinct locations or the loop never ends.
        /// </summary>
        public IEnumerable<Location> Take(Int32 n, Func<Location> pick)
        {
            var picked = new HashSet<Location>();

            while (picked.Count < n)
            {
                var location = pick();

                if (picked.Add(location))
                {
                    _Taken.Push(new Cell(location, _Grid[location]));

                    yield return location;
                }
            }
        }

        public IEnumerable<Cell> Return(Int32 n)
        {
            var result = new List<Cell>();

            // Stops early when the stack empties, so fewer than n cells may come back.
            while (result.Count < n && _Taken.Count > 0)
            {
                result.Add(_Taken.Pop());
            }

            return result;
        }
    }
}
