/*
 * Locations are offsets bound to an ISudokuMap, which turns them into column, row and subgrid
 * indexes and back; the static helpers list a group's locations lazily from the map, and the
 * instance properties build on them to give peers and related cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sudoku.Logic
{
    /// <summary>
    /// A cell's place on a map: its offset, and the rows, columns and subgrids it belongs to.
    /// </summary>
    public struct Location : IEquatable<Location>
    {
        private readonly ISudokuMap _Map;
        private readonly Int32 _Offset;

        public Location(ISudokuMap map, Int32 offset)
        {
            _Map = map;
            _Offset = offset;
        }

        /// <summary>
        /// Converts x, y to an offset through the map, so both constructors store the same form.
        /// </summary>
        public Location(ISudokuMap map, Int32 x, Int32 y) : this(map, map.GetOffset(x, y))
        {
        }

        public Int32 Offset { get { return _Offset; } }

        public Int32 X { get { return _Map.ColumnIndex(this); } }

        public Int32 Y { get { return _Map.RowIndex(this); } }

        public Int32 SubgridIndex { get { return _Map.SubgridIndex(this); } }

        public IEnumerable<Location> Row { get { return GetRow(_Map, Y); } }

        public IEnumerable<Location> Column { get { return GetColumn(_Map, X); } }

        public IEnumerable<Location> Subgrid { get { return GetSubgrid(_Map, SubgridIndex); } }

        public IEnumerable<Location> RowRelated { get { return Others(Row); } }

        public IEnumerable<Location> ColumnRelated { get { return Others(Column); } }

        public IEnumerable<Location> SubgridRelated { get { return Others(Subgrid); } }

        // the row and column, then the rest of the subgrid: each related location once
        public IEnumerable<Location> Related
        {
            get
            {
                // X and Y are copied to locals because a lambda inside a struct member cannot
                // capture this. In a 9-by-9 grid this gives 8 row cells, 8 column cells and 4
                // remaining subgrid cells, 20 in all.
                Int32 x = X, y = Y;

                return RowRelated.Concat(ColumnRelated).Concat(Subgrid.Where(l => l.X != x && l.Y != y));
            }
        }

        public static IEnumerable<Location> GetRow(ISudokuMap map, Int32 n)
        {
            for (Int32 i = 0; i < map.Length; i++)
            {
                yield return map.Row(n, i);
            }
        }

        public static IEnumerable<Location> GetColumn(ISudokuMap map, Int32 n)
        {
            for (Int32 i = 0; i < map.Length; i++)
            {
                yield return map.Column(n, i);
            }
        }

        public static IEnumerable<Location> GetSubgrid(ISudokuMap map, Int32 n)
        {
            for (Int32 i = 0; i < map.Length; i++)
            {
                yield return map.Subgrid(n, i);
            }
        }

        public static IEnumerable<IEnumerable<Location>> GetSubgrids(ISudokuMap map)
        {
            for (Int32 n = 0; n < map.Length; n++)
            {
                yield return GetSubgrid(map, n);
            }
        }

        /// <summary>
        /// Lets a Location stand in wherever an Int32 offset is expected, such as an array index.
        /// </summary>
        public static implicit operator Int32(Location location)
        {
            return location._Offset;
        }

        public Boolean Equals(Location other)
        {
            // The map is compared by reference, so equal offsets on different map objects are not
            // equal.
            return _Offset == other._Offset && _Map == other._Map;
        }

        public override Boolean Equals(Object obj)
        {
            return obj is Location other && Equals(other);
        }

        public override Int32 GetHashCode()
        {
            // Only the offset is hashed; equal locations always share it, so this agrees with
            // Equals.
            return _Offset;
        }

        private IEnumerable<Location> Others(IEnumerable<Location> group)
        {
            // Copied to a local for the same reason as in Related: lambdas in struct members
            // cannot capture this.
            var offset = _Offset;

            return group.Where(l => l._Offset != offset);
        }
    }
}
