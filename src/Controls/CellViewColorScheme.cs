/*
 * Holds the colors a CellView paints with as dependency properties, so a scheme can be declared
 * and styled in XAML and still read through plain properties. CellView picks background, digit and
 * note colors from it by cell state and blends Highlight over the background of highlighted cells.
 */
using System.Windows;
using System.Windows.Media;

namespace Sudoku.Controls
{
    /// <summary>
    /// No registration supplies metadata, so an unset color reads as the default Color value.
    /// </summary>
    public class CellViewColorScheme : DependencyObject
    {
        /// <summary>
        /// CurrentBG uses BackgroundClear for editable cells, BackgroundFixed for fixed ones and
        /// BackgroundPointed for the pointed editable cell.
        /// </summary>
        public static DependencyProperty BackgroundClearProperty =
            DependencyProperty.Register("BackgroundClear", typeof(Color), typeof(CellViewColorScheme));
        public static DependencyProperty BackgroundFixedProperty =
            DependencyProperty.Register("BackgroundFixed", typeof(Color), typeof(CellViewColorScheme));
        public static DependencyProperty BackgroundPointedProperty =
            DependencyProperty.Register("BackgroundPointed", typeof(Color), typeof(CellViewColorScheme));
        public static DependencyProperty BackgroundFixedPointedProperty =
            DependencyProperty.Register("BackgroundFixedPointed", typeof(Color), typeof(CellViewColorScheme));

        /// <summary>
        /// Digit colors, chosen in CurrentFG with ValueInvalid taking priority over ValueFixed.
        /// </summary>
        public static DependencyProperty ValueClearProperty =
            DependencyProperty.Register("ValueClear", typeof(Color), typeof(CellViewColorScheme));
        public static DependencyProperty ValueFixedProperty =
            DependencyProperty.Register("ValueFixed", typeof(Color), typeof(CellViewColorScheme));
        public static DependencyProperty ValueInvalidProperty =
            DependencyProperty.Register("ValueInvalid", typeof(Color), typeof(CellViewColorScheme));

        /// <summary>
        /// NotesValid paints the notes it contains with Note and the rest with NoteInvalid.
        /// </summary>
        public static DependencyProperty NoteProperty =
            DependencyProperty.Register("Note", typeof(Color), typeof(CellViewColorScheme));
        public static DependencyProperty NoteInvalidProperty =
            DependencyProperty.Register("NoteInvalid", typeof(Color), typeof(CellViewColorScheme));

        /// <summary>
        /// Mixed at alpha 72 over the clear or fixed background to mark highlighted cells.
        /// </summary>
        public static DependencyProperty HighlightProperty =
            DependencyProperty.Register("Highlight", typeof(Color), typeof(CellViewColorScheme));
        
        public static DependencyProperty FlashProperty =
            DependencyProperty.Register("Flash", typeof(Color), typeof(CellViewColorScheme));

        /// <summary>
        /// Each wrapper only forwards to GetValue and SetValue, so values that come from bindings
        /// or styles are read here as well.
        /// </summary>
        public Color BackgroundClear
        {
            get { return (Color)GetValue(BackgroundClearProperty); }
            set { SetValue(BackgroundClearProperty, value); }
        }

        public Color BackgroundFixed
        {
            get { return (Color)GetValue(BackgroundFixedProperty); }
            set { SetValue(BackgroundFixedProperty, value); }
        }

        public Color BackgroundPointed
        {
            get { return (Color)GetValue(BackgroundPointedProperty); }
            set { SetValue(BackgroundPointedProperty, value); }
        }

        public Color BackgroundFixedPointed
        {
            get { return (Color)GetValue(BackgroundFixedPointedProperty); }
            set { SetValue(BackgroundFixedPointedProperty, value); }
        }

        public Color ValueClear
        {
            get { return (Color)GetValue(ValueClearProperty); }
            set { SetValue(ValueClearProperty, value); }
        }

        public Color ValueFixed
        {
            get { return (Color)GetValue(ValueFixedProperty); }
            set { SetValue(ValueFixedProperty, value); }
        }

        public Color ValueInvalid
        {
            get { return (Color)GetValue(ValueInvalidProperty); }
            set { SetValue(ValueInvalidProperty, value); }
        }

        public Color Note
        {
            get { return (Color)GetValue(NoteProperty); }
            set { SetValue(NoteProperty, value); }
        }

        public Color NoteInvalid
        {
            get { return (Color)GetValue(NoteInvalidProperty); }
            set { SetValue(NoteInvalidProperty, value); }
        }

        public Color Highlight
        {
            get { return (Color)GetValue(HighlightProperty); }
            set { SetValue(HighlightProperty, value); }
        }

        public Color Flash
        {
            get { return (Color)GetValue(FlashProperty); }
            set { SetValue(FlashProperty, value); }
        }
    }
}
