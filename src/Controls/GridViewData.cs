using System.Linq;
using Sudoku.Logic;

namespace Sudoku.Controls
{
    public class GridViewData : Grid
    {
        // View-Specific Logic: things that require human factors
        #region View-Specific Logic

        // this is a pointer (not copy) to my owner
        private readonly GridView View;

        // a class designed to encapsulate the underlying grid
        internal GridViewData(GridView view) : base(view.Topology)
        {
            // Cells are indexed by the model's locations, so the view must hold a cell for every
            // location of its Topology.
            View = view;
        }

        // load from the model (logic) to the view
        internal void LoadLogical()
        {
            foreach (Location location in Map.Locations)
                LoadLogical(location);
        }

        internal void LoadLogical(Location location)
        {
            View.Cells[location].Value = this[location];
        }

        // load from the view to the model (logic)
        internal void LoadVisual()
        {
            foreach (Location location in Map.Locations)
                LoadVisual(location);
        }

        internal void LoadVisual(Location location)
        {
            this[location] = View.Cells[location].Value;
        }

        // call this to copy the notions of fixed and non-fixed into the cells
        internal void ApplyMask()
        {
            // Reads the model, so load the puzzle first; any value above zero becomes Fixed, and
            // zero or less becomes Clear.
            foreach (var location in Map.Locations)
                View.Cells[location].State = (this[location] > 0) ? CellView.States.Fixed : CellView.States.Clear; // clear the invalids
        }

        #endregion View-Specific Logic
    }
}
