/*
 * Displays a solver statistics record by copying each of its counts into text elements whenever
 * Data is assigned, and shows a difficulty target as text.
 */
using static Sudoku.Logic.Grid;
using System.Windows;
using System.Windows.Controls;

namespace Sudoku.Controls
{
    /// <summary>
    /// Interaction logic for StatsView.xaml
    /// </summary>
    public partial class StatsView : UserControl
    {
        private Sudoku.Logic.Grid.SolverStats _Data;
        public Sudoku.Logic.Grid.SolverStats Data
        {
            get { return _Data; }
            set
            {
                // Each count is converted to text here; reading Data later returns the stored
                // record, not the displayed strings.
                ClueCount.Text = value.Clues.ToString();
                BasicCount.Text = value.Basic.ToString();
                IntermediateCount.Text = value.Intermediate.ToString();
                AdvancedCount.Text = value.Advanced.ToString();
                ScanCount.Text = value.Scans.ToString();
                BottleneckCount.Text = value.Bottlenecks.ToString();
                SolutionNumber.Text = value.SolutionNumber.ToString();
                _Data = value;
            }
        }
        /// <summary>
        /// Write-only, so the target is kept only as displayed text.
        /// </summary>
        public Difficulty DifficultyTarget
        {
            set { Difficulty.Text = value.ToString();   }
        }
        public StatsView()
        {
            InitializeComponent();
        }
    }
}
