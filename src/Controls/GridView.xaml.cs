using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sudoku.Helpers;
using Sudoku.Logic;
using Grid = System.Windows.Controls.Grid;

namespace Sudoku.Controls
{
    public partial class GridView : UserControl
    {
        #region Nested types

        public class CellRoutedEventArgs : RoutedEventArgs
        {
            public Location Location { get; private set; }
            public int Value { get; private set; }

            public CellRoutedEventArgs(Location location, int value)
            {
                Location = location;
                Value = value;
            }
        }

        // this contains the bare minimum needed to save a game
        public class CellChange
        {
            /// <summary>
            /// A snapshot taken before a cell changes. Notes are copied because ToggleNote edits
            /// the cell's set in place, which would otherwise alter the saved entry too.
            /// </summary>
            public int Location { get; private set; }
            public int Value { get; private set; }
            public HashSet<int> Notes { get; private set; }

            public CellChange(CellView cell) // convert cell to change
            {
                Location = (int)cell.Location;
                Notes = cell.Notes != null ? new HashSet<int>(cell.Notes) : new HashSet<int>();
                Value = cell.Value;
            }

            /// <summary>
            /// Keeps the given notes set as it is, without copying.
            /// </summary>
            public CellChange(int location, int value, HashSet<int> notes) // construct a new change
            {
                Location = location;
                Value = value;
                Notes = notes;
            }
        }

        // The serialized state of all cells in the grid
        public struct State
        {
            /// <summary>
            /// The arrays follow Cells order. Fixed holds the givens and Editable the player
            /// values, each with zero elsewhere. Notes is null for fixed cells.
            /// </summary>
            public Logic.Grid.Topology Topology;
            public int[] Fixed;
            public int[] Editable;
            public HashSet<int>[] Notes;
            public CellChange[] UndoStack;
        }

        #endregion Nested types

        internal Properties.Settings Settings { get { return Properties.Settings.Default; } }

        private bool GridGeneratorRestartRequested = false;

        // CELLS: visual cells
        public CellViewCollection Cells { get; private set; }

        // this is a convenience for all game logic checks
        public IEnumerable<CellView> UnlockedCells { get { return this.Cells?.Where(cell => !cell.State.HasFlag(CellView.States.Fixed)); } }

        // the game board
        public GridViewData Data { get; private set; } // this is a useful abstraction to get values

        // visual and audio fx behind the game board
        public GridViewFX FX { get; }

        // INFO: things about the game
        public bool IsOnline // false while a new grid is generated; true when new grid ready; will make cells colored
        {
            get { return _IsOnline; }
            // SetColors runs before the flag changes, so cells repaint at once, and only later
            // state changes fade while online. Throws if set before Cells exists.
            set { foreach (var cell in Cells) cell.SetColors(); _IsOnline = value; }
        }
        private bool _IsOnline = false;
        // this game has started, and is not just sitting there
        public bool IsStarted { get; set; } = false;
        // go easy mode for kiddos
        public bool IsClickToPlaceMode { get { return _IsClickToPlaceMode; } set { if (!value) foreach (var c in Cells) c.State &= ~(CellView.States.PointedToValid | CellView.States.PointedToInvalid); _IsClickToPlaceMode = value; } }
        private bool _IsClickToPlaceMode = false;
        // note mode - typed values become notes
        public bool IsPlaceNoteMode { get; set; } = false;
        // undo the last change
        public bool IsUndoAvailable { get { return UndoStack.Count > 0; } }
        // which value is going in to this cell?
        public int? ClickToPlaceValue { get; set; }

        // INPUT: settings for game generation
        public Logic.Grid.Topology Topology { get; set; }                                                          // this will be consumed in creation, changes don't affect anything
        /// <summary>
        /// Once cells exist, every assignment starts a new puzzle, and the value is saved to
        /// settings each time.
        /// </summary>
        public Logic.Grid.Difficulty Difficulty                                                                   // this should never be changed directly afterwards; it goes on settings
        {
            get { return _Difficulty; }
            set
            {
                _Difficulty = value;
                if (Cells != null)
                    New();
                Settings.LastDifficulty = value.ToString();
                Settings.Save();
            }
        }
        private Logic.Grid.Difficulty _Difficulty;

        // EVENTS: game board events
        public event EventHandler Complete; // fires when loading is completed
        public event EventHandler GridCreateRequested; // fires when a new grid has been requested
        public event EventHandler Ready; // fires when the grid generation is finished, or when the grid is loaded
        public event EventHandler Hint; // fires when a hint has been performed
        public event EventHandler Start; // fires when any non-old value has been set

        public event EventHandler<CellRoutedEventArgs> ValueAdded; // fires when a value is placed on the board
        public event EventHandler<CellRoutedEventArgs> ValueInvalid; // fires when a value is placed on the board that is wrong
        public event EventHandler ValueRemoved; // fires when a value is removed from the board

        public event EventHandler<CellRoutedEventArgs> NoteAdded; // fires when a non-value is placed on a cell
        public event EventHandler<CellRoutedEventArgs> NoteInvalid; // fires when a non-value is placed on a cell that contradicts its square
        public event EventHandler NoteRemoved; // fires when a note is removed from on a cell

        public event EventHandler<CellRoutedEventArgs> RowCompleted; // fires when a value is completed in a particular row
        public event EventHandler<CellRoutedEventArgs> ColumnCompleted; // fires when a value is completed in a particular column
        public event EventHandler<CellRoutedEventArgs> SubgridCompleted; // fires when a value is completed in a particular subgrid
        public event EventHandler<CellRoutedEventArgs> Solved; // fires when the board has been correctly solved

        public Window ParentWindow { get; private set; }
        public Location? PointedLocation { get; set; }

        public GridView()
        {
            InitializeComponent();
            FX = new GridViewFX(this);
            this.Loaded += GridView_Loaded;
        }

        /// <summary>
        /// Generates puzzles off the UI thread. Cancellation lets New restart a run in progress.
        /// </summary>
        internal BackgroundWorker GridGenerator = new BackgroundWorker()
        {
            WorkerSupportsCancellation = true,
            WorkerReportsProgress = true,
        };

        /// <summary>
        /// Holds cell snapshots taken before each change, newest on top. It is replaced wholesale
        /// when a state is loaded.
        /// </summary>
        private Stack<CellChange> UndoStack = new Stack<CellChange>();

        // first 4 lines of the numpad overlap, while preserving functionality, as per http://en.wikipedia.org/wiki/NumLock
        // the symbols are Insert, End, Down, PageDown, Left, Center, Right, Home, Up, PageUp respectively
        private Dictionary<Key, int> NumericKeys = new Dictionary<Key, int>()
        {
            [Key.D0] = 0,
            [Key.Delete] = 0,
            [Key.Back] = 0,
            [Key.D1] = 1,
            [Key.D2] = 2,
            [Key.D3] = 3,
            [Key.D4] = 4,
            [Key.D5] = 5,
            [Key.D6] = 6,
            [Key.D7] = 7,
            [Key.D8] = 8,
            [Key.D9] = 9,
            [Key.NumPad0] = 0,
            [Key.NumPad1] = 1,
            [Key.NumPad2] = 2,
            [Key.NumPad3] = 3,
            [Key.NumPad4] = 4,
            [Key.NumPad5] = 5,
            [Key.NumPad6] = 6,
            [Key.NumPad7] = 7,
            [Key.NumPad8] = 8,
            [Key.NumPad9] = 9,
        };
        /// <summary>
        /// These are the navigation keys the keypad reports with NumLock off, mapped back to 0 to
        /// 9. The keyboard handler uses them only to toggle notes.
        /// </summary>
        private Dictionary<Key, int> ShiftNumericKeys = new Dictionary<Key, int>()
        {
            [Key.Insert] = 0,
            [Key.End] = 1,
            [Key.Down] = 2,
            [Key.Next] = 3,
            [Key.Left] = 4,
            [Key.Clear] = 5,
            [Key.Right] = 6,
            [Key.Home] = 7,
            [Key.Up] = 8,
            [Key.Prior] = 9,
        };

        /// <summary>
        /// These test the key just pressed, while IsShiftPressed and IsCtrlPressed read the held
        /// modifier state.
        /// </summary>
        private bool IsShift(KeyEventArgs e) { return e.Key == Key.LeftShift || e.Key == Key.RightShift; }
        private bool IsCtrl(KeyEventArgs e) { return e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl; }
        private bool IsShiftPressed { get { return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift); } }
        private bool IsCtrlPressed { get { return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl); } }

        // one time setup for things that need parent, grids, etc
        // this is called when the GridView is shown, also
        void GridView_Loaded(object sender, RoutedEventArgs e)
        {
            // Build comes first because everything below reads Data or Cells. The worker is given
            // to Data and wired before Complete is raised, so listeners can call New at once.
            Build();

            this.ParentWindow = this.Parent?.GetAncestor<Window>();
            this.IsEnabledChanged += GridView_IsEnabledChanged;

            if (ParentWindow != null)
                ParentWindow.PreviewKeyDown += ParentWindow_PreviewKeyDown;

            Data.BackgroundWorker = GridGenerator;
            GridGenerator.DoWork += GridGenerator_DoWork;
            GridGenerator.ProgressChanged += GridGenerator_ProgressChanged;
            GridGenerator.RunWorkerCompleted += GridGenerator_RunWorkerCompleted;

            OnComplete(EventArgs.Empty);
        }

        // we need a new puzzle on the board, or if it's busy, queue up a restart
        public void New()
        {
            // The designer gets no generation run.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // Raised, with its effect, even when only a restart is queued.
            OnGridCreateRequested(EventArgs.Empty);

            if (GridGenerator.IsBusy == false)
            {
                GridGeneratorRestartRequested = false;

                foreach (var cell in Cells)
                {
                    // Value also writes zero into Data once the cell has found its View. Notes and
                    // NotesValid share one empty set.
                    cell.Value = 0;
                    cell.Notes = new HashSet<int>();
                    cell.NotesValid = cell.Notes;

                    cell.State = CellView.States.Clear;
                }

                UndoStack.Clear();

                // Setting this false repaints the cells at once and stops fades until the new grid
                // is ready.
                IsOnline = false;
                IsStarted = false;

                GridGenerator.RunWorkerAsync(); // go
            }
            else
            {
                // Repeated calls while busy only set the flag again. RunWorkerCompleted sees it
                // and calls New, which then starts a fresh run.
                GridGeneratorRestartRequested = true; // restart once the generator has stopped
                GridGenerator.CancelAsync();
            }
        }

        // zooms past the busy work, so the user can get straight to work
        public void StartNow()
        {
            this.OnStart(new RoutedEventArgs());
        }

        // if the game generator is ready, try to give a hint
        public void GetHint()
        {
            if (GridGenerator.IsBusy == true)
                return;

            // Ignored while generating. OnHint is raised even when no hint is found, and that also
            // marks the game started.
            var cell = Data.GetHint();
            if (cell != null)
                SetCell(cell.Value.Location, cell.Value.Value);

            OnHint(new RoutedEventArgs());
        }

        // a value is selected by the sidebar, or keyboard or click
        public void SetCell(Location location, int value)
        {
            var cell = Cells[location];
            // An unchanged value returns before anything is pushed, so no empty undo entries build
            // up.
            if (value == cell.Value) // same value is a no-op
                return;

            if (cell.State.HasFlag(CellView.States.Fixed)) // can't set a fixed cell
                return;

            // The snapshot precedes the change so Undo restores the old value and notes.
            UndoStack.Push(new CellChange(cell));

            var e = new CellRoutedEventArgs(location, value);

            if (value == 0) // clearing cells
            {
                cell.State &= ~CellView.States.Invalid;
                cell.Value = 0;
                OnValueRemoved(e);
            }
            else // setting new values
            {
                cell.Value = value;
                // The cell's own value is already in Data here, so this check relies on Related
                // not containing location. A conflicting value stays on the board and is only
                // flagged.
                if (location.Related.Select(l => Data[l]).Any(r => r == value)) // value invalid
                    OnValueInvalid(e);
                else // value valid
                {
                    foreach (var loc in location.Related) // remove related notes of the same value
                    {
                        // A new set is assigned so the Notes setter hides the removed note. The
                        // related cells' NotesValid are left as they were.
                        if (Cells[loc].Notes.Contains(value))
                            Cells[loc].Notes = new HashSet<int>(Cells[loc].Notes.Except(value));
                    }
                    OnValueAdded(e);
                }
            }
        }

        // a note is selected by the sidebar, or keyboard or click
        // set it on if it is off, set it off if it is on
        public void ToggleNote(Location location, int value)
        {
            var cell = Cells[location];
            if (cell.State.HasFlag(CellView.States.Fixed)) // can't note a fixed cell
                return;

            // Every call pushes a snapshot, even one that clears notes that are already empty.
            UndoStack.Push(new CellChange(cell));

            var e = new CellRoutedEventArgs(location, value);

            // cell.Notes is edited in place and then assigned back, so the setter refreshes
            // visibility.
            var notes = cell.Notes;
            var valid_notes = new HashSet<int>();

            if (value == 0) // clearing notes
            {
                notes.Clear();
                valid_notes.Clear();

                cell.Notes = notes;
                cell.NotesValid = valid_notes;

                OnNoteRemoved(e);
            }
            else if (notes.Contains(value)) // existing note
            {
                // NotesValid keeps the removed entry. It only colors notes, and a hidden note
                // shows nothing.
                notes.Remove(value);
                cell.Notes = notes;

                OnNoteRemoved(e);
            }
            else // new note
            {
                notes.Add(value);
                // Validity is recomputed for every note, since values placed after the last toggle
                // may have made older notes invalid.
                foreach (var note in notes)
                    if (Data.IsValidCandidate(note, location))
                        valid_notes.Add(note);

                cell.Notes = notes;
                cell.NotesValid = valid_notes;

                if (valid_notes.Contains(value))
                    OnNoteAdded(e);
                else
                    OnNoteInvalid(e);
            }
        }

        // an undo is triggered by the sidbar
        public void Undo()
        {
            // Undo is blocked while a grid is generating.
            if (GridGenerator.IsBusy == true)
                return;

            if (UndoStack.Count > 0)
            {
                var change = UndoStack.Pop();
                var cell = Cells[change.Location];

                cell.Value = change.Value;
                cell.Notes = change.Notes;
                // Note validity is rebuilt against the current board instead of being saved with
                // the snapshot.
                cell.NotesValid = new HashSet<int>(change.Notes.Where(note => Data.IsValidCandidate(note, cell.Location)));

                // Only this cell's Invalid flag is recomputed, from the restored value and its
                // related cells.
                if (!cell.State.HasFlag(CellView.States.Fixed) && change.Value > 0 && cell.Location.Related.Any(l => Data[l] == change.Value)) // restored value invalid
                    cell.State |= CellView.States.Invalid;
                else
                    cell.State &= ~CellView.States.Invalid;
            }
        }

        // the autonote button, pressed by the user
        public void AutoNotes()
        {
            if (GridGenerator.IsBusy == true)
                return;

            foreach (var kvp in Data.GetCandidates())
            {
                // Only empty cells take candidates. Both properties get the same set, so every
                // note shows the valid color. No undo entries are pushed.
                if (Data[kvp.Key] < 1)
                {
                    Cells[kvp.Key].Notes = kvp.Value; // will display
                    Cells[kvp.Key].NotesValid = kvp.Value; // will constrain possibilities
                }
            }
        }

        // the clear button, pressed by the user, deletes in game progress, and goes back to how the grid was originally generated
        public void Clear()
        {
            if (GridGenerator.IsBusy == true)
                return;

            // Clearing discards all undo history, since the snapshots refer to the progress being
            // removed.
            UndoStack.Clear();

            foreach (var cell in UnlockedCells)
            {
                cell.Value = 0;
                cell.Notes = new HashSet<int>();
                cell.NotesValid = new HashSet<int>();

                // Also drops Invalid, Pointed and Highlighted. Fixed cells are not touched.
                cell.State = CellView.States.Clear;
            }

            FX.PickUpCells();

            IsStarted = false;
        }

        // CONTENT

        private void Build()
        {
            // Data comes first because Divide and PlaceElements read Data.Map. The collection
            // reads the borders that PlaceElements adds.
            Data = new GridViewData(this);
            Populate();
            Cells = new CellViewCollection(this);
        }

        private void Populate()
        {
            Divide();
            PlaceElements();
        }

        // we're just gonna divvy up the grid as best we can here
        private void Divide()
        {
            var grid = this.Content as Grid; // this will be the root grid
            // Vmax equal star rows and columns give a square of equal cells.
            for (int i = 0, n = Data.Map.Vmax; i < n; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            }
        }

        // fill those guys in
        private void PlaceElements(int s = 3)
        {
            var grid = this.Content as Grid;
            int columns = grid.ColumnDefinitions.Count;
            int rows = grid.RowDefinitions.Count;
            double thin = 1;
            double thick = 4;

            for (int i = 0; i < rows; i++)
                for (int l = 0; l < columns; l++)
                {
                    // s is the subgrid side, and a side is thick where it borders another subgrid.
                    // With s = 3, columns 0, 3 and 6 are thick on the left, and 2, 5 and 8 on the
                    // right, since (l - 2) % 3 is 0 only for those. An s of zero or less uses thin
                    // margins everywhere and avoids a modulo by zero.
                    var border = new Border()
                    {
                        BorderBrush = null,
                        Margin = s <= 0 ? new Thickness(thin) : new Thickness((l % s == 0) ? thick : thin, (i % s == 0) ? thick : thin, ((l - (s - 1)) % s == 0) ? thick : thin, ((i - (s - 1)) % s == 0) ? thick : thin),
                    };

                    // Cells start Fixed with value 0. View is still null, so nothing reaches Data
                    // here. They are added row by row, the order CellViewCollection indexes by
                    // Location.Offset.
                    var cell = new CellView()
                    {
                        Location = new Location(Data.Map, l, i),
                        Value = 0,
                        Notes = new HashSet<int>(),
                        State = CellView.States.Fixed,
                    };

                    border.Child = cell;

                    Grid.SetColumn(border, l);
                    Grid.SetRow(border, i);

                    grid.Children.Add(border);
                }
        }

        // THE INFORMATION SUPERHIGHWAY

        void GridGenerator_ProgressChanged(object sender, ProgressChangedEventArgs e) { this.Dispatcher.BeginInvoke((Action)(() => FX.PlacePercent(e.ProgressPercentage))); }

        /// <summary>
        /// A disabled board is drawn at half opacity.
        /// </summary>
        void GridView_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) { this.Opacity = IsEnabled ? 1 : 0.5; }

        // the keyboard is forwarded from the parent window.  we don't have OS focus here.
        void ParentWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A bare Shift or Ctrl press does nothing; their held state is read below through
            // IsShiftPressed.
            if (IsShift(e) || IsCtrl(e)) // only on non-control keys
                return;

            if (!IsEnabled)
                return;

            // Shift or note mode turns digit keys into note toggles. 0, Delete and Back clear all
            // notes of the pointed cell.
            if (IsShiftPressed || IsPlaceNoteMode) // make notes by keyboard
            {
                if (PointedLocation != null && NumericKeys.ContainsKey(e.Key))
                    ToggleNote(PointedLocation.Value, NumericKeys[e.Key]);
            }
            else // place values by keyboard
            {
                // Decimal asks for a hint even with no pointed cell.
                if (e.Key == Key.Decimal)
                    GetHint();
                else if (PointedLocation != null)
                {
                    if (NumericKeys.ContainsKey(e.Key))
                        SetCell(PointedLocation.Value, NumericKeys[e.Key]);
                    else if (ShiftNumericKeys.ContainsKey(e.Key))
                        ToggleNote(PointedLocation.Value, ShiftNumericKeys[e.Key]);
                }
            }
        }

        // the grid generation thread
        void GridGenerator_DoWork(object sender, DoWorkEventArgs e)
        {
            // Lowest priority so generation yields to the UI thread.
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;

            // Runs on the worker thread, so Data.Create must not touch any cell or other UI
            // element.
            Data.Create(Difficulty);
        }

        // the grid generation thread has just finished, there's an extra completed event for when the grid is loaded
        void GridGenerator_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A restart request is checked first, and New clears the flag before starting. A run
            // cancelled without one does nothing.
            if (GridGeneratorRestartRequested) // someone blocked us
                New();
            else if ((sender as BackgroundWorker).CancellationPending == false) // generator finished
            {
                // IsOnline becomes true only after the cells hold the new data, so the first
                // repaint shows the finished puzzle.
                Data.LoadLogical(); // saves the cells
                Data.ApplyMask(); // hides the data
                IsOnline = true;

                OnReady(new RoutedEventArgs());
            }
        }

        // events called on the panel itself to execute -like- an event

        void OnComplete(EventArgs e) { if (Complete != null) Complete(this, e); }

        void OnGridCreateRequested(EventArgs e)
        {
            FX.ExplodeCells();
            if (GridCreateRequested != null)
                GridCreateRequested(this, e);
        }

        void OnReady(RoutedEventArgs e)
        {
            FX.PickUpCells();

            if (Ready != null)
                Ready(this, e);
        }

        void OnHint(RoutedEventArgs e)
        {
            OnStart(e); // implies start
            if (Hint != null)
                Hint(this, e);
        }

        void OnStart(RoutedEventArgs e)
        {
            // Start fires once per game; New and Clear reset IsStarted.
            if (!IsStarted && Start != null)
                Start(this, e);

            IsStarted = true;
        }

        void OnValueAdded(CellRoutedEventArgs e)
        {
            OnStart(e); // implies start

            // Removes any Invalid flag left by an earlier wrong value in this cell.
            Cells[e.Location].State &= ~CellView.States.Invalid;

            if (ValueAdded != null)
                ValueAdded(this, e);

            // Completion checks run before the cell's notes are cleared, and row, column and
            // subgrid events are raised before Solved.
            if (Data.CompletesRow(e.Value, e.Location))
                OnRowCompleted(e);
            if (Data.CompletesColumn(e.Value, e.Location))
                OnColumnCompleted(e);
            if (Data.CompletesSubgrid(e.Value, e.Location))
                OnSubgridCompleted(e);

            Cells[e.Location].Notes = new HashSet<int>();
            Cells[e.Location].Value = e.Value;
            FX.Interface();

            if (e.Value != 0)
            {
                IsStarted = true;
                OnStart(e);
            }

            if (Data.IsSolved)
                OnSolved(e);
        }

        void OnValueInvalid(CellRoutedEventArgs e)
        {
            OnStart(e); // implies start
            Cells[e.Location].State |= CellView.States.Invalid;

            FX.Taze();

            if (ValueInvalid != null)
                ValueInvalid(this, e);
        }

        void OnValueRemoved(RoutedEventArgs e)
        {
            if (ValueRemoved != null)
                ValueRemoved(this, e);
        }

        void OnNoteAdded(CellRoutedEventArgs e)
        {
            OnStart(e); // implies start

            if (NoteAdded != null)
                NoteAdded(this, e);
        }

        void OnNoteInvalid(CellRoutedEventArgs e)
        {
            OnStart(e); // implies start

            FX.Taze();

            if (NoteInvalid != null)
                NoteInvalid(this, e);
        }

        void OnNoteRemoved(RoutedEventArgs e)
        {
            if (NoteRemoved != null)
                NoteRemoved(this, e);
        }

        void OnRowCompleted(CellRoutedEventArgs e)
        {
            FX.Flash(e.Location.Row);

            if (RowCompleted != null)
                RowCompleted(this, e);
        }

        void OnColumnCompleted(CellRoutedEventArgs e)
        {
            FX.Flash(e.Location.Column);

            if (ColumnCompleted != null)
                ColumnCompleted(this, e);
        }

        void OnSubgridCompleted(CellRoutedEventArgs e)
        {
            FX.Flash(e.Location.Subgrid);

            if (SubgridCompleted != null)
                SubgridCompleted(this, e);
        }

        void OnSolved(CellRoutedEventArgs e)
        {
            FX.DropCells();

            if (Solved != null)
                Solved(this, e);
        }

        public State CurrentState
        {
            get
            {
                // Stack.ToArray lists newest first: after pushing a then b it gives b, a. Notes
                // holds the cells' own sets, not copies.
                return new State()
                {
                    Topology = Topology,
                    Fixed = Cells.Select(i => i.State.HasFlag(CellView.States.Fixed) ? i.Value : 0).ToArray(),
                    Editable = Cells.Select(i => !i.State.HasFlag(CellView.States.Fixed) ? i.Value : 0).ToArray(),
                    Notes = Cells.Select(i => (i.State.HasFlag(CellView.States.Fixed)) ? null : (i.Notes)).ToArray(),
                    UndoStack = UndoStack.ToArray(),
                };
            }
            set
            {
                // Cells are emptied first so stale values and flags do not remain. Each Value
                // write also resets Data once View is set.
                foreach (var cell in Cells)
                {
                    cell.State = CellView.States.Clear;
                    cell.Value = 0;
                }

                Data.Load(value.Fixed);
                Data.LoadLogical();
                Data.ApplyMask();

                // Only positive editable entries are placed, through the cells, whose Value setter
                // also writes Data.
                var grid = new Logic.Grid(value.Editable, Data.Map);
                foreach (var location in Data.Map.Locations)
                {
                    if (grid[location] > 0)
                        Cells[location].Value = grid[location];
                }

                // value.Notes must follow Data.Map.Locations order, the order CurrentState wrote
                // them in.
                var notes = value.Notes.Zip(Data.Map.Locations, (a, b) => new { Location = b, Notes = a });
                foreach (var i in notes)
                    Cells[i.Location].Notes = i.Notes;

                // Reversing the saved array before building the stack puts the newest entry back
                // on top.
                UndoStack = new Stack<CellChange>(value.UndoStack.Reverse()); // preserves direction of popping, for example a, b ; b, a
                IsOnline = true;
                // Reports full progress, since a loaded grid has no generation run.
                FX.PlacePercent(100);

                OnReady(new RoutedEventArgs());
            }
        }
    }
}
