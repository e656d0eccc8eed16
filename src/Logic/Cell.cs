using System;

namespace Sudoku.Logic
{
    /// <summary>
    /// A value at a location.
    /// </summary>
    public struct Cell
    {
        public Location Location { get; private set; }
        public Int32 Value { get; private set; }

        /// <summary>
        /// Value is a copy; later changes to the grid do not reach it.
        /// </summary>
        public Cell(Location location, Int32 value)
        {
            Location = location;
            Value = value;
        }
    }
}
