/*
 * Stores a Sudoku grid as one integer per cell, with 0 for a blank, and generates puzzles rated
 * for a target difficulty. Create runs GetNRandom, which calls GetRandom repeatedly: each run has
 * Fill lay a complete grid, then removes cells while Solve still finds exactly one solution, and
 * Create sorts the results by their SolverStats. Solve uses single-cell passes for Easy, adds
 * hidden singles and segment eliminations for Medium and Hard, and for Hard also branches on a
 * two-valued cell, restoring the grid on every return path. The solvers share _Candidates, which
 * GetAllCandidates must rebuild before placements begin, and all of them write their counts into
 * Stats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;

namespace Sudoku.Logic
{
    public class Grid
    {
        public enum Topology
        {
            Regular,
            Irregular
        };

        /// <summary>
        /// Members are compared by order: Solve uses Target &gt; Easy to pick the intermediate
        /// solver over the basic one and Target &lt; Hard to stop before branching, so reordering
        /// them changes how puzzles are solved.
        /// </summary>
        public enum Difficulty
        {
            Easy,
            Medium,
            Hard
        }

        /// <summary>
        /// Selects which line GetCandidates(Group, Int32) walks: the nth row, column or subgrid of
        /// the map.
        /// </summary>
        internal enum Group
        {
            Row,
            Column,
            Subgrid
        }

        /// <summary>
        /// Counts how much of each technique a solve needed. Create ranks generated puzzles by
        /// these numbers, and Fork and Join let a recursive branch count only its own work.
        /// </summary>
        public class SolverStats
        {
            public int Clues;
            public int Basic;
            public int Intermediate;
            public int Advanced;
            public int Scans;
            public int Bottlenecks;
            public int SolutionNumber;

            public SolverStats()
            {

            }

            /// <summary>
            /// Accepts only text whose first char is 'S'. Two leading chars are skipped, and the
            /// rest must split on '/' into exactly seven integers in field order, Clues through
            /// SolutionNumber. Any other shape leaves every field at zero, and a non-numeric field
            /// makes int.Parse throw.
            /// </summary>
            public SolverStats(String serialized)
            {
                if (String.IsNullOrEmpty(serialized) || serialized[0] != 'S')
                {
                    return;
                }

                String[] stats = serialized.Substring(2).Split('/');

                if (stats.Length != 7)
                {
                    return;
                }

                Clues = int.Parse(stats[0]);
                Basic = int.Parse(stats[1]);
                Intermediate = int.Parse(stats[2]);
                Advanced = int.Parse(stats[3]);
                Scans = int.Parse(stats[4]);
                Bottlenecks = int.Parse(stats[5]);
                SolutionNumber = int.Parse(stats[6]);
            }

            public SolverStats Clone()
            {
                return new SolverStats { Clues = this.Clues, Basic = this.Basic, Intermediate = this.Intermediate,
                                         Advanced = this.Advanced, Scans = this.Scans, Bottlenecks = this.Bottlenecks,
                                         SolutionNumber = this.SolutionNumber};
            }

            public void Load(SolverStats s)
            {
                Clues = s.Clues;
                Basic = s.Basic;
                Intermediate = s.Intermediate;
                Advanced = s.Advanced;
                Scans = s.Scans;
                Bottlenecks = s.Bottlenecks;
                SolutionNumber = s.SolutionNumber;
            }

            public void Clear()
            {
                Clues = Basic = Intermediate = Advanced = Scans = Bottlenecks = SolutionNumber = 0;
            }

            // copy local stats, clear shared stats
            public SolverStats Fork()
            {
                // Solve calls this before recursing. The returned copy keeps the caller's running
                // counts while this object restarts at zero, so the branch's increments start from
                // a clean slate.
                SolverStats fork = this.Clone();
                this.Clear();
                return fork;
            }

            // add local stats to global stats, copy total local to shared stats
            public void Join(SolverStats globalStats, Boolean countLocal)
            {
                // Expects the object returned by Fork as globalStats. Example: Basic was 10 before
                // Fork and the branch added 4; with countLocal true Basic ends at 14, with false
                // it is back to 10. Clues is restored but never summed.
                SolverStats local = this.Clone();
                this.Load(globalStats);

                if (countLocal == true)
                {
                    this.Basic += local.Basic;
                    this.Intermediate += local.Intermediate;
                    this.Advanced += local.Advanced;
                    this.Scans += local.Scans;
                    this.Bottlenecks += local.Bottlenecks;
                    this.SolutionNumber += local.SolutionNumber;
                }
            }
        }

        /// <summary>
        /// One value per cell, indexed by Location.Offset; 0 marks a blank, and every solver reads
        /// and writes the grid through this array.
        /// </summary>
        private readonly Int32[] _Values;
        /// <summary>
        /// Per-cell candidate sets used by the solvers. Entries stay null until Fill or
        /// GetAllCandidates sets them, and a filled cell holds an empty set.
        /// </summary>
        private readonly HashSet<Int32>[] _Candidates;

        public ISudokuMap Map { get; private set; }

        public Int32[] Values { get { return _Values; } }
        public HashSet<Int32>[] Candidates { get { return _Candidates; } }

        /// <summary>
        /// Lazy query that rereads the cells each time it is enumerated, so results follow later
        /// writes; Blanks.Count() scans the whole map.
        /// </summary>
        public IEnumerable<Location> Blanks
        {
            get
            {
                return Map.Locations.Where(e => this[e] == 0);
            }
        }

        public IEnumerable<Location> Clues
        {
            get
            {
                return Map.Locations.Where(e => this[e] != 0);
            }
        }

        public ValueSet ValuesLeft
        {
            get
            {
                var result = new ValueSet(Map.Vmax, ValueSet.Default.Full);
                
                foreach (var location in Clues)
                {
                    result.Take(this[location]);
                }

                return result;
            }
        }

        public Boolean IsComplete
        {
            get
            {
                return Blanks.Any() == false;
            }
        }

        /// <summary>
        /// Takes every cell's value, blanks included, from a full set. It gives false as soon as
        /// Take refuses a value and true only if the set ends with Count zero; Solve_Basic relies
        /// on this to tell a finished solve from a stuck one.
        /// </summary>
        public Boolean IsSolved
        {
            get
            {
                var complete = new ValueSet(Map.Vmax, ValueSet.Default.Full);

                foreach (var location in Map.Locations)
                {
                    if (complete.Take(this[location]) == false)
                    {
                        return false;
                    }
                }

                return complete.Count == 0;
            }
        }

        /// <summary>
        /// Must be set before any solver runs, since the solvers increment it; GetRandom gives each
        /// Solve call a fresh instance.
        /// </summary>
        internal SolverStats Stats { get; set; }
        /// <summary>
        /// Set by Create and read by Solve to choose how far solving goes.
        /// </summary>
        internal Difficulty Target { get; private set; }
        /// <summary>
        /// Optional. When set, GetRandom and GetNRandom stop on CancellationPending, and GetNRandom
        /// calls ReportProgress, which needs the worker to allow progress reports.
        /// </summary>
        internal BackgroundWorker BackgroundWorker { get; set; }

        private readonly Random R = new Random();

        /// <summary>
        /// Shared by every grid built without a map, so all such grids hold the same RegularMap
        /// instance.
        /// </summary>
        private static ISudokuMap DefaultMap = new RegularMap(9);

        public Grid(Topology topology)
        {
            Map = new RegularMap(9);

            _Values = new Int32[Map.Size];
            _Candidates = new HashSet<Int32>[Map.Size];
        }

        public Grid(ISudokuMap topology = null)
        {
            Map = topology ?? Grid.DefaultMap;

            _Values = new Int32[Map.Size];
            _Candidates = new HashSet<Int32>[Map.Size];
        }

        /// <summary>
        /// Keeps the caller's array rather than copying it, so writes through this grid show in
        /// data and the reverse; its length is not checked against Map.Size.
        /// </summary>
        public Grid(Int32[] data, ISudokuMap topology = null)
        {
            Map = topology ?? Grid.DefaultMap;

            _Values = data;
            _Candidates = new HashSet<Int32>[Map.Size];
        }

        public Grid(Byte[] data, ISudokuMap topology = null)
        {
            _Values = data.Select(e => (Int32)e).ToArray();
            Map = topology ?? Grid.DefaultMap;

            _Candidates = new HashSet<Int32>[Map.Size];
        }

        /// <summary>
        /// Each trimmed character becomes its code minus '0', so '0' is a blank and '1' to '9' are
        /// values; any other character gives a number outside that range.
        /// </summary>
        public Grid(String data, ISudokuMap topology = null)
        {
            Map = topology ?? Grid.DefaultMap;

            _Values = data.Trim().Select(e => e - '0').ToArray();
            _Candidates = new HashSet<Int32>[Map.Size];
        }

        public Int32 this[Int32 index]
        {
            get { return _Values[index]; }
            set { _Values[index] = value; }
        }

        public Int32 this[Location location]
        {
            get { return _Values[location.Offset]; }
            set { _Values[location.Offset] = value; }
        }

        public Int32 this[Int32 x, Int32 y]
        {
            get { return this[new Location(Map, x, y)]; }
            set { this[new Location(Map, x, y)] = value; }
        }

        /// <summary>
        /// Returns an independent copy. Solve uses this cast to snapshot the grid before it writes,
        /// then restores the snapshot with Load(Int32[]).
        /// </summary>
        public static implicit operator Int32[](Grid p)
        {
            Int32[] result = new Int32[p._Values.Length];
            Buffer.BlockCopy(p._Values, 0, result, 0, p._Values.Length * sizeof(Int32));

            return result;
        }

        /// <summary>
        /// Each value is cast to Byte, which keeps only its low eight bits.
        /// </summary>
        public static implicit operator Byte[](Grid p)
        {
            return p._Values.Select(e => (Byte)e).ToArray();
        }

        /// <summary>
        /// Inverse of the String constructor: each value is shifted by '0', so a blank becomes '0'.
        /// </summary>
        public static implicit operator String(Grid p)
        {
            return new String(p._Values.Select(e=> (Char)(e + '0')).ToArray());
        }

        /// <summary>
        /// Copies _Values.Length ints from data, so data must be at least that long; BlockCopy
        /// counts bytes, which is why the length is multiplied by sizeof(Int32).
        /// </summary>
        internal virtual void Load(Int32[] data)
        {
            Buffer.BlockCopy(data, 0, _Values, 0, _Values.Length * sizeof(Int32));         
        }

        internal virtual void Load(Byte[] data)
        {
            for (Int32 i = 0; i < Map.Size; i++)
            {
                _Values[i] = data[i];
            }
        }

        internal virtual void Load(String data)
        {
            for (Int32 i = 0; i < Map.Size; i++)
            {
                _Values[i] = data[i] - '0';
            }
        }

        /// <summary>
        /// Adopts the other grid's map as well as its values. Values are copied for data.Map.Size
        /// cells, so that count must fit this grid's array.
        /// </summary>
        internal virtual void Load(Grid data)
        {
            Map = data.Map;
            
            for (Int32 i = 0; i < data.Map.Size; i++)
            {
                _Values[i] = data[i];
            }
        }

        internal virtual void Clear()
        {
            for (Int32 i = 0; i < _Values.Length; i++)
            {
                _Values[i] = 0; 
            }
        }

        /// <summary>
        /// Copies the values but shares the map; candidate sets are not carried over.
        /// </summary>
        internal virtual Grid Clone()
        {
            return new Grid(_Values.ToArray(), Map);
        }

        /// <summary>
        /// True only when every cell in location.ColumnRelated is filled and none of them holds
        /// value; one blank makes it false. CompletesSubgrid and CompletesRow apply the same rule
        /// to their own groups.
        /// </summary>
        internal Boolean CompletesColumn(Int32 value, Location location)
        {
            return location.ColumnRelated.All(e =>
            {
                var v = this[e];
                return (v > 0) && (v != value);
            });
        }

        internal Boolean CompletesSubgrid(Int32 value, Location location)
        {
            return location.SubgridRelated.All(e =>
            {
                var v = this[e];
                return (v > 0) && (v != value);
            });
        }

        /// <summary>
        /// Starts from all of Map.Elements and drops each value held by a filled related cell.
        /// Example: if the related cells hold 2, 5 and 5, only 2 and 5 are removed, whatever the
        /// cell itself holds.
        /// </summary>
        internal HashSet<Int32> GetCandidates(Location location)
        {
            var set = new HashSet<Int32>(Map.Elements);

            foreach (var adjacent in location.Related.Where(e => this[e] > 0))
            {
                set.Remove(this[adjacent]);
            }

            return set;
        }

        /// <summary>
        /// Recomputes candidates from the current values for each blank rather than reading
        /// _Candidates.
        /// </summary>
        internal IEnumerable<KeyValuePair<Location, HashSet<Int32>>> GetCandidates()
        {
            foreach (var location in Blanks)
            {
                yield return new KeyValuePair<Location, HashSet<Int32>>(location, GetCandidates(location));
            }
        }

        /// <summary>
        /// An iterator, so nothing runs until it is enumerated, and each enumeration rereads the
        /// grid; enumerating it twice around a write can give different sets. Only blank cells of
        /// the chosen group are yielded.
        /// </summary>
        internal IEnumerable<KeyValuePair<Location, HashSet<Int32>>> GetCandidates(Group group, Int32 n)
        {
            switch (group)
            {
                case Group.Row:
                    foreach(var location in Location.GetRow(Map, n))
                    {
                        if (this[location] == 0)
                        {
                            yield return new KeyValuePair<Location, HashSet<Int32>>(location, GetCandidates(location));
                        }
                    }
                    break;

                case Group.Column:
                    foreach (var location in Location.GetColumn(Map, n))
                    {
                        if (this[location] == 0)
                        {
                            yield return new KeyValuePair<Location, HashSet<Int32>>(location, GetCandidates(location));
                        }
                    }
                    break;

                case Group.Subgrid:
                    foreach (var location in Location.GetSubgrid(Map, n))
                    {
                        if (this[location] == 0)
                        {
                            yield return new KeyValuePair<Location, HashSet<Int32>>(location, GetCandidates(location));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Gives false for a filled cell, or when value already sits in the cell's row, column or
        /// subgrid; Fill uses it to place values.
        /// </summary>
        internal Boolean IsValidCandidate(Int32 value, Location location)
        {
            if (this[location] > 0)
            {
                return false;
            }

            if (location.RowRelated.Any(l => this[l] == value))
            {
                return false;
            }
            
            if(location.ColumnRelated.Any(l => this[l] == value))
            {
                return false;
            }

            if(location.SubgridRelated.Any(l => this[l] == value))
            {
                return false;
            }

            return true;
        }

        internal Boolean CompletesRow(Int32 value, Location location)
        {
            return location.RowRelated.All(e =>
            {
                var v = this[e];
                return (v > 0) && (v != value);
            });
        }
        
        /// <summary>
        /// Visits blanks in the order Shuffled gives and returns the first one with exactly one
        /// candidate. It gives null when the grid is complete or no blank is forced, and also as
        /// soon as it meets a blank with no candidate, since the grid then cannot be finished from
        /// here.
        /// </summary>
        public Cell? GetHint()
        {
            if (IsComplete == false)
            {
                foreach (var location in Blanks.Shuffled())
                {
                    var candidates = GetCandidates(location);

                    if (candidates.Count < 1)
                    {
                        return null;
                    }

                    if (candidates.Count == 1)
                    {
                        return new Cell(location, candidates.Single());
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Builds a full grid one value at a time. For each value from Vmin to Vmax it puts one
        /// copy into each subgrid 0 to Map.Length-1, choosing a random valid cell there. When a
        /// subgrid has no valid cell, it erases values and retries from an earlier value.
        /// </summary>
        private void Fill()
        {
            var value = Map.Vmin;
            var offset = 0;
            var rewind = 0;

            // Gives every cell an empty candidate set, so later code that indexes _Candidates
            // meets no null.
            foreach(var l in Map.Locations)
            {
                _Candidates[l.Offset] = new HashSet<Int32>();
            }

            while (value <= Map.Vmax)
            {
                Boolean found = false;

                foreach (var location in Location.GetSubgrid(Map, offset).Shuffled())
                {
                    if (IsValidCandidate(value, location) == true)
                    {
                        this[location] = value;
                        found = true;

                        break;
                    }
                }

                if (found == true)
                {
                    if (++offset >= Map.Length)
                    {
                        offset = 0;

                        ++value;
                    }
                }
                else
                {
                    // Sets the backtracking depth. The first failure rewinds to the failing value,
                    // and each later failure rewinds one value further, down to 1; rewind is not
                    // reset after a success. Example: failing at 6 clears all 6s and retries 6;
                    // failing again clears the 5s and 6s and restarts at 5.
                    if (rewind < 1)
                    {
                        rewind = value;
                    }
                    else if (rewind > 1)
                    {
                        --rewind;
                    }

                    // Clears every value at or above rewind, so those values can be laid again
                    // starting from subgrid 0.
                    foreach (var l in Map.Locations)
                    {
                        if (this[l] >= rewind)
                        {
                            this[l] = 0;
                        }
                    }

                    offset = 0;
                    value = rewind;
                }
            }
        }

        /// <summary>
        /// Rebuilds all candidate sets from the current values. The solvers call it once at their
        /// start and then keep the sets in step by hand as they place values.
        /// </summary>
        private void GetAllCandidates()
        {
            foreach (var l in Map.Locations)
            {
                _Candidates[l.Offset] = this[l] < 1 ? GetCandidates(l) : new HashSet<Int32>();
            }
        }

        /// <summary>
        /// result[v] is how many of the given sets contain v; index 0 is unused. Example: the sets
        /// {1,3}, {3} and {2,3} give counts 1, 1 and 3 for values 1, 2 and 3.
        /// </summary>
        private Int32[] CountCandidates(IEnumerable<HashSet<Int32>> candidateSet)
        {
            var Vmax = Map.Vmax;
            var result = new Int32[Vmax + 1];

            foreach (var candidates in candidateSet)
            {
                for (var i = 1; i <= Vmax; i++)
                {
                    if (candidates.Contains(i))
                    {
                        result[i]++;
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Returns the lowest value that occurs in exactly one set, or null if there is none; with
        /// the example above that is 1.
        /// </summary>
        private Int32? FindUniqueCandidate(IEnumerable<HashSet<Int32>> candidateSet)
        {
            var candidates = CountCandidates(candidateSet);

            for (var i = 1; i < candidates.Length; i++)
            {
                if (candidates[i] == 1)
                {
                    return i;
                }
            }

            return null;
        }        

        /// <summary>
        /// Finds a value possible in only one of the given cells and pairs it with that cell. The
        /// cells are enumerated twice: once to count values and once to find the cell that holds
        /// the value.
        /// </summary>
        private KeyValuePair<Location, Int32>? FindUniqueCandidate(IEnumerable<Location> locations)
        {
            var candidateSet = locations.Select(i => _Candidates[i]);
            var value =  FindUniqueCandidate(candidateSet);

            if (value == null)
            {
                return null;
            }

            var candidate = locations.Single(l => _Candidates[l.Offset].Contains(value.Value));

            return new KeyValuePair<Location, Int32>(candidate, value.Value);
        }

        /// <summary>
        /// Collects, from low to high, the values that occur in exactly n sets and returns them
        /// once n are found, or null if fewer turn up. Example with n = 2 and counts 2, 0, 2, 1, 2
        /// for values 1 to 5: the scan stops on reaching 5 and the result is {1, 3}.
        /// </summary>
        private HashSet<Int32> FindUniqueNCandidates(IEnumerable<HashSet<Int32>> candidateSet, Int32 n)
        {
            var candidates = CountCandidates(candidateSet);
            var length = candidates.Length;
            var count = 0;
            var result = new Int32[n];

            for (var i = 1; i < length; i++)
            {
                if (candidates[i] == n)
                {
                    if (count >= n)
                    {
                        break;
                    }

                    result[count++] = i; 
                }
            }

            if (count < n)
            {
                return null;
            }

            return new HashSet<Int32>(result);
        }        

        private HashSet<Int32> FindUniqueNCandidates(IEnumerable<Location> locations, Int32 n)
        {
            var candidateSet = locations.Select(i => _Candidates[i]);

            return FindUniqueNCandidates(candidateSet, n);
        }

        /// <summary>
        /// One pass over all cells that places every blank whose candidate set holds a single
        /// value. Each placement removes the value from related cells at once, so cells later in
        /// the same pass can become singles. Returns null on a blank with no candidates, which
        /// means the grid is contradictory.
        /// </summary>
        private Int32? Solve_Basic_SingleCellCandidate()
        {
            var assumptions = 0;

            foreach (var location in Map.Locations)
            {
                if (this[location] > 0)
                {
                    continue;
                }

                var candidates = _Candidates[location.Offset];
                var count = candidates.Count;

                if (count < 1)
                {
                    return null;
                }
                
                if (count == 1)
                {
                    var value = candidates.Single();

                    this[location] = value;

                    foreach (var related in location.Related)
                    {
                        _Candidates[related.Offset].Remove(value);
                    }

                    candidates.Clear();

                    Stats.Basic++;
                    assumptions++;
                }
            }

            // Scans counts passes, and Bottlenecks counts the passes that placed exactly one
            // value.
            Stats.Scans++;

            if (assumptions == 1)
            {
                Stats.Bottlenecks++;
            }

            return assumptions;
        }

        /// <summary>
        /// Repeats single-cell passes until one places nothing, then returns the total only if the
        /// grid is solved. A stuck grid gives null, so under the Easy target a puzzle counts only
        /// if these passes alone finish it.
        /// </summary>
        private Int32? Solve_Basic()
        {
            Int32? assumptions = null;
            var result = 0;
            var count = Blanks.Count();

            GetAllCandidates();

            do
            {
                assumptions = Solve_Basic_SingleCellCandidate();
                
                if (assumptions == null)
                {
                    return null;
                }

                result += assumptions.Value;

                if (assumptions == 0)
                {
                    if (IsSolved == true)
                    {
                        return result;
                    }

                    return null;
                }
            }
            while (assumptions > 0);

            if (Blanks.Count() != (count - result))
            {
                throw new InvalidOperationException();
            }

            return result;
        }

        /// <summary>
        /// Hidden singles: for each index it checks that row, that column and that subgrid for a
        /// value possible in only one of its cells, places it, and updates candidates as the
        /// single-cell pass does. Each group places at most one value per call, the lowest such
        /// value.
        /// </summary>
        private Int32 Solve_Intermediate_UniqueSubgridCandidate()
        {
            var size = Map.Length;
            var result = 0;

            for (var offset = 0; offset < size; offset++)
            {
                {
                    var nested = FindUniqueCandidate(Location.GetRow(Map, offset));

                    if (nested != null)
                    {
                        if (nested.Value.Value == 0)
                        {
                            throw new InvalidOperationException();
                        }

                        _Candidates[nested.Value.Key.Offset].Clear();

                        foreach (var cell in nested.Value.Key.Related)
                        {
                            _Candidates[cell.Offset].Remove(nested.Value.Value);
                        }

                        this[nested.Value.Key] = nested.Value.Value;
                        Stats.Intermediate++;
                        result++;
                    }
                }

                {
                    var nested = FindUniqueCandidate(Location.GetColumn(Map, offset));

                    if (nested != null)
                    {
                        if (nested.Value.Value == 0)
                        {
                            throw new InvalidOperationException();
                        }

                        _Candidates[nested.Value.Key.Offset].Clear();

                        foreach (var cell in nested.Value.Key.Related)
                        {
                            _Candidates[cell.Offset].Remove(nested.Value.Value);
                        }

                        this[nested.Value.Key] = nested.Value.Value;
                        Stats.Intermediate++;
                        result++;
                    }
                }

                {
                    var nested = FindUniqueCandidate(Location.GetSubgrid(Map, offset));

                    if (nested != null)
                    {
                        if (nested.Value.Value == 0)
                        {
                            throw new InvalidOperationException();
                        }

                        _Candidates[nested.Value.Key.Offset].Clear();

                        foreach (var cell in nested.Value.Key.Related)
                        {
                            _Candidates[cell.Offset].Remove(nested.Value.Value);
                        }

                        this[nested.Value.Key] = nested.Value.Value;
                        Stats.Intermediate++;
                        result++;
                    }
                }
            }

            // The three group kinds add three scans per call, and a call that places exactly one
            // value counts as a bottleneck.
            Stats.Scans += 3;

            if (result == 1)
            {
                Stats.Bottlenecks++;
            }

            return result;
        }

        /// <summary>
        /// Repeats rounds over rows, columns and subgrids until a round places nothing, adding the
        /// total to Stats.Intermediate at the end instead of once per placement.
        /// </summary>
        private Int32 Solve_Intermediate_UniqueSubgridCandidateFast()
        {
            Int32 sum, count = 0, found = 0, size = Map.Length;
            Group[] groups = new Group[] { Group.Row, Group.Column, Group.Subgrid };

            do
            {
                sum = 0;

                foreach (var group in groups)
                {
                    found = 0;

                    for (var offset = 0; offset < size; offset++)
                    {
                        var candidateSets = GetCandidates(group, offset);
                        HashSet<Int32> value = new HashSet<Int32>();
                        Int32[] occurrences = new Int32[size];

                        foreach(var candidates in candidateSets)
                        {
                            value = new HashSet<Int32>(value.Union(candidates.Value));

                            // count occurrences for each value
                            for (var i = 0; i < size; i++)
                            {
                                if (value.Contains(i + 1))
                                {
                                    occurrences[i]++;
                                }
                            }

                        }

                        // find value count == 1
                        Int32 unique = 0;

                        for (Int32 index = 0; index < size; index++)
                        {
                            if (occurrences[index] == 1)
                            {
                                unique = index + 1;
                            }
                        }

                        if (unique > 0)
                        {
                            // get candidate location
                            var candidate = candidateSets.Single(x => x.Value.Contains(unique));
                            // assign candidate value
                            this[candidate.Key] = unique;
                            found++;
                        }

                        Stats.Scans++;
                    }

                    if (found == 1)
                    {
                        Stats.Bottlenecks++;
                    }

                    sum += found;
                }

                count += sum;
            }
            while (sum > 0);

            Stats.Intermediate += count;

            return count;
        }

        /// <summary>
        /// Removes candidates using the row and column segments of each subgrid. It acts only on a
        /// RegularMap and places no values, so its effect shows in the next single-cell pass.
        /// </summary>
        private void Solve_Intermediate_NakedNCandidateElimination(Int32 n)
        {
            var map = Map as RegularMap;

            if (map != null)
            {
                var subgrids = Location.GetSubgrids(map);

                foreach (var subgrid in subgrids)
                {
                    var location = subgrid.First();
                    var subgridIndex = location.SubgridIndex;

                    var subgridRows = map.SubgridRows(subgrid);

                    foreach (var subgridRow in subgridRows)
                    {
                        // For each row segment of the subgrid, looks for n values that are each
                        // possible in exactly n cells of that segment.
                        var candidates = FindUniqueNCandidates(subgridRow, n);

                        if (candidates == null)
                        {
                            continue;
                        }

                        // If any other cell of the subgrid can still take one of those values,
                        // this segment ends the scan of this subgrid's rows.
                        if (subgrid.Except(subgridRow).Any(i => candidates.Any(c => _Candidates[i.Offset].Contains(c))) == true)
                        {
                            break;
                        }

                        location = subgridRow.First();
                        var y = location.Y;
                        // Otherwise the subgrid can place those values only on this row, so the
                        // row's cells in other subgrids lose them as candidates.
                        var locations = Location.GetRow(map, y).Where(i => i.SubgridIndex != subgridIndex);

                        foreach (var l in locations)
                        {
                            foreach (var i in candidates)
                            {
                                _Candidates[l.Offset].Remove(i);
                            }
                        }
                    }

                    var subgridColumns = map.SubgridColumns(subgrid);

                    // Columns follow the same steps as the rows above, using X instead of Y.
                    foreach (var subgridColumn in subgridColumns)
                    {
                        var candidates = FindUniqueNCandidates(subgridColumn, n);

                        if (candidates == null)
                        {
                            continue;
                        }

                        if (subgrid.Except(subgridColumn).Any(i => candidates.Any(c => _Candidates[i.Offset].Contains(c))) == true)
                        {
                            break;
                        }

                        location = subgridColumn.First();
                        var x = location.X;
                        var locations = Location.GetColumn(map, x).Where(i => i.SubgridIndex != subgridIndex);

                        foreach (var l in locations)
                        {
                            foreach (var i in candidates)
                            {
                                _Candidates[l.Offset].Remove(i);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: single-cell placement runs first and also detects a contradiction,
        /// then elimination for triples and pairs narrows the sets, then hidden singles work on the
        /// narrowed sets. The return counts placed values only.
        /// </summary>
        private Int32? Solve_Intermediate_SinglePass()
        {
            var result = Solve_Basic_SingleCellCandidate();

            if (result == null)
            {
                return null;
            }

            Solve_Intermediate_NakedNCandidateElimination(3);
            Solve_Intermediate_NakedNCandidateElimination(2);

            result += Solve_Intermediate_UniqueSubgridCandidate();

            return result;
        }

        /// <summary>
        /// Builds candidates once and repeats passes until one places nothing. Unlike Solve_Basic
        /// it returns the count even when the grid is unfinished, and Solve then checks whether it
        /// is complete.
        /// </summary>
        private Int32? Solve_Intermediate()
        {
            Int32? assumptions = null;
            var result = 0;

            GetAllCandidates();

            do
            {
                assumptions = Solve_Intermediate_SinglePass();
                
                if (assumptions == null)
                {
                    return null;
                }

                result += assumptions.Value;
            }
            while (assumptions > 0);

            return result;
        }

        /// <summary>
        /// Picks a blank to branch on, working from the current values rather than _Candidates. For
        /// each blank it counts the values 1 to Vmax absent from its related cells and stores the
        /// first n of them. A blank with none gives null, one with exactly one throws, and the
        /// first blank with two open values is returned with the stored set.
        /// </summary>
        private Node? Solve_Advanced_GetFirstNode()
        {
            var Vmax = Map.Vmax;

            // Every call counts as one advanced step, even when no node is found.
            Stats.Advanced++;

            for (int n = 2; n <= Vmax; n++)
            {
                var set = new Int32[n];

                foreach (var l in Blanks)
                {
                    var related = l.Related;

                    Int32 count = 0;

                    for (Int32 v = 1; v <= Vmax; v++)
                    {
                        if (related.Select(e => this[e]).Contains(v) == false)
                        {
                            // count can climb to n + 1, which marks more than n open values and
                            // ends the scan of this cell. Example: with n = 2 and open values 3, 7
                            // and 8, the set holds 3 and 7, count reaches 3, and the cell is
                            // skipped.
                            if (count < n)
                            {
                                set[count++] = v;
                            }
                            else if (++count > n)
                            {
                                break;
                            }
                        }
                    }

                    if (count < 1)
                    {
                        return null;
                    }
                    else if (count == 1)
                    {
                        throw new InvalidOperationException();
                    }
                    else if (count <= 2)
                    {
                        return new Node(l, set);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns how many solutions were found from the current grid. It gives 0 when the grid is
        /// unsolvable or unfinished at the target level, 1 when the solver completes it, and for
        /// Hard the sum over each value of a branch cell. Every path restores the grid from backup
        /// first, so callers see it unchanged.
        /// </summary>
        private Int32 Solve()
        {
            Int32[] backup = this;
            Int32? assumptions = (this.Target > Difficulty.Easy ?
                                    Solve_Intermediate() : Solve_Basic());

            if (assumptions == null)
            {
                Load(backup);
                return 0;
            }
            else if (IsComplete == true)
            {
                Load(backup);
                return 1;
            }
            else if (Target < Grid.Difficulty.Hard)
            {
                Load(backup);
                return 0;
            }

            var leaf = Solve_Advanced_GetFirstNode();

            if (leaf == null)
            {
                Load(backup);
                return 0;
            }

            Int32 result = 0;

            // Each branch writes one value into the chosen cell and recurses. The nested Solve
            // restores its own snapshot, which includes that write, and the next iteration
            // overwrites the cell.
            foreach (var i in leaf.Value.Candidates)
            {
                this[leaf.Value.Location] = i;

                // Fork and Join keep the stats only from branches that end in exactly one
                // solution.
                var stats = Stats.Fork();

                var solved = Solve();

                Stats.Join(stats, solved == 1);

                result += solved;
            }

            Load(backup);

            return result;
        }

        /// <summary>
        /// Fills a full grid, then removes cells while Solve still reports exactly one solution,
        /// leaving Stats describing the last accepted puzzle. size counts the clues left.
        /// </summary>
        private void GetRandom(Int32 min = 27, Int32 max = 42)
        {
            Fill();

            var stack = new CellStack(this);

            var take = 20;
            var size = Map.Size;

            var local = 0;
            SolverStats stats = null;

            var n = 0;

            while (size > min)
            {
                // On cancellation it returns at once, leaving Clues and SolutionNumber unset.
                if (BackgroundWorker != null && BackgroundWorker.CancellationPending)
                {
                    return;
                }

                // Removed cells come from the CellStack, whose Return calls below supply the cells
                // that are written back.
                foreach (var l in stack.Take(take, stack.RandomNonZero))
                {
                    this[l] = 0;
                }

                Stats = new SolverStats();

                var solved = Solve();
                n++;

                if (solved == 1)
                {
                    stats = Stats.Clone();

                    if (--local < 0)
                    {
                        local = 0;
                    }

                    // On success the removal sticks, and while size is still above min the batch
                    // halves, down to 1. Example on 81 cells with min 27: batches of 20, 10, 5, 2
                    // and then 1 leave 61, 51, 46, 44, 43 clues and so on.
                    size -= take;

                    if (size > min)
                    {
                        take /= 2;

                        if (take < 1)
                        {
                            take = 1;
                        }
                    }
                }
                else
                {
                    // On failure the batch is put back and Stats reverts to the last accepted
                    // copy; once size is within max the current grid is kept.
                    Stats = stats;

                    foreach (var cell in stack.Return(take))
                    {
                        this[cell.Location] = cell.Value;
                    }

                    if (size <= max)
                    {
                        break;
                    }

                    // Each further failure in a row puts back one more cell than the last, and
                    // each success lowers local by one, so the search backs away further from a
                    // dead end the longer the failures last.
                    ++local;

                    foreach (var cell in stack.Return(local))
                    {
                        this[cell.Location] = cell.Value;
                        size++;
                    }
                }
            }

            // SolutionNumber here holds the number of Solve calls made during this run.
            Stats.SolutionNumber = n;
            Stats.Clues = size;
        }

        /// <summary>
        /// Runs GetRandom n times on this same grid and wraps the result of each run in a Rated. A
        /// run ended by cancellation is not added, so the list may be short or empty.
        /// </summary>
        private List<Rated> GetNRandom(Int32 n = 81, Int32 min = 17, Int32 max = 42)
        {
            var result = new List<Rated>();

            for(var i = 0; i < n; i++)
            {
                GetRandom(min, max);
                
                if (BackgroundWorker != null)
                {
                    if (BackgroundWorker.CancellationPending)
                    {
                        // Cancel the asynchronous operation.
                        break;
                    }

                    // Percent of runs done: with n = 81, after run index 40 this is floor(40 / 80
                    // * 100) = 50.
                    int progress = (Int32)Math.Floor(((Double)i / (n - 1)) * 100.0);

                    BackgroundWorker.ReportProgress(progress);
                }

                result.Add(new Rated(this));
            }

            return result;
        }

        /// <summary>
        /// Target is set first because every Solve during generation reads it. The method generates
        /// n candidate puzzles, sorts them by the rating for the chosen difficulty and loads the
        /// first one.
        /// </summary>
        public void Create(Difficulty difficulty = Difficulty.Medium)
        {
            this.Target = difficulty;

            // Easy makes 81 candidates accepting up to 42 clues, Medium makes 27 accepting up to
            // 32, and Hard makes 81 accepting up to 29; all three share min 27.
            int n = 18, min = 27, max = 42;

            switch (difficulty)
            {
                case Difficulty.Easy:
                    n = 81;
                    max = 42;

                    break;

                case Difficulty.Medium:
                    n = 27;
                    max = 32;

                    break;

                case Difficulty.Hard:
                    n = 81;
                    min = 27;
                    max = 29;

                    break;
            }

            var rated = GetNRandom(n, min, max);

            if (rated.Count == 0) // cancelled before the first puzzle
            {
                return;
            }

            switch (difficulty)
            {
                case Difficulty.Easy:
                    // Easy prefers the fewest Advanced steps, then the fewest Intermediate steps,
                    // then the most Basic placements, then the fewest bottlenecks and the fewest
                    // clues.
                    rated.Sort(delegate (Rated a, Rated b)
                    {
                        var sa = a.Stats;
                        var sb = b.Stats;

                        if (sa.Advanced != sb.Advanced)
                        {
                            return sa.Advanced - sb.Advanced;
                        }

                        if (sa.Intermediate != sb.Intermediate)
                        {
                            return sa.Intermediate - sb.Intermediate;
                        }

                        if (sa.Basic != sb.Basic)
                        {
                            return sb.Basic - sa.Basic;
                        }

                        if (sa.Bottlenecks != sb.Bottlenecks)
                        {
                            return sa.Bottlenecks - sb.Bottlenecks;
                        }

                        if (sa.Clues != sb.Clues)
                        {
                            return sa.Clues - sb.Clues;
                        }

                        return 0;
                    });

                    break;

                case Difficulty.Medium:
                    // Medium prefers the fewest Advanced steps but the most Intermediate ones,
                    // then the fewest Basic placements and the fewest bottlenecks.
                    rated.Sort(delegate (Rated a, Rated b)
                    {
                        var sa = a.Stats;
                        var sb = b.Stats;

                        if (sa.Advanced != sb.Advanced)
                        {
                            return sa.Advanced - sb.Advanced;
                        }

                        if (sa.Intermediate != sb.Intermediate)
                        {
                            return sb.Intermediate - sa.Intermediate;
                        }

                        if (sa.Basic != sb.Basic)
                        {
                            return sa.Basic - sb.Basic;
                        }

                        if (sa.Bottlenecks != sb.Bottlenecks)
                        {
                            return sa.Bottlenecks - sb.Bottlenecks;
                        }

                        return 0;
                    });

                    break;

                case Difficulty.Hard:
                    // Hard prefers the most Advanced and Intermediate steps, then the fewest Basic
                    // placements and the most bottlenecks. List.Sort is not stable, so ties may
                    // come out in any order.
                    rated.Sort(delegate (Rated a, Rated b)
                    {
                        var sa = a.Stats;
                        var sb = b.Stats;

                        if (sa.Advanced != sb.Advanced)
                        {
                            return sb.Advanced - sa.Advanced;
                        }

                        if (sa.Intermediate != sb.Intermediate)
                        {
                            return sb.Intermediate - sa.Intermediate;
                        }

                        if (sa.Basic != sb.Basic)
                        {
                            return sa.Basic - sb.Basic;
                        }

                        if (sa.Bottlenecks != sb.Bottlenecks)
                        {
                            return sb.Bottlenecks - sa.Bottlenecks;
                        }

                        return 0;
                    });

                    break;
            }

            // Loads the top-rated puzzle and its stats; SolutionNumber then becomes the Solve
            // calls summed over every generated candidate.
            Load(rated.First().Data);
            Stats = rated.First().Stats;
            Stats.SolutionNumber = rated.Sum(i => i.Stats.SolutionNumber);
        }
    }
}
