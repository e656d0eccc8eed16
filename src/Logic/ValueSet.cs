/*
 * Counts, per value, how many more may be placed; Take spends one and Count tracks the total, and
 * enumeration reports every value, even those at zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Sudoku.Logic
{
    /// <summary>
    /// How many of each value 1..Vmax are left to place.
    /// </summary>
    public class ValueSet : IEnumerable<KeyValuePair<Int32, Int32>>
    {
        public enum Default
        {
            Empty,
            Full
        }

        private readonly Int32[] _Left;

        public Int32 Count { get; private set; }

        public ValueSet(Int32 vmax, Default fill)
        {
            // Index 0 is left unused so each value is its own index; Full gives each value vmax,
            // so vmax 9 starts Count at 81.
            _Left = new Int32[vmax + 1];

            for (Int32 v = 1; v <= vmax; v++)
            {
                _Left[v] = fill == Default.Full ? vmax : 0;
                Count += _Left[v];
            }
        }

        // takes one of the value, if any is left
        public Boolean Take(Int32 value)
        {
            // Values outside 1..vmax and exhausted values are refused without changing anything.
            if (value < 1 || value >= _Left.Length || _Left[value] < 1)
            {
                return false;
            }

            _Left[value]--;
            Count--;

            return true;
        }

        public IEnumerator<KeyValuePair<Int32, Int32>> GetEnumerator()
        {
            for (Int32 v = 1; v < _Left.Length; v++)
            {
                yield return new KeyValuePair<Int32, Int32>(v, _Left[v]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
