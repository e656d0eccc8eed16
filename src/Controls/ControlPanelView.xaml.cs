/*
 * Turns a Sudoku control panel's buttons into events and state. The numbered toggle buttons work
 * as a single-choice picker that sets CurrentValue, and the command buttons raise the New, Clear,
 * Undo, Hint, Pause and Note events. Tagged text blocks show a count for each value, taken from a
 * ValueSet. The constructor sorts tagged children by their numeric tag, so the control for value k
 * sits at index k-1. Once loaded, the panel also handles the Pause key and Ctrl+Z through the
 * parent window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Sudoku.Helpers;
using Sudoku.Logic;
using Grid = System.Windows.Controls.Grid;

namespace Sudoku.Controls
{
    public partial class ControlPanelView : UserControl
    {
        private int? _CurrentValue;
        public int? CurrentValue
        {
            get { return _CurrentValue; }
            // Raises CurrentValueChanged on every assignment, including when the new value equals
            // the old one.
            set
            {
                this._CurrentValue = value;
                OnCurrentValueChanged(new RoutedEventArgs());
            }
        }

        private ValueSet _CurrentValueSet;
        public ValueSet CurrentValueSet
        {
            get { return _CurrentValueSet; }
            set
            {
                _CurrentValueSet = value;
                // A key of 1 writes to TextBlocks[0]. A count of 0 hides the block but keeps its
                // layout space (Hidden, not Collapsed).
                foreach (KeyValuePair<int, int> valueCount in _CurrentValueSet)
                {
                    TextBlocks[valueCount.Key - 1].Text = valueCount.Value.ToString();
                    TextBlocks[valueCount.Key - 1].Visibility = valueCount.Value > 0 ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        private Grid Content { get; }

        private TextBlock[] TextBlocks { get; }
        private ToggleButton[] NumericButtons { get; }

        public Window ParentWindow { get; private set; }

        public bool IsPauseMode { get; private set; }
        public bool IsPlaceNoteMode { get; private set; }

        public event RoutedEventHandler New;
        public event RoutedEventHandler Clear;
        public event RoutedEventHandler Undo;
        public event RoutedEventHandler Hint;
        public event RoutedEventHandler Pause;
        public event RoutedEventHandler Note;
        public event RoutedEventHandler CurrentValueChanged;

        public ControlPanelView()
        {
            InitializeComponent();

            // Gives a Grid-typed view of the XAML root. The Content property here hides
            // UserControl.Content.
            Content = base.Content as Grid;

            // Every TextBlock with a non-null Tag is treated as a count label. Tags are compared
            // as integers, so tags "3","1","2" sort to 1,2,3.
            var textBlocks = Content.Children.OfType<TextBlock>().Where(e => e.Tag != null).ToList();
            textBlocks.Sort((TextBlock a, TextBlock b) => int.Parse((string)a.Tag) - int.Parse((string)b.Tag));
            TextBlocks = textBlocks.ToArray();

            // Toggle buttons whose tags are not numbers, such as Pause and Note, are left out of
            // the number picker.
            var numericButtons = Content.Children.OfType<ToggleButton>().Where(e => IsNumberTag(e.Tag)).ToList();
            numericButtons.Sort((ToggleButton a, ToggleButton b) => int.Parse((string)a.Tag) - int.Parse((string)b.Tag));
            NumericButtons = numericButtons.ToArray();

            this.Loaded += ControlPanelView_Loaded;
        }

        private void ControlPanelView_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs on Loaded so the control is already in the visual tree. If no Window is
            // found, the keyboard shortcuts are never hooked.
            ParentWindow = this.Parent?.GetAncestor<Window>();
            if (ParentWindow != null)
                ParentWindow.PreviewKeyDown += ParentWindow_PreviewKeyDown;
        }

        private void ParentWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Pause on Pause key
            if (e.Key == Key.Pause)
            {
                // Setting IsChecked in code does not raise Click, so CommandClick never runs here.
                // The toggle, the mode flag and the Pause event are kept in step by hand.
                this.PauseButton.IsChecked = !this.PauseButton.IsChecked;
                IsPauseMode = !IsPauseMode;
                OnPause(new RoutedEventArgs());
            }
            // Undo on Ctrl + Z
            else if (!IsPauseMode && Keyboard.IsKeyDown(Key.LeftCtrl) && e.Key == Key.Z)
            {
                OnUndo(new RoutedEventArgs());
            }
        }

        private void NumberClick(object sender, RoutedEventArgs e)
        {
            var clickedNumberButton = sender as ToggleButton;
            if (IsNumberTag(clickedNumberButton.Tag))
            {
                // By the time Click fires, WPF has already flipped IsChecked. An unchecked state
                // therefore means the user cleared the current number, so CurrentValue becomes
                // null.
                if (!clickedNumberButton.IsChecked.Value)
                {
                    clickedNumberButton.IsChecked = false;
                    this.CurrentValue = null;
                }
                else
                {
                    // Keeps at most one number selected. Unchecking the other buttons in code
                    // raises no Click on them.
                    foreach (var numericButton in NumericButtons.Where(b => b != clickedNumberButton))
                        numericButton.IsChecked = false;
                    clickedNumberButton.IsChecked = true;
                    this.CurrentValue = int.Parse((string)clickedNumberButton.Tag);
                }
            }
        }

        private void CommandClick(object sender, RoutedEventArgs e)
        {
            // Button and ToggleButton are unrelated types, so at most one of the two branches
            // runs.
            if (sender is Button)
            {
                switch ((string)(sender as Button).Tag)
                {
                    case "New":
                        OnNew(e);
                        break;
                    case "Clear":
                        OnClear(e);
                        break;
                    case "Undo":
                        OnUndo(e);
                        break;
                    case "Hint":
                        OnHint(e);
                        break;
                }
            }
            if (sender is ToggleButton)
            {
                var clickedCommandButton = sender as ToggleButton;
                switch ((string)clickedCommandButton.Tag)
                {
                    case "Pause":
                        // The mode takes the toggle's state after the click has flipped it.
                        IsPauseMode = clickedCommandButton.IsChecked.Value;
                        OnPause(e);
                        break;
                    case "Note":
                        IsPlaceNoteMode = clickedCommandButton.IsChecked.Value;
                        OnNote(e);
                        break;
                }
            }
        }

        private void OnNew(RoutedEventArgs e)
        {
            // The button stays disabled while the New handlers run, so it cannot be clicked again
            // until they return.
            this.NewButton.IsEnabled = false;
            this.New?.Invoke(this, e);
            this.NewButton.IsEnabled = true;
        }
        private void OnClear(RoutedEventArgs e)
        {
            this.Clear?.Invoke(this, e);
        }
        private void OnUndo(RoutedEventArgs e)
        {
            this.Undo?.Invoke(this, e);
        }
        private void OnHint(RoutedEventArgs e)
        {
            this.Hint?.Invoke(this, e);
        }
        private void OnPause(RoutedEventArgs e)
        {
            if (IsPauseMode)
            {
                foreach (var button in Content.Children.OfType<Button>())
                    button.IsEnabled = false;
                // The pause toggle is left enabled, so pause mode can always be turned off again.
                foreach (var button in Content.Children.OfType<ToggleButton>().Except(this.PauseButton))
                    button.IsEnabled = false;
            }
            else
            {
                foreach (var button in Content.Children.OfType<Button>())
                    button.IsEnabled = true;
                foreach (var button in Content.Children.OfType<ToggleButton>().Except(this.PauseButton))
                    button.IsEnabled = true;
            }
            this.Pause?.Invoke(this, e);
        }
        private void OnNote(RoutedEventArgs e)
        {
            this.Note?.Invoke(this, e);
        }

        private void OnCurrentValueChanged(RoutedEventArgs e)
        {
            this.CurrentValueChanged?.Invoke(this, e);
        }

        private bool IsNumberTag(object tag)
        {
            if (tag == null)
                return false;
            // A tag of "7" passes; "Pause" fails.
            return int.TryParse((string)tag, out _);
        }
    }
}
