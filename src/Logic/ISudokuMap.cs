/*
 * Declares the geometry a Sudoku map exposes: Length, Size, value bounds Vmin and Vmax, the
 * Locations and Elements, and lookups between coordinates, offsets and row, column or subgrid
 * indices.
 */
using System.Collections.Generic;

namespace Sudoku.Logic
{
    public interface ISudokuMap
    {
        int Length { get; }
        int Size { get; }
        IEnumerable<Location> Locations { get; }
        IEnumerable<int> Elements { get; }
        int Vmin { get; }
        int Vmax { get; }
        int GetOffset(int x, int y);
        Location Row(int n, int i);
        Location Column(int n, int i);
        Location Subgrid(int n, int i);
        int RowIndex(Location location);
        int ColumnIndex(Location location);
        int SubgridIndex(Location location);
        int SubgridOffset(Location location);
    }
}
