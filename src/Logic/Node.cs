using System;

namespace Sudoku.Logic
{
    /// <summary>
    /// A blank location and the candidates the solver branches on there.
    /// </summary>
    public struct Node
    {
        public Location Location { get; private set; }
        /// <summary>
        /// The array is kept, not copied, so later changes by the caller show here.
        /// </summary>
        public Int32[] Candidates { get; private set; }

        public Node(Location location, Int32[] candidates)
        {
            Location = location;
            Candidates = candidates;
        }
    }
}
