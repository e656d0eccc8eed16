/*
 * Checks Grid against puzzles built from 81-digit row-major strings and against generated ones;
 * CountSolutions and Fits form a small backtracking solver, separate from Grid, that proves a
 * generated puzzle has exactly one solution.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Sudoku.Logic;
using Xunit;

namespace Sudoku.Tests
{
    public class GridTests
    {
        /// <summary>
        /// A complete valid grid, written row by row, reused as the solved board.
        /// </summary>
        private const String Solution =
            "534678912672195348198342567859761423426853791713924856961537284287419635345286179";

        [Fact]
        public void CreateGivesPuzzlesWithOneSolutionAndTheirClueCount()
        {
            foreach (var difficulty in new[] { Grid.Difficulty.Easy, Grid.Difficulty.Medium, Grid.Difficulty.Hard })
            {
                var grid = new Grid();
                var progress = new List<Int32>();
                grid.BackgroundWorker = new BackgroundWorker { WorkerReportsProgress = true };
                // Collects every reported percentage so the run can be checked to have reached
                // 100.
                grid.BackgroundWorker.ProgressChanged += (sender, e) => progress.Add(e.ProgressPercentage);

                grid.Create(difficulty);

                // ToArray gives CountSolutions its own copy to write into while it searches.
                Assert.Equal(1, CountSolutions(grid.Values.ToArray()));
                Assert.Equal(grid.Clues.Count(), grid.Stats.Clues);
                Assert.Equal(100, progress.Max());
            }
        }

        [Fact]
        public void CreateCancelledBeforeItsFirstPuzzleLeavesWithoutOne()
        {
            var grid = new Grid { BackgroundWorker = new BackgroundWorker { WorkerSupportsCancellation = true } };
            // With cancellation supported, CancelAsync just sets CancellationPending, so Create
            // starts with cancellation already pending; the test only requires it to return
            // without throwing.
            grid.BackgroundWorker.CancelAsync();

            grid.Create();
        }

        [Fact]
        public void HintsSolveAnEasyPuzzle()
        {
            var grid = new Grid();
            grid.Create(Grid.Difficulty.Easy);

            // Each hint is written back before the next is asked for; a null hint ends the loop.
            for (var hint = grid.GetHint(); hint != null; hint = grid.GetHint())
            {
                grid[hint.Value.Location] = hint.Value.Value;
            }

            Assert.True(grid.IsComplete);
            Assert.True(grid.IsSolved);
        }

        [Fact]
        public void GetHintGivesNothingOnACompleteBoardOrWhereABlankHasNoCandidate()
        {
            Assert.Null(new Grid(Solution).GetHint());

            // the first cell's row holds all but 9, and its column holds 9
            Assert.Null(new Grid("012345678" + "900000000" + new String('0', 63)).GetHint());
        }

        [Fact]
        public void IsSolvedNeedsEveryValueNineTimes()
        {
            Assert.True(new Grid(Solution).IsSolved);

            var repeated = new Grid(Solution);
            // Copies the 3 from offset 1 over the 5 at offset 0, so 3 appears ten times and 5
            // eight times.
            repeated[0] = repeated[1];
            Assert.False(repeated.IsSolved);

            var blank = new Grid(Solution);
            // Offset 80 held a 9, leaving eight 9s and one blank.
            blank[80] = 0;
            Assert.False(blank.IsSolved);
        }

        [Fact]
        public void ValuesLeftCountsWhatIsLeftOfEachValue()
        {
            var grid = new Grid("112300009" + new String('0', 72));

            // The first row holds 1 twice and 2, 3 and 9 once; every other value keeps all nine.
            var expected = new Dictionary<Int32, Int32> { [1] = 7, [2] = 8, [3] = 8, [9] = 8 };

            Assert.Equal(
                Enumerable.Range(1, 9).Select(v => new KeyValuePair<Int32, Int32>(v, expected.GetValueOrDefault(v, 9))),
                grid.ValuesLeft);
        }

        // how many solutions the values have, counting no further than two
        private static Int32 CountSolutions(Int32[] values)
        {
            // Tracks the blank with the fewest candidates; on a tie the earliest offset is kept,
            // because the comparison is strict.
            Int32 best = -1;
            List<Int32> bestCandidates = null;

            for (var offset = 0; offset < 81; offset++)
            {
                if (values[offset] != 0)
                {
                    continue;
                }

                var candidates = Enumerable.Range(1, 9).Where(v => Fits(values, offset, v)).ToList();

                if (bestCandidates == null || candidates.Count < bestCandidates.Count)
                {
                    best = offset;
                    bestCandidates = candidates;
                }
            }

            // With no blank left, the values form one solution, since every placement passed Fits.
            if (bestCandidates == null)
            {
                return 1;
            }

            var count = 0;

            foreach (var v in bestCandidates)
            {
                // Each guess is undone after its subtree, so the array is back to its input when
                // this returns; a blank with no candidates yields 0.
                values[best] = v;
                count += CountSolutions(values);
                values[best] = 0;

                if (count >= 2)
                {
                    break;
                }
            }

            return count;
        }

        private static Boolean Fits(Int32[] values, Int32 offset, Int32 value)
        {
            // Offset 40 gives x 4, y 4 and a box corner at 3, 3; step i reads row y, column x and
            // box cell (top + i/3, left + i%3).
            Int32 x = offset % 9, y = offset / 9, left = x / 3 * 3, top = y / 3 * 3;

            for (var i = 0; i < 9; i++)
            {
                if (values[y * 9 + i] == value || values[i * 9 + x] == value || values[(top + i / 3) * 9 + left + i % 3] == value)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
