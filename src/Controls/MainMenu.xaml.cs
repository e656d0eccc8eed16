/*
 * Runs a menu whose checkable items behave as radio groups for difficulty, timer, sound effects
 * and music. It turns clicks into events and lets the host set the check marks back. Click
 * handlers call ChoseOne, which checks the clicked item and unchecks its siblings, then raise the
 * matching event through an On helper. The public Set methods only change check marks and raise
 * nothing, so the host can call them while handling these events without re-raising them. Items
 * are matched by their Tag strings: "Easy", "Medium", "Hard", "On" and "Off".
 */
using Sudoku.Logic;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Grid = Sudoku.Logic.Grid;

namespace Sudoku.Controls
{
    public partial class MainMenu : UserControl
    {
        /// <summary>
        /// Each event is raised only from a click handler below, never from the public Set methods;
        /// with no subscribers the null-conditional invoke does nothing.
        /// </summary>
        public event EventHandler<DifficultySelectedEventArgs> DifficultySelected;
        public event EventHandler TimeEnable;
        public event EventHandler TimeDisable;
        public event EventHandler SFXEnable;
        public event EventHandler SFXDisable;
        public event EventHandler MusicEnable;
        public event EventHandler MusicDisable;
        public event EventHandler MusicNext;

        /// <summary>
        /// Derives from RoutedEventArgs but is passed through a plain CLR event, so no routing
        /// takes place; it only carries the chosen level.
        /// </summary>
        public class DifficultySelectedEventArgs : RoutedEventArgs
        {
            public Grid.Difficulty Difficulty { get; private set; }
        
            public DifficultySelectedEventArgs(Grid.Difficulty difficulty)
            {
                Difficulty = difficulty;
            }
        }

        private void OnDifficultySelected(DifficultySelectedEventArgs e)
        {
            DifficultySelected?.Invoke(this, e);
        }
        private void OnTimeEnable(EventArgs e)
        {
            TimeEnable?.Invoke(this, e);
        }
        private void OnTimeDisable(EventArgs e)
        {
            TimeDisable?.Invoke(this, e);
        }
        private void OnSFXEnable(EventArgs e)
        {
            SFXEnable?.Invoke(this, e);
        }
        private void OnSFXDisable(EventArgs e)
        {
            SFXDisable?.Invoke(this, e);
        }
        private void OnMusicEnable(EventArgs e)
        {
            MusicEnable?.Invoke(this, e);
        }
        private void OnMusicDisable(EventArgs e)
        {
            MusicDisable?.Invoke(this, e);
        }
        private void OnMusicNext(EventArgs e)
        {
            MusicNext?.Invoke(this, e);
        }
        public MainMenu()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Makes the clicked item the only checked item under its parent and returns its Tag as
        /// text. The sender must be a MenuItem whose Parent is a MenuItem; otherwise the as-casts
        /// yield null and the member access throws.
        /// </summary>
        private string ChoseOne(object sender)
        {
            MenuItem i = sender as MenuItem;
            // Every sibling MenuItem is cleared, checkable or not, so separators or plain items in
            // the same submenu are unchecked too.
            var others = (i.Parent as MenuItem).Items.OfType<MenuItem>().Except(new[] { i });
            foreach (var j in others) {
                j.IsChecked = false;
            }
            i.IsChecked = true;
            // A null Tag throws here, so every item routed to ChoseOne needs a Tag.
            return i.Tag.ToString();
        }
        /// <summary>
        /// Checks the sibling whose Tag equals the given string, rather than the clicked item, and
        /// clears only the other checkable siblings.
        /// </summary>
        private void ChoseTag(object sender, string tag)
        {
            var parent = (sender as MenuItem).Parent as MenuItem;
            var checkables = parent.Items.OfType<MenuItem>().Where(i => i.IsCheckable);
            // Single throws if zero or several checkable siblings carry the tag. The cast to
            // string throws if a Tag is some other non-null type.
            var chosen = checkables.Where(i => (string)i.Tag == tag).Single();
            var others = checkables.Except(new[] { chosen });
            foreach (var j in others) {
                j.IsChecked = false;
            }
            chosen.IsChecked = true;
        }
        /// <summary>
        /// Reflects a difficulty chosen elsewhere. It first clears every item, so an unlisted enum
        /// value leaves none checked.
        /// </summary>
        public void SetDifficulty(Grid.Difficulty difficulty)
        {
            // Desactive tous
            var diffMenu = DifficultyMenu.Items.OfType<MenuItem>();
            foreach (var i in diffMenu)
            {
                i.IsChecked = false;
            }
            switch (difficulty)
            {
                case Grid.Difficulty.Easy:
                    // Single requires exactly one item tagged "Easy", and the same rule holds for
                    // "Medium" and "Hard".
                    diffMenu.Where(i => (string)i.Tag == "Easy").Single().IsChecked = true;
                    break;
                case Grid.Difficulty.Medium:
                    diffMenu.Where(i => (string)i.Tag == "Medium").Single().IsChecked = true;
                    break;
                case Grid.Difficulty.Hard:
                    diffMenu.Where(i => (string)i.Tag == "Hard").Single().IsChecked = true;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// The radio update happens before the event, so subscribers see the new check state. A tag
        /// outside the three names updates the checks but raises nothing.
        /// </summary>
        private void SetDifficulty(object sender, RoutedEventArgs e)
        {
            // Décoche les autres & coche l'item
            var tag = ChoseOne(sender);

            switch (tag)
            {
                case "Easy":
                    OnDifficultySelected(new DifficultySelectedEventArgs(Grid.Difficulty.Easy));
                    break;
                case "Medium":
                    OnDifficultySelected(new DifficultySelectedEventArgs(Grid.Difficulty.Medium));
                    break;
                case "Hard":
                    OnDifficultySelected(new DifficultySelectedEventArgs(Grid.Difficulty.Hard));
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Puts the check on the "On" item and clears every other item in TimeMenu. The SFX and
        /// music versions do the same on their own menus.
        /// </summary>
        public void SetTimeEnabled()
        {
            foreach (var i in TimeMenu.Items.OfType<MenuItem>()) {
                i.IsChecked = (string)i.Tag == "On";
            }
        }
        /// <summary>
        /// A click goes through ChoseOne and then raises TimeEnable. The other enable and disable
        /// handlers follow the same pattern.
        /// </summary>
        private void SetTimeEnabled(object sender, RoutedEventArgs e)
        {
            ChoseOne(sender);
            OnTimeEnable(EventArgs.Empty);
        }
        public void SetTimeDisabled()
        {
            foreach (var i in TimeMenu.Items.OfType<MenuItem>()) {
                i.IsChecked = (string)i.Tag == "Off";
            }
        }
        private void SetTimeDisabled(object sender, RoutedEventArgs e)
        {
            ChoseOne(sender);
            OnTimeDisable(EventArgs.Empty);
        }
        public void SetSFXEnabled()
        {
            foreach (var i in SFXMenu.Items.OfType<MenuItem>()) {
                i.IsChecked = (string)i.Tag == "On";
            }
        }
        private void SetSFXEnabled(object sender, RoutedEventArgs e)
        {
            ChoseOne(sender);
            OnSFXEnable(EventArgs.Empty);
        }
        public void SetSFXDisabled()
        {
            foreach (var i in SFXMenu.Items.OfType<MenuItem>()) {
                i.IsChecked = (string)i.Tag == "Off";
            }
        }
        private void SetSFXDisabled(object sender, RoutedEventArgs e)
        {
            ChoseOne(sender);
            OnSFXDisable(EventArgs.Empty);
        }
        public void SetMusicEnabled()
        {
            foreach (var i in MusicMenu.Items.OfType<MenuItem>()) {
                i.IsChecked = (string)i.Tag == "On";
            }
        }
        private void SetMusicEnabled(object sender, RoutedEventArgs e)
        {
            ChoseOne(sender);
            OnMusicEnable(EventArgs.Empty);
        }
        public void SetMusicDisabled()
        {
            foreach (var i in MusicMenu.Items.OfType<MenuItem>()) {
                i.IsChecked = (string)i.Tag == "Off";
            }
        }
        private void SetMusicDisabled(object sender, RoutedEventArgs e)
        {
            ChoseOne(sender);
            OnMusicDisable(EventArgs.Empty);
        }
        private void SetMusicNext(object sender, RoutedEventArgs e)
        {
            // Choosing the next track also checks the "On" sibling, so the menu shows music as
            // playing. It raises only MusicNext, not MusicEnable.
            ChoseTag(sender, "On");
            OnMusicNext(EventArgs.Empty);
        }
    }
}
