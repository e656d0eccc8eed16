/*
 * Draws one Sudoku cell: a digit, nine note marks N1 to N9, and a background whose colors come
 * from a CellViewColorScheme according to a set of state flags. The cell finds its owning GridView
 * only once it has loaded. Until then mouse input is ignored and Value writes stay local. Mouse
 * handlers set Highlighted and Pointed flags on this cell and related cells, and in click-to-place
 * mode they pass edits to GridView.SetCell or ToggleNote. Each State write fades to the colors
 * from CurrentBG and CurrentFG while the view is online, and SetColors applies them at once.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ColorBlending;
using Sudoku.Helpers;
using System.Windows.Markup;
using System.Collections.Generic;
using Sudoku.Logic;
using System.Linq;
using Grid = System.Windows.Controls.Grid;

namespace Sudoku.Controls
{
    /// <summary>
    /// Represents a visual representation of a single cell
    /// within a standard Suduko board.
    /// </summary>
    public partial class CellView : UserControl, IComponentConnector
    {
        /// <summary>
        /// Bit flags are combined with | and cleared with &amp; ~, so a cell can be, for example,
        /// Fixed | Highlighted | Pointed at once; Clear is the empty set.
        /// </summary>
        [Flags]
        public enum States
        {
            Clear = 0,
            Fixed = 1 << 0,
            Invalid = 1 << 1,
            Pointed = 1 << 2,
            Highlighted = 1 << 3,
            HighlightedValue = 1 << 4,
            PointedToValid = 1 << 5,
            PointedToInvalid = 1 << 6
        }

        /// <summary>
        /// The palette read by the color getters and the note setters; it must be set before State,
        /// NotesValid or CurrentBG and CurrentFG are used, and the constructor skips its brush
        /// setup without it.
        /// </summary>
        public static readonly DependencyProperty ColorSchemeProperty =
            DependencyProperty.Register("ColorScheme", typeof(CellViewColorScheme), typeof(CellView));

        public CellViewColorScheme ColorScheme
        {
            get { return (CellViewColorScheme)GetValue(ColorSchemeProperty); }
            set { SetValue(ColorSchemeProperty, value); }
        }

        /// <summary>
        /// Hides the base Content with a typed accessor that is null unless the root content is a
        /// Grid; SetColors and FadeColors paint this Grid's background, not the control's own.
        /// </summary>
        public new Grid Content { get { return base.Content as Grid; } }

        /// <summary>
        /// Set by CellView_Loaded; it stays null before loading or when no GridView encloses the
        /// cell, and then every mouse handler does nothing.
        /// </summary>
        public GridView View { get; private set; }

        public Location Location { get; set; }

        private int _Value;
        /// <summary>
        /// Once the view is known, writes go through to View.Data at this Location, so board data
        /// and display stay in step; zero or below hides the digit, e.g. 0 shows a blank cell while
        /// 7 shows "7".
        /// </summary>
        public int Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;

                if (View != null)
                    View.Data[Location] = value;

                ValueText.Text = value.ToString();
                ValueText.Visibility = value > 0
                    ? Visibility.Visible
                    : Visibility.Hidden;
            }
        }

        private States _State;
        /// <summary>
        /// When the view is missing or offline, only the flags are stored and colors lag until
        /// SetColors is called; while online, every assignment, including each |= and &amp;= in the
        /// mouse handlers, starts a new fade.
        /// </summary>
        public States State
        {
            get
            {
                return _State;
            }
            set
            {
                _State = value;

                if (View != null && View.IsOnline)
                    FadeColors();
            }
        }

        private HashSet<int> _Notes;
        /// <summary>
        /// Each digit d from 1 to 9 shows note Nd only if the set contains d; null hides all nine
        /// and other numbers are ignored. The set is kept by reference, so later changes to it are
        /// not shown until it is assigned again.
        /// </summary>
        public HashSet<int> Notes
        {
            get
            {
                return _Notes;
            }
            set
            {
                N1.Visibility = value != null && value.Contains(1) ? Visibility.Visible : Visibility.Hidden;
                N2.Visibility = value != null && value.Contains(2) ? Visibility.Visible : Visibility.Hidden;
                N3.Visibility = value != null && value.Contains(3) ? Visibility.Visible : Visibility.Hidden;
                N4.Visibility = value != null && value.Contains(4) ? Visibility.Visible : Visibility.Hidden;
                N5.Visibility = value != null && value.Contains(5) ? Visibility.Visible : Visibility.Hidden;
                N6.Visibility = value != null && value.Contains(6) ? Visibility.Visible : Visibility.Hidden;
                N7.Visibility = value != null && value.Contains(7) ? Visibility.Visible : Visibility.Hidden;
                N8.Visibility = value != null && value.Contains(8) ? Visibility.Visible : Visibility.Hidden;
                N9.Visibility = value != null && value.Contains(9) ? Visibility.Visible : Visibility.Hidden;

                _Notes = value;
            }
        }

        private HashSet<int> _NotesValid;
        /// <summary>
        /// Notes in this set get the scheme's Note color and all others NoteInvalid, so neither the
        /// value nor ColorScheme may be null; each assignment creates fresh brushes.
        /// </summary>
        public HashSet<int> NotesValid
        {
            get
            {
                return _NotesValid;
            }
            set
            {
                N1.Foreground = new SolidColorBrush(value.Contains(1) ? ColorScheme.Note : ColorScheme.NoteInvalid);
                N2.Foreground = new SolidColorBrush(value.Contains(2) ? ColorScheme.Note : ColorScheme.NoteInvalid);
                N3.Foreground = new SolidColorBrush(value.Contains(3) ? ColorScheme.Note : ColorScheme.NoteInvalid);
                N4.Foreground = new SolidColorBrush(value.Contains(4) ? ColorScheme.Note : ColorScheme.NoteInvalid);
                N5.Foreground = new SolidColorBrush(value.Contains(5) ? ColorScheme.Note : ColorScheme.NoteInvalid);
                N6.Foreground = new SolidColorBrush(value.Contains(6) ? ColorScheme.Note : ColorScheme.NoteInvalid);
                N7.Foreground = new SolidColorBrush(value.Contains(7) ? ColorScheme.Note : ColorScheme.NoteInvalid);
                N8.Foreground = new SolidColorBrush(value.Contains(8) ? ColorScheme.Note : ColorScheme.NoteInvalid);
                N9.Foreground = new SolidColorBrush(value.Contains(9) ? ColorScheme.Note : ColorScheme.NoteInvalid);
                _NotesValid = value;
            }
        }

        public CellView()
        {
            InitializeComponent();

            // Subscribed before the early return so the view is still found when no scheme is
            // available yet.
            Loaded += CellView_Loaded;

            if (ColorScheme == null)
                return;

            Background = new SolidColorBrush(ColorScheme.BackgroundClear);

            ValueText.Foreground = new SolidColorBrush(ColorScheme.ValueClear);

            N1.Foreground = new SolidColorBrush(ColorScheme.Note);
            N2.Foreground = new SolidColorBrush(ColorScheme.Note);
            N3.Foreground = new SolidColorBrush(ColorScheme.Note);
            N4.Foreground = new SolidColorBrush(ColorScheme.Note);
            N5.Foreground = new SolidColorBrush(ColorScheme.Note);
            N6.Foreground = new SolidColorBrush(ColorScheme.Note);
            N7.Foreground = new SolidColorBrush(ColorScheme.Note);
            N8.Foreground = new SolidColorBrush(ColorScheme.Note);
            N9.Foreground = new SolidColorBrush(ColorScheme.Note);
        }

        private void CellView_Loaded(object sender, RoutedEventArgs e)
        {
            // Walks up from the parent at load time because the element tree above the cell is
            // complete by then.
            View = Parent.GetAncestor<GridView>();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (View != null)
            {
                // In hover mode pointing follows the mouse; click-to-place mode does its pointing
                // in OnMouseLeftButtonDown instead.
                if (!View.IsClickToPlaceMode)
                {
                    View.PointedLocation = Location;
                    // OnMouseLeave removes the flag from the same row and column sets, so the two
                    // handlers must stay symmetrical or stray highlights remain.
                    foreach (CellView cell in Location.RowRelated.Select(l => View.Cells[l]))
                        cell.State |= States.Highlighted;
                    foreach (CellView cell in Location.ColumnRelated.Select(l => View.Cells[l]))
                        cell.State |= States.Highlighted;
                    State |= States.Pointed;
                }
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (View != null)
            {
                if (!View.IsClickToPlaceMode)
                {
                    foreach (CellView cell in Location.RowRelated.Select(l => View.Cells[l]))
                        cell.State &= ~States.Highlighted;
                    foreach (CellView cell in Location.ColumnRelated.Select(l => View.Cells[l]))
                        cell.State &= ~States.Highlighted;
                    View.PointedLocation = null;
                    State &= ~States.Pointed;
                }
            }
            base.OnMouseLeave(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (View != null)
            {
                if (View.IsClickToPlaceMode)
                {
                    // The selection persists after the mouse leaves, so the old Highlighted and
                    // Pointed flags are cleared on every cell before the new selection is marked.
                    foreach (CellView cell in View.Cells)
                        cell.State &= ~(States.Highlighted | States.Pointed);

                    View.PointedLocation = Location;

                    // Unlike hover mode, this highlights Location.Related rather than only the row
                    // and column.
                    foreach (CellView cell in Location.Related.Select(l => View.Cells[l]))
                        cell.State |= States.Highlighted;

                    State |= States.Pointed;

                    // A chosen value of null or 0 only moves the selection. Otherwise note mode
                    // toggles that note, a blank cell receives the value, and a filled cell is
                    // cleared whatever it holds: with 5 chosen, a blank cell becomes 5 and a cell
                    // holding 3 becomes 0.
                    if (View.ClickToPlaceValue.HasValue && View.ClickToPlaceValue.Value != 0)
                    {
                        if (View.IsPlaceNoteMode)
                            View.ToggleNote(Location, View.ClickToPlaceValue.Value);
                        else if (Value == 0)
                            View.SetCell(Location, View.ClickToPlaceValue.Value);
                        else
                            View.SetCell(Location, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Pointed takes precedence over Highlighted, and Fixed picks the base color that any
        /// highlight is mixed into.
        /// </summary>
        public Color CurrentBG
        {
            get
            {
                // Alpha used to mix Highlight over the base color; both mixes are computed on each
                // call even when neither is returned.
                byte al = 72;

                bool pointed = _State.HasFlag(States.Pointed);
                bool fixd = _State.HasFlag(States.Fixed);
                bool highlighted = _State.HasFlag(States.Highlighted);

                Color highlight = ColorScheme.Highlight;
                Color pointedBG = ColorScheme.BackgroundPointed;
                Color clearBG = ColorScheme.BackgroundClear;
                Color fixedBG = ColorScheme.BackgroundFixed;
                Color clearHighlighted = AlphaBlending.Blend(clearBG, highlight, al);
                Color fixedHighlighted = AlphaBlending.Blend(fixedBG, highlight, al);

                // A pointed fixed cell gets the same color as a highlighted fixed cell, so
                // BackgroundPointed appears only on editable cells.
                if (pointed)
                {
                    if (!fixd)
                        return pointedBG;
                    return fixedHighlighted;
                }
                else
                {
                    if (!fixd)
                    {
                        if (!highlighted)
                            return clearBG;
                        return clearHighlighted;
                    }
                    else
                    {
                        if (!highlighted)
                            return fixedBG;
                        return fixedHighlighted;
                    }
                }
            }
        }

        /// <summary>
        /// Invalid outranks Fixed, so a fixed cell flagged invalid still shows ValueInvalid.
        /// </summary>
        public Color CurrentFG
        {
            get
            {
                if (_State.HasFlag(States.Invalid))
                    return ColorScheme.ValueInvalid;
                else
                {
                    if (!_State.HasFlag(States.Fixed))
                        return ColorScheme.ValueClear;
                    else
                        return ColorScheme.ValueFixed;
                }
            }
        }

        /// <summary>
        /// Applies the target colors at once through new brushes, with no animation; this also
        /// gives FadeColors the solid brushes it reads from.
        /// </summary>
        public void SetColors()
        {
            Content.Background = new SolidColorBrush(CurrentBG);
            ValueText.Foreground = new SolidColorBrush(CurrentFG);
        }

        private void FadeColors()
        {
            // Both brushes must be SolidColorBrush, or the casts yield null and the reads throw.
            // Reading Color from an animating brush returns its current animated value, so a fade
            // interrupted by another state change continues from the on-screen color instead of
            // jumping.
            Color curBG = (Content.Background as SolidColorBrush).Color;
            Color curFG = (ValueText.Foreground as SolidColorBrush).Color;

            Color targBG = CurrentBG;
            Color targFG = CurrentFG;

            Duration dur = new Duration(TimeSpan.FromMilliseconds(166));

            // With AccelerationRatio 0.5, each 166 ms fade speeds up over its first half and then
            // runs at a steady rate; starting a new animation on the same property replaces the
            // one that is running.
            ColorAnimation fadeBG = new ColorAnimation(curBG, targBG, dur) { AccelerationRatio = 0.5 };
            ColorAnimation fadeFG = new ColorAnimation(curFG, targFG, dur) { AccelerationRatio = 0.5 };

            Content.Background.BeginAnimation(SolidColorBrush.ColorProperty, fadeBG);
            ValueText.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, fadeFG);
        }
    }
}
