/*
 * Shows an elapsed-time clock and a percentage. The start instant T0 is shifted back by any preset
 * or paused time, so Elapsed stays continuous. A 100 ms DispatcherTimer copies Elapsed into Time,
 * which formats it into TimeCtl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Globalization;

namespace Sudoku.Controls
{
    /// <summary>
    /// TimeView.xaml
    /// </summary>
    public partial class TimeView : UserControl
    {
        public TimeView()
        {
            InitializeComponent();
            Timer.Interval = TimeSpan.FromMilliseconds(100);
            Timer.Tick += Timer_Tick;
        }

        public TimeSpan Elapsed {
            get
            {
                if (T0 == null) return TimeSpan.FromTicks(0);
                return DateTime.Now - T0.Value;
            }
        }

        DispatcherTimer Timer = new DispatcherTimer();

        public int PercentDone
        {
            get { return _Percent; }
            set
            {
                // Padded to three digits, so 7 shows as 007.
                PercentCtl.Text = (_Percent = value).ToString("000");
            }
        }

        public TimeSpan Time {
            get { return _Time; }
            set
            {
                // Before InitializeComponent the control is absent, and the value is dropped,
                // _Time included.
                if (TimeCtl == null) return;
                TimeCtl.Text = (_Time = value).ToString(TimeFormat);
            }
        }

        private string DateFormat => "yyyy-MM-dd\\.HH:mm:ss";
        /// <summary>
        /// hh is the hours component only, so 25 hours display as 01:00:00.
        /// </summary>
        private string TimeFormat => "hh\\:mm\\:ss";

        public string TimeStamp => DateTime.Now.ToString(DateFormat, FormatProvider);

        IFormatProvider FormatProvider = CultureInfo.InvariantCulture;

        TimeSpan _Time;
        int _Percent;

        public void Start()
        {
            T0 = DateTime.Now;
            Timer.Start();
        }

        public void Stop()
        {
            Timer.Stop();
        }

        /// <summary>
        /// Leaves T0 as is; Resume rebases it on the displayed Time instead.
        /// </summary>
        public void Pause()
        {
            Timer.Stop();
        }

        public void Resume()
        {
            // Subtracting the shown time makes Elapsed continue from it. For example, a clock
            // paused at 00:05:00 resumes at five minutes.
            T0 = DateTime.Now - Time;
            Timer.Start();
        }

        /// <summary>
        /// Displays the time without starting the timer.
        /// </summary>
        public void Set(TimeSpan time)
        {
            T0 = DateTime.Now - time;
            Time = time;
        }

        public void Set(string time)
        {
            Set(TimeSpan.ParseExact(time, TimeFormat, FormatProvider));
        }

        public void Clear()
        {
            Timer.Stop();
            T0 = null;
            // With T0 null, Elapsed is zero, so the display resets to 00:00:00.
            Time = Elapsed;
        }

        public override string ToString()
        {
            return Time.ToString(TimeFormat, FormatProvider);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            Time = Elapsed;
        }

        private DateTime? T0 = null;
    }
}
