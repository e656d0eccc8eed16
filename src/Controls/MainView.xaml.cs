/*
 * Hosts the sudoku game and connects the grid, control panel, menu, timer, stats display and sound
 * players through event handlers registered in the constructor. Preferences are read from
 * application settings at construction, and each menu toggle writes its value back immediately.
 * The grid in progress is saved as a semicolon-separated "name=value" string built by Serialize()
 * when the parent window closes. When the grid later raises Complete, that string is replayed
 * through Deserialize(string), or a new grid is generated if none is saved. IsNoGrid is set when a
 * grid is solved or a new one is requested; while it is set, a finished or half-built grid is not
 * saved, and it also decides whether Ready moves to the next music track.
 */
namespace Sudoku.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Globalization;
    using System.Windows.Markup;
    using Sudoku.Helpers;

    public partial class MainView : UserControl
    {
        /// <summary>
        /// The shared default settings instance; each Save() call writes every value it holds, not
        /// only the one just changed.
        /// </summary>
        private readonly Properties.Settings Settings = Properties.Settings.Default;
        private readonly MusicPlayer Music = new MusicPlayer();
        private readonly SFXPlayer SFX = new SFXPlayer();
        private Window ParentWindow;
        /// <summary>
        /// Invariant culture keeps the saved date and time text identical whatever the user's
        /// locale, so a string saved under one culture still parses under another.
        /// </summary>
        private IFormatProvider FormatProvider = CultureInfo.InvariantCulture;
        /// <summary>
        /// True from the moment a grid is solved or a new one is requested until the next Ready;
        /// while it is true, SaveSettings stores null instead of the grid.
        /// </summary>
        private bool IsNoGrid;

        private bool _IsTimeEnabled;
        /// <summary>
        /// Holds the menu choice, but the timer's enabled state follows it only while the grid
        /// generator is idle. A toggle made during generation changes just the stored flag, and
        /// Sudoku_Ready applies it once the grid is ready.
        /// </summary>
        private bool IsTimeEnabled
        {
            get
            {
                return _IsTimeEnabled;
            }
            set
            {
                if (!Sudoku.GridGenerator.IsBusy)
                {
                    if (Time.IsEnabled && !value)
                    {
                        Time.IsEnabled = false;
                    }
                    if (!Time.IsEnabled & value)
                    {
                        Time.IsEnabled = true;
                    }
                }
                _IsTimeEnabled = value;
            }
        }

        /// <summary>
        /// Blank-cell count captured when a grid became ready; it is the denominator for the
        /// percent-done figure in UpdateCounters.
        /// </summary>
        private int Target;

        public MainView()
        {
            InitializeComponent();

            // Sharing this player lets grid sound effects obey the same enable switch as the
            // menu's SFX option.
            Sudoku.FX.SFX = SFX;
            Stats.Visibility = Visibility.Hidden;
            Time.Visibility = Visibility.Hidden;

            // Runs after InitializeComponent because it sets values on Menu and Sudoku, which
            // exist only once the XAML has loaded.
            LoadSettings();

            Scroller.Text = Properties.Resources.Readme;

            // The parent window is only reachable once the control is in the visual tree, so
            // hooking its Closing event waits for Loaded.
            Loaded += MainView_Loaded;
            Dogmeat.MouseDoubleClick += Dogmeat_MouseDoubleClick;
            Dogmeat.MouseEnter += Dogmeat_MouseEnter;

            Sudoku.ValueAdded += Sudoku_ValueAdded;
            Sudoku.ValueRemoved += Sudoku_ValueRemoved;
            Sudoku.Complete += Sudoku_Complete;
            Sudoku.GridCreateRequested += Sudoku_GridCreateRequested;
            Sudoku.Ready += Sudoku_Ready;
            Sudoku.Start += Sudoku_Start;
            Sudoku.Solved += Sudoku_Solved;
            Sudoku.Visibility = Visibility.Hidden;

            ControlPanel.Pause += ControlPanel_Pause;
            ControlPanel.New += ControlPanel_New;
            ControlPanel.Clear += ControlPanel_Clear;
            ControlPanel.Note += ControlPanel_Note;
            ControlPanel.Hint += ControlPanel_Hint;
            ControlPanel.Undo += ControlPanel_Undo;
            ControlPanel.CurrentValueChanged += ControlPanel_CurrentValueChanged;

            Menu.DifficultySelected += Menu_DifficultySelected;
            Menu.TimeEnable += Menu_TimeEnable;
            Menu.TimeDisable += Menu_TimeDisable;
            Menu.SFXEnable += Menu_SFXEnable;
            Menu.SFXDisable += Menu_SFXDisable;
            Menu.MusicEnable += Menu_MusicEnable;
            Menu.MusicDisable += Menu_MusicDisable;
            Menu.MusicNext += Menu_MusicNext;
        }

        private void Dogmeat_MouseEnter(object sender, MouseEventArgs e)
        {
            SFX.Play(SFXPlayer.SFX.Panting, 0.5f);
        }

        /// <summary>
        /// Only acts while the grid is online: it starts play at once and fills in candidate notes
        /// automatically.
        /// </summary>
        private void Dogmeat_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Sudoku.IsOnline)
            {
                Dogmeat.Look = DogmeatView.Direction.Towards;
                Sudoku.StartNow();
                Sudoku.AutoNotes();
                SFX.Play(SFXPlayer.SFX.Woof, 1f);
            }
        }

        /// <summary>
        /// An unrecognised LastDifficulty leaves Sudoku.Difficulty at its current value, and the
        /// menu is then synced to whatever the grid holds. Each toggle below sets both the menu's
        /// shown state and the matching player or flag.
        /// </summary>
        private void LoadSettings()
        {
            switch (Settings.LastDifficulty)
            {
                case "Easy":
                    Sudoku.Difficulty = Logic.Grid.Difficulty.Easy;
                    break;
                case "Medium":
                    Sudoku.Difficulty = Logic.Grid.Difficulty.Medium;
                    break;
                case "Hard":
                    Sudoku.Difficulty = Logic.Grid.Difficulty.Hard;
                    break;
            }
            Menu.SetDifficulty(Sudoku.Difficulty);

            if (Settings.TimeEnabled)
            {
                Menu.SetTimeEnabled();
                IsTimeEnabled = true;
            }
            else
            {
                Menu.SetTimeDisabled();
                IsTimeEnabled = false;
            }
            if (Settings.SFXEnabled)
            {
                Menu.SetSFXEnabled();
                SFX.IsEnabled = true;
            }
            else
            {
                Menu.SetSFXDisabled();
                SFX.IsEnabled = false;
            }
            if (Settings.MusicEnabled)
            {
                Menu.SetMusicEnabled();
                Music.IsEnabled = true;
            }
            else
            {
                Menu.SetMusicDisabled();
                Music.IsEnabled = false;
            }
        }

        private void SaveSettings()
        {
            // Storing null makes the next launch generate a fresh grid instead of restoring one.
            Settings.LastGridState = IsNoGrid ? null : Serialize();
            Settings.Save();
        }

        private void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            ParentWindow = Parent?.GetAncestor<Window>();
            ParentWindow.Closing += ParentWindow_Closing;

            // With a saved grid the board appears at once. Otherwise a queued action runs on the
            // UI thread after loading, sleeps there for one second, then shows the grid.
            if (!string.IsNullOrEmpty(Settings.LastGridState))
            {
                Sudoku.Visibility = Visibility.Visible;
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    System.Threading.Thread.Sleep(1000);
                    Sudoku.Visibility = Visibility.Visible;
                }));
            }
        }

        /// <summary>
        /// Music stops first. If the grid's background worker is busy, it is asked to cancel and
        /// settings are not saved; otherwise the current grid is saved.
        /// </summary>
        private void ParentWindow_Closing(object sender, CancelEventArgs e)
        {
            Music.Stop();
            var worker = Sudoku.Data?.BackgroundWorker;
            if (worker != null && Sudoku.Data.BackgroundWorker.IsBusy)
            {
                worker.CancelAsync();
            }
            else
            {
                SaveSettings();
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the grid square at twice the actual width of the column at index 3, so a 250
            // px column gives a 500 x 500 grid. The scroller always spans the control's full
            // width.
            Sudoku.Width = (MainGrid.ColumnDefinitions).ElementAt(3).ActualWidth * 2;
            Sudoku.Height = Sudoku.Width;
            Scroller.Width = Scroller.MaxWidth = ActualWidth;
        }

        /// <summary>
        /// Restoring saved state takes priority. A new grid is requested only when nothing is saved
        /// and the generator is not already running.
        /// </summary>
        private void Sudoku_Complete(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Settings.LastGridState))
            {
                Deserialize(Settings.LastGridState);
            }
            else if (!Sudoku.GridGenerator.IsBusy)
            {
                Sudoku.New();
            }
        }

        /// <summary>
        /// Saving with IsNoGrid set clears the stored grid, so closing mid-generation does not
        /// bring back the previous board. Timer and stats stay disabled until Ready.
        /// </summary>
        private void Sudoku_GridCreateRequested(object sender, EventArgs e)
        {
            Dogmeat.Look = DogmeatView.Direction.Away;
            IsNoGrid = true;
            SaveSettings();
            Time.IsEnabled = false;
            Stats.IsEnabled = false;
            Music.PlayNext();
        }

        /// <summary>
        /// Resets the timer and sets Target from the current blank count, so progress starts at 0
        /// percent. The timer is shown only if timing is enabled.
        /// </summary>
        private void Sudoku_Ready(object sender, EventArgs e)
        {
            Time.Clear();
            Target = Sudoku.Data.Blanks.Count();
            Stats.DifficultyTarget = Sudoku.Difficulty;
            Stats.Data = Sudoku.Data.Stats;
            UpdateCounters();
            if (IsTimeEnabled)
            {
                Time.Visibility = Visibility.Visible;
                Time.IsEnabled = true;
            }
            Stats.Visibility = Visibility.Visible;
            Stats.IsEnabled = true;
            // A grid that followed a solve or a generation request moves to the next track. At
            // launch the flag starts false, so a restored grid keeps the current music.
            if (IsNoGrid)
            {
                Music.PlayNext();
            }
            IsNoGrid = false;
        }

        private void Sudoku_Start(object sender, EventArgs e)
        {
            Dogmeat.Look = DogmeatView.Direction.Towards;
            // Under one second counted is treated as a fresh start. Anything more, such as a
            // restored 00:05:10, resumes so the earlier time keeps counting.
            if (Time.Time.TotalSeconds < 1)
            {
                Time.Start();
            }
            else
            {
                Time.Resume();
            }
        }

        private void Sudoku_ValueAdded(object sender, GridView.CellRoutedEventArgs e)
        {
            UpdateCounters();
        }

        private void Sudoku_ValueRemoved(object sender, EventArgs e)
        {
            UpdateCounters();
        }

        /// <summary>
        /// Setting IsNoGrid here means a solved grid is cleared, not saved, when the window closes.
        /// </summary>
        private void Sudoku_Solved(object sender, GridView.CellRoutedEventArgs e)
        {
            Time.Stop();
            IsNoGrid = true;
        }

        private void Menu_DifficultySelected(object sender, MainMenu.DifficultySelectedEventArgs e)
        {
            Sudoku.Difficulty = e.Difficulty;
        }

        private void Menu_TimeEnable(object sender, EventArgs e)
        {
            // The property setter handles the timer control; the settings write makes the choice
            // persist across launches.
            IsTimeEnabled = true;
            Settings.TimeEnabled = true;
            Settings.Save();
        }

        private void Menu_TimeDisable(object sender, EventArgs e)
        {
            IsTimeEnabled = false;
            Settings.TimeEnabled = false;
            Settings.Save();
        }

        private void Menu_SFXEnable(object sender, EventArgs e)
        {
            SFX.IsEnabled = true;
            Settings.SFXEnabled = true;
            Settings.Save();
        }

        private void Menu_SFXDisable(object sender, EventArgs e)
        {
            SFX.IsEnabled = false;
            Settings.SFXEnabled = false;
            Settings.Save();
        }

        private void Menu_MusicEnable(object sender, EventArgs e)
        {
            Music.IsEnabled = true;
            Settings.MusicEnabled = true;
            Settings.Save();
        }

        private void Menu_MusicDisable(object sender, EventArgs e)
        {
            Music.IsEnabled = false;
            Settings.MusicEnabled = false;
            Settings.Save();
        }

        private void Menu_MusicNext(object sender, EventArgs e)
        {
            // When music is off, enabling it through IsEnabled already starts a track if none is
            // playing, so PlayNext is only called when music was already on.
            if (!Music.IsEnabled)
            {
                Music.IsEnabled = true;
                Settings.MusicEnabled = true;
                Settings.Save();
            }
            else
            {
                Music.PlayNext();
            }
        }

        private void ControlPanel_CurrentValueChanged(object sender, RoutedEventArgs e)
        {
            // Selecting a value switches the grid to click-to-place with that value; a null
            // selection turns the mode off.
            if (ControlPanel.CurrentValue != null)
            {
                Sudoku.IsClickToPlaceMode = true;
                Sudoku.ClickToPlaceValue = ControlPanel.CurrentValue;
            }
            else
            {
                Sudoku.IsClickToPlaceMode = false;
                Sudoku.ClickToPlaceValue = null;
            }
        }

        private void ControlPanel_Pause(object sender, RoutedEventArgs e)
        {
            // IsPauseMode reflects the panel's state after it toggled, so pausing disables grid
            // input and stops the timer, and unpausing restores both.
            var panel = sender as ControlPanelView;
            if (panel.IsPauseMode)
            {
                Sudoku.IsEnabled = false;
                Time.Stop();
            }
            else
            {
                Sudoku.IsEnabled = true;
                Time.Resume();
            }
        }

        private void ControlPanel_New(object sender, RoutedEventArgs e)
        {
            Sudoku.New();
        }

        private void ControlPanel_Clear(object sender, RoutedEventArgs e)
        {
            // The timer and counters are reset together with the grid, so the percent-done figure
            // returns to its starting value.
            Sudoku.Clear();
            Time.Clear();
            UpdateCounters();
        }

        private void ControlPanel_Note(object sender, RoutedEventArgs e)
        {
            Sudoku.IsPlaceNoteMode = ControlPanel.IsPlaceNoteMode;
        }

        private void ControlPanel_Hint(object sender, RoutedEventArgs e)
        {
            // A hint changes cell values, so the counters are refreshed straight after it.
            Sudoku.GetHint();
            UpdateCounters();
        }

        private void ControlPanel_Undo(object sender, RoutedEventArgs e)
        {
            Sudoku.Undo();
        }

        /// <summary>
        /// Percent done is 100 minus the share of blanks left. With Target 50 and 20 blanks left:
        /// 20 / 50 * 100 = 40, rounded 40, result 60.
        /// </summary>
        private void UpdateCounters()
        {
            ControlPanel.CurrentValueSet = Sudoku.Data.ValuesLeft;
            Time.PercentDone = 100 - (int)Math.Round((double)Sudoku.Data.Blanks.Count() / Target * 100);
        }

        private string DateFormat => "yyyy-MM-dd\\.HH:mm:ss";

        /// <summary>
        /// Colons are escaped because TimeSpan custom formats need literal characters escaped.
        /// </summary>
        private string TimeFormat => "hh\\:mm\\:ss";

        /// <summary>
        /// The switch is matched top to bottom. HashSet&lt;int&gt; is also an
        /// IEnumerable&lt;int&gt;, so its bracketed case must come before the plain list. Integers
        /// are joined with no separator, which only reads back correctly for single-digit values.
        /// For example, notes {1,4,7} give "[147]", and a change at location 12 with value 5 and no
        /// notes gives "(12/5/[])". Types not listed return null.
        /// </summary>
        public string Serialize(object data)
        {
            switch (data)
            {
                case int _:
                    return data.ToString();
                case DateTime date:
                    return date.ToString(DateFormat, FormatProvider);
                case TimeSpan time:
                    return time.ToString(TimeFormat, FormatProvider);
                case Logic.Grid.Topology topology:
                    return topology.ToString();
                case HashSet<int> notes:
                    return $"[{string.Join("", notes.Select(x => Serialize(x)))}]";
                case GridView.CellChange change:
                    return $"({change.Location}/{change.Value}/{Serialize(change.Notes)})";
                case Logic.Grid.SolverStats stats:
                    return $"({stats.Clues}/{stats.Basic}/{stats.Intermediate}/{stats.Advanced}/{stats.Scans}/{stats.Bottlenecks}/{stats.SolutionNumber})";
                case IEnumerable<int> values:
                    return string.Join("", values.Select(x => Serialize(x)));
                case IEnumerable<HashSet<int>> noteSets:
                    return string.Join("|", noteSets.Select(x => Serialize(x)));
                case IEnumerable<GridView.CellChange> changes:
                    return string.Join("|", changes.Select(x => Serialize(x)));

            }
            return null;
        }

        /// <summary>
        /// Each branch builds the value and passes it to Convert.ChangeType with its own type,
        /// which returns the value unchanged and lets it be cast to T. Any type not listed yields
        /// default(T).
        /// </summary>
        public T Deserialize<T>(string data)
        {
            switch (typeof(T))
            {
                case Type type when type == typeof(int):
                    return (T)Convert.ChangeType(int.Parse(data), typeof(T));
                case Type type when type == typeof(DateTime):
                    return (T)Convert.ChangeType(DateTime.ParseExact(data, DateFormat, FormatProvider), typeof(T));
                case Type type when type == typeof(TimeSpan):
                    return (T)Convert.ChangeType(TimeSpan.ParseExact(data, TimeFormat, FormatProvider), typeof(T));
                case Type type when type == typeof(Logic.Grid.Topology):
                    // Only the exact text "Irregular" maps to Irregular; any other text, including
                    // an empty one, becomes Regular.
                    switch (data)
                    {
                        case "Irregular":
                            return (T)Convert.ChangeType(Logic.Grid.Topology.Irregular, typeof(T));
                        default:
                            return (T)Convert.ChangeType(Logic.Grid.Topology.Regular, typeof(T));
                    }
                case Type type when type == typeof(HashSet<int>):
                    // An empty string gives an empty set. Otherwise the surrounding brackets are
                    // stripped and each remaining character is parsed as one digit, so "[147]"
                    // becomes {1,4,7}.
                    if (data == "")
                    {
                        return (T)Convert.ChangeType(new HashSet<int>(), typeof(T));
                    }
                    else
                    {
                        return (T)Convert.ChangeType(new HashSet<int>(Deserialize<int[]>(data.Substring(1, data.Length - 2))), typeof(T));
                    }
                case Type type when type == typeof(GridView.CellChange):
                    if (data == "")
                    {
                        return default(T);
                    }
                    else
                    {
                        // "(12/5/[3])" has its parentheses stripped and is split on '/' into "12",
                        // "5" and "[3]". Notes never contain '/', so exactly three parts come out.
                        var changeParts = data.Substring(1, data.Length - 2).Split('/');
                        return (T)Convert.ChangeType(new GridView.CellChange(Deserialize<int>(changeParts[0]), Deserialize<int>(changeParts[1]), Deserialize<HashSet<int>>(changeParts[2])), typeof(T));
                    }
                case Type type when type == typeof(Logic.Grid.SolverStats):
                    // Expects seven '/'-separated fields in the exact order that Serialize writes
                    // them.
                    var statsParts = data.Substring(1, data.Length - 2).Split('/');
                    return (T)(Convert.ChangeType(new Logic.Grid.SolverStats
                    {
                        Clues = Deserialize<int>(statsParts[0]),
                        Basic = Deserialize<int>(statsParts[1]),
                        Intermediate = Deserialize<int>(statsParts[2]),
                        Advanced = Deserialize<int>(statsParts[3]),
                        Scans = Deserialize<int>(statsParts[4]),
                        Bottlenecks = Deserialize<int>(statsParts[5]),
                        SolutionNumber = Deserialize<int>(statsParts[6])
                    }, typeof(T)));
                case Type type when type == typeof(int[]):
                    // Each character becomes one value, mirroring the separator-free join used in
                    // Serialize.
                    return (T)Convert.ChangeType(data.ToCharArray().Select(x => Deserialize<int>(x.ToString())).ToArray(), typeof(T));
                case Type type when type == typeof(HashSet<int>[]):
                    // Splits on '|' to mirror the join in Serialize, so "[1]||[23]" yields three
                    // sets, the middle one empty.
                    return (T)Convert.ChangeType(data.Split('|').Select(x => Deserialize<HashSet<int>>(x)).ToArray(), typeof(T));
                case Type type when type == typeof(GridView.CellChange[]):
                    return (T)Convert.ChangeType(data.Split('|').Select(x => Deserialize<GridView.CellChange>(x)).ToArray(), typeof(T));
                default:
                    return default(T);
            }
        }

        /// <summary>
        /// Entries are written in a fixed order, each ending in ';'. The date entry has no case in
        /// Deserialize(string), so it is ignored on load.
        /// </summary>
        public string Serialize()
        {
            var builder = new System.Text.StringBuilder();
            var state = Sudoku.CurrentState;
            builder.Append($"date={Serialize(DateTime.Now)};");
            builder.Append($"time={Serialize(Time.Time)};");
            builder.Append($"stats={Serialize(Stats.Data)};");
            builder.Append($"map={Serialize(state.Topology)};");
            builder.Append($"fixed={Serialize(state.Fixed)};");
            builder.Append($"editable={Serialize(state.Editable)};");
            builder.Append($"notes={Serialize(state.Notes)};");
            builder.Append($"undo={Serialize(state.UndoStack)};");
            return builder.ToString();
        }

        /// <summary>
        /// Trims the trailing ';', splits into entries, and takes the text on each side of the
        /// first '='. Stats and topology are applied to the grid as they are read, while cell data
        /// collects in a new State that is assigned in one step at the end. Any exception from
        /// malformed text clears the saved grid and requests a new one if the generator is idle;
        /// values already applied before the failure stay.
        /// </summary>
        public void Deserialize(string data)
        {
            try
            {
                var entries = data.TrimEnd(';').Split(';').Select(x => x.Split('='))
                    .Select(pair => new { Name = pair[0], Value = pair[1] });
                var state = new GridView.State();
                var time = TimeSpan.Zero;
                foreach (var entry in entries)
                {
                    switch (entry.Name)
                    {
                        case "time":
                            time = Deserialize<TimeSpan>(entry.Value);
                            break;
                        case "stats":
                            Sudoku.Data.Stats = Deserialize<Logic.Grid.SolverStats>(entry.Value);
                            break;
                        case "map":
                            Sudoku.Topology = Deserialize<Logic.Grid.Topology>(entry.Value);
                            break;
                        case "fixed":
                            state.Fixed = Deserialize<int[]>(entry.Value);
                            break;
                        case "editable":
                            state.Editable = Deserialize<int[]>(entry.Value);
                            break;
                        case "notes":
                            state.Notes = Deserialize<HashSet<int>[]>(entry.Value);
                            break;
                        case "undo":
                            // An empty undo entry is special-cased because splitting "" would give
                            // one empty part, which would then become a default CellChange.
                            state.UndoStack = entry.Value == "" ? new GridView.CellChange[] { } : Deserialize<GridView.CellChange[]>(entry.Value);
                            break;
                    }
                }
                Sudoku.CurrentState = state;
                Time.Set(time);
            }
            catch
            {
                Settings.LastGridState = null;
                Settings.Save();
                if (!Sudoku.GridGenerator.IsBusy)
                {
                    Sudoku.New();
                }
            }
        }
    }
}
