using System;

namespace Sudoku.Logic
{
    /// <summary>
    /// A generated puzzle kept with the solver's stats for it.
    /// </summary>
    internal class Rated
    {
        public Int32[] Data { get; private set; }
        public Grid.SolverStats Stats { get; private set; }

        public Rated(Grid grid)
        {
            Data = grid;
            // The stats are cloned so they stay with this puzzle while the grid goes on changing.
            Stats = grid.Stats.Clone();
        }
    }
}
