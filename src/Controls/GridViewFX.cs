/*
 * Drives the visual and sound effects on a grid view's cells: flashing them, dropping them out of
 * sight, exploding them outward and bringing them back. Every movement goes through MoveCell,
 * which animates a TranslateTransform on the cell, so targets are offsets from the cell's layout
 * position and (0, 0) returns it home. CellsDropped gates DropCells and PickUpCells, CellsExploded
 * gates PlacePercent, and LastPercent records how far PlacePercent has placed cells since the last
 * explosion. An explode sequence is ExplodeCells followed by rising PlacePercent calls up to 100.
 * Sound is optional, as each play goes through a null check on SFX.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

using Sudoku.Logic;


namespace Sudoku.Controls
{
    public class GridViewFX
    {
        // FIELDS
        //==================================================
        private readonly GridView View;

        /// <summary>
        /// Manages SFX playback for this Grid View.
        /// </summary>
        public SFXPlayer SFX { get; set; }

        /// <summary>
        /// Set by DropCells and cleared by PickUpCells, so a second drop is ignored until the cells
        /// are picked up.
        /// </summary>
        private bool CellsDropped;
        /// <summary>
        /// Set by ExplodeCells and cleared by PlacePercent once every cell has been placed back.
        /// </summary>
        private bool CellsExploded;
        /// <summary>
        /// Percent reached by the last PlacePercent call that moved cells; reset to 0 by
        /// ExplodeCells and on completion.
        /// </summary>
        private double LastPercent;


        // PROPERTIES
        //==================================================
        private GridViewData Data => View.Data;
        private CellViewCollection Cells => View.Cells;


        // CONSTRUCTOR
        //==================================================
        public GridViewFX(GridView view) => View = view;


        // METHODS: PUBLIC
        //==================================================
        /// <summary>
        /// Plays the arc sfx and flashes the specified <see cref="Logic.Location"/>s.
        /// </summary>
        public void Flash(IEnumerable<Location> locations = null)
        {
            SFX?.Play(SFXPlayer.SFX.Arc, 0.25f);

            // With no locations, only the sound plays.
            if (locations != null)
            {
                foreach (var location in locations)
                {
                    FlashCell(location);
                }
            }
        }

        /// <summary>
        /// Plays the taze sfx.
        /// </summary>
        public void Taze() => SFX?.Play(SFXPlayer.SFX.Taze, 1f);

        /// <summary>
        /// Plays the interface sfx.
        /// </summary>
        public void Interface() => SFX?.Play(SFXPlayer.SFX.Interface, 0.1f);

        /// <summary>
        /// Drops all <see cref="Cell"/>s below sight of the <see cref="GridView"/>.
        /// </summary>
        public void DropCells()
        {
            if (CellsDropped)
            {
                return;
            }

            var random = new Random();
            foreach (var location in Data.Map.Locations)
            {
                // Each cell falls 1080 units with a random sideways drift in [-400, 400); a random
                // AccelerationRatio in [0, 1) makes cells speed up at different rates.
                MoveCell(location, x: random.Next(-400, 400), y: 1080, acc: random.NextDouble(), time: 1500);
            }

            SFX?.Play(SFXPlayer.SFX.Explode, 1f);
            SFX?.Play(SFXPlayer.SFX.Glass, 0.50f);
            CellsDropped = true;
        }

        /// <summary>
        /// Explodes all <see cref="Cell"/>s away from the <see cref="GridView"/>.
        /// </summary>
        public void ExplodeCells()
        {
            if (CellsDropped)
            {
                // Clears the dropped state so a later DropCells is not skipped.
                PickUpCells();
            }

            // Restarts placement so PlacePercent begins from the first location.
            LastPercent = 0;

            var random = new Random();
            var magnitude = View.ActualWidth * 3;
            foreach (var location in Data.Map.Locations)
            {
                // x is uniform in [-m, m) and y is +/-sqrt(m^2 - x^2), so each target lies on a
                // circle of radius m around the cell. Example: width 200 gives m = 600; x = 360
                // gives |y| = 480.
                var x = (random.NextDouble() * 2 * magnitude) - magnitude;
                var y = (random.Next(0, 2) * 2 - 1) * Math.Sqrt((magnitude * magnitude) - (x * x));

                // A negative acc becomes DecelerationRatio 1, so cells fly out fast and slow to a
                // stop.
                MoveCell(location, x: x, y: y, acc: -1, time: 1500);
            }

            CellsExploded = true;
        }

        /// <summary>
        /// Picks up any <see cref="Cell"/>s that have been dropped or exploded.
        /// </summary>
        public void PickUpCells()
        {
            // Only the drop flag is checked; exploded cells are returned through PlacePercent.
            if (!CellsDropped)
            {
                return;
            }

            var random = new Random();
            foreach (var location in Data.Map.Locations)
            {
                MoveCell(location, x: 0, y: 0, acc: random.NextDouble(), time: 1500);
            }

            CellsDropped = false;
        }

        /// <summary>
        /// Animates the given percent of all <see cref="Cell"/>s back into place.
        /// </summary>
        public void PlacePercent(double percent)
        {
            if (!CellsExploded)
            {
                return;
            }

            var len = Data.Map.Size;
            // Converts percents to cell counts. Example with Size 81: 25 gives 20, then 50 gives
            // 40.5, which Math.Round rounds to even, giving 40, so cells at indices 20 to 39 move.
            var newIndex = (int)Math.Round(percent / 100 * len);
            var oldIndex = (int)Math.Round(LastPercent / 100 * len);

            // LastPercent stays unchanged here, so small steps are measured against the last
            // percent that moved cells.
            if (newIndex <= oldIndex)
            {
                return;
            }

            for (var i = oldIndex; i < newIndex; i++)
            {
                // ElementAt walks Locations from the start on each pass, so cells return in the
                // map's enumeration order.
                var location = Data.Map.Locations.ElementAt(i);
                MoveCell(location, x: 0, y: 0, acc: -0.25, time: 750);
            }

            LastPercent = percent;

            // Once every cell is placed, the state is cleared and further calls do nothing until
            // the next explosion.
            if (newIndex >= len)
            {
                CellsExploded = false;
                LastPercent = 0;
            }
        }

        // METHODS: PRIVATE
        //==================================================
        /// <summary>
        /// Flashes the background of the <see cref="CellView"/> at the specified <see cref="Logic.Location"/>.
        /// </summary>
        private void FlashCell(Location location)
        {
            var cell = Cells[location];

            // Background and text both start from the scheme's flash color and fade back to the
            // cell's current colors.
            var flashColor = cell.ColorScheme.Flash;
            var flashColorText = cell.ColorScheme.Flash;
            var endColor = cell.CurrentBG;
            var endColorText = cell.CurrentFG;

            var duration = new Duration(TimeSpan.FromMilliseconds(666));

            var animationBackground = new ColorAnimation(flashColor, endColor, duration) { AccelerationRatio = 0.50 };
            var animationText = new ColorAnimation(flashColorText, endColorText, duration) { AccelerationRatio = 0.50 };
            // Fades the glow from the opacity of 1 set below down to 0 over the same 666 ms.
            var animationGlow = new DoubleAnimation(0, duration);

            // Removes the glow when the fade ends, so the cell does not keep a transparent effect.
            animationGlow.Completed += (s, e) => { cell.Effect = null; };

            cell.Effect = new DropShadowEffect()
            {
                ShadowDepth = 0,
                BlurRadius = 24,
                Color = flashColor,
                Opacity = 1
            };

            cell.Content.Background.BeginAnimation(SolidColorBrush.ColorProperty, animationBackground);
            cell.ValueText.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, animationText);
            cell.Effect.BeginAnimation(DropShadowEffect.OpacityProperty, animationGlow);
        }

        /// <summary>
        /// Moves the <see cref="CellView"/> at the specified <see cref="Location"/> using the specified values to a new position
        /// and back to where it was initially.
        /// </summary>
        private void MoveCell(Location location, double x, double y, double acc, double time)
        {
            var cell = Cells[location];
            // The name is registered on the cell so Storyboard.SetTargetName can find the
            // transform when the storyboard begins with the cell as its scope.
            var cellName = "cell" + cell.GetHashCode().ToString();

            // Any other transform is replaced, because the animations target TranslateTransform X
            // and Y.
            if (!(cell.RenderTransform is TranslateTransform))
            {
                cell.RenderTransform = new TranslateTransform();
            }
            cell.RegisterName(cellName, cell.RenderTransform);

            var storyboard = new Storyboard();
            var duration = new Duration(TimeSpan.FromMilliseconds(time));

            DoubleAnimation animationX, animationY;
            // The sign of acc picks the easing: zero or positive becomes AccelerationRatio,
            // negative becomes DecelerationRatio of -acc (for example, -0.25 slows over the last
            // quarter).
            if (acc >= 0)
            {
                // These animations set only a target, so each one starts from the cell's current
                // offset, letting a new move continue from wherever the cell is.
                animationX = new DoubleAnimation(x, duration) { AccelerationRatio = acc };
                animationY = new DoubleAnimation(y, duration) { AccelerationRatio = acc };
            }
            else
            {
                animationX = new DoubleAnimation(x, duration) { DecelerationRatio = -acc };
                animationY = new DoubleAnimation(y, duration) { DecelerationRatio = -acc };
            }

            Storyboard.SetTargetName(animationX, cellName);
            Storyboard.SetTargetProperty(animationX, new PropertyPath(TranslateTransform.XProperty));
            Storyboard.SetTargetName(animationY, cellName);
            Storyboard.SetTargetProperty(animationY, new PropertyPath(TranslateTransform.YProperty));

            storyboard.Children.Add(animationX);
            storyboard.Children.Add(animationY);
            // Unregisters the name after the move so a later MoveCell on the same cell can
            // register it again.
            storyboard.Completed += (s, e) =>
            {
                if (cell.FindName(cellName) != null)
                {
                    cell.UnregisterName(cellName);
                }
            };

            storyboard.Begin(cell);
        }
    }
}
