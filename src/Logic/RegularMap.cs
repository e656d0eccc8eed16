/*
 * Numbers the cells of an S×S board 0 to S²−1 in row-major order, with subgrids of side √S, and
 * converts between offsets and row, column and subgrid positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sudoku.Helpers;

namespace Sudoku.Logic
{
    /// <summary>
    /// A regular N²×N² map.
    /// </summary>
    public class RegularMap : ISudokuMap
    {              
        /// <summary>
        /// S is the side, H the subgrid side, T the cell count and X the cells in one band of
        /// subgrids, e.g. 9, 3, 81 and 27; the square root is truncated, so only perfect-square
        /// sides give whole subgrids.
        /// </summary>
        private readonly int S;
        private readonly int H;
        private readonly int T;
        private readonly int X;

        private readonly int _VMin;
        private readonly int _VMax;

        public RegularMap(int gridSide = 9)
        {
            S = gridSide;
            H = (int)Math.Sqrt(S);
            T = S * S;
            X = H * S;

            _VMin = 1;
            _VMax = S;
        }

        public IEnumerable<Location> Locations
        {
            get
            {
                for (int i = 0; i < T; i++)
                    yield return new Location(this, i);
            }
        }

        public int Length { get { return S; } }

        public int Size { get { return T; } }

        public int Vmin { get { return _VMin; } }

        public int Vmax { get { return _VMax; } }

        public IEnumerable<int> Elements
        {
            get
            {
                for (int i = _VMin; i <= _VMax; i++)
                    yield return i;
            }
        }

        public int GetOffset(int x, int y)
        {
            return y*S + x;
        }

        public Location Row(int n, int i)
        {
            return new Location(this, i, n);
        }

        public Location Column(int n, int i)
        {
            return new Location(this, n, i);
        }

        public Location Subgrid(int n, int i)
        {
            // Band n/H times X, plus row i/H inside the block times S, plus block column n%H times
            // H, plus i%H; for example, n=4 and i=5 give 27+9+3+2 = 41.
            return new Location(this, n / H * X + i / H * S + n % H * H + i % H);
        }

        public int RowIndex(Location location)
        {
            return location.Offset / S;
        }

        public int ColumnIndex(Location location)
        {
            return location.Offset % S;
        }

        public int SubgridIndex(Location location)
        {
            // Inverse of Subgrid: offset 41 gives 5/3 + 3·(4/3) = 4 here, and SubgridOffset gives
            // 4%3·3 + 5%3 = 5.
            return (location.Offset % S) / H + H * (location.Offset / S / H);
        }

        public int SubgridOffset(Location location)
        {
            return (location.Offset / S) % H * H + location.Offset % S % H;
        }

        /// <summary>
        /// Order a given subgrid by rows.
        /// </summary>
        public IEnumerable<IEnumerable<Location>> SubgridRows(IEnumerable<Location> subgrid)
        {
            // The subgrid must be non-empty, because Min throws on an empty sequence; it is
            // enumerated again for each group.
            IEnumerable<int> ys = subgrid.Select(i => i.Y);
            int ymin = ys.Min();
            int ymax = ys.Max();

            for (int y = ymin; y <= ymax; y++)
            {
                // Copies the loop variable because each group is filtered lazily, and a lambda
                // that captured y itself would see its final value.
                int row = y;
                yield return subgrid.Where(i => i.Y == row);
            }
        }

        /// <summary>
        /// Order a given subgrid by columns.
        /// </summary>
        public IEnumerable<IEnumerable<Location>> SubgridColumns(IEnumerable<Location> subgrid)
        {
            IEnumerable<int> xs = subgrid.Select(i => i.X);
            int xmin = xs.Min();
            int xmax = xs.Max();

            for (int x = xmin; x <= xmax; x++)
            {
                int column = x;
                yield return subgrid.Where(i => i.X == column);
            }
        }
    }
}
