/*
 * Presents a GridView's cells as a sequence and by index, reading them lazily from the Border
 * children of the view's root Grid so it follows the current children.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Sudoku.Logic;
using Grid = System.Windows.Controls.Grid;

namespace Sudoku.Controls
{
    public class CellViewCollection : IEnumerable<CellView>
    {
        private readonly Grid Grid;

        /// <summary>
        /// ElementAt walks from the first child, so the n-th Border must hold the cell at offset n;
        /// offset 40, for example, is the 41st Border.
        /// </summary>
        public CellView this[Location location] { get { return Cells.ElementAt(location.Offset); } }
        public CellView this[int location] { get { return Cells.ElementAt(location); } }

        public GridView View { get; }

        private readonly IEnumerable<CellView> Cells;

        public CellViewCollection(GridView view)
        {
            View = view;
            Grid = View.Content as Grid;

            Cells = Grid.Children.OfType<Border>().Select(e => e.Child as CellView);
        }

        public IEnumerator<CellView> GetEnumerator()
        {
            return Cells.GetEnumerator();
        }

        // The enumerator for the IEnumerable interface of CellViewCollection
        // just passes the colleciton to an actualy data structure in the class.
        IEnumerator IEnumerable.GetEnumerator()
        {
            return Cells.GetEnumerator();
        }
    }
}
