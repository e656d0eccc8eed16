/*
 * Animates text as a sine-wave scroller. Each character becomes its own TextBlock, and its
 * TranslateTransform is cached. A background-priority DispatcherTimer then calls Scroll, which
 * advances Offset by Speed, moves the characters left and shifts them vertically along a sine. The
 * width of M is the per-character step, and when the text has passed, it restarts or stops
 * according to IsLooped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Sudoku.Controls
{
    /// <summary>
    /// Interaction logic for Scroller.xaml
    /// </summary>
    public partial class Scroller : UserControl
    {
        #region Private elements

        private double Offset;
        private StackPanel Panel;
        private double CharWidth;

        #endregion

        #region Exposed properties

        private string _Text;
        public string Text {
            get { return _Text; }
            set
            {
                // Line breaks become four spaces, and value must not be null. Before
                // InitializeComponent, Panel is null and the blocks are built in Scroller_Loaded
                // instead.
                _Text = value.Replace("\r\n", "    ");
                if( Panel != null) SetText();
            }
        }

        private TranslateTransform[] _Transforms;

        public double Speed { get; set; } = 1.5;

        public double Amplitude { get; set; } = 0.5;

        public double Periods { get; set; } = 1;

        private bool _IsLooped;
        public bool IsLooped {
            get { return _IsLooped; }
            // Turning looping on rewinds Offset to -ActualWidth and restarts the timer in case it
            // had stopped.
            set { if (value) { Offset = -ActualWidth; FrameTimer?.Start(); } _IsLooped = value; }
        }

        #endregion

        #region Code

        public Scroller()
        {
            Text = "AlraTro Sine Scroller";

            InitializeComponent();
            Panel = Content as StackPanel;
            Panel.ClipToBounds = true;
            Loaded += Scroller_Loaded;

            // A 1 ms interval at Background priority means ticks come as often as the dispatcher
            // has idle time, not at a fixed rate.
            FrameTimer.Interval = TimeSpan.FromMilliseconds(1);
            FrameTimer.Tick += (s, e) => { Scroll(); };

            UseLayoutRounding = false;
            VisualTextRenderingMode = TextRenderingMode.Grayscale;
            VisualTextHintingMode = TextHintingMode.Animated;
        }

        private void Scroller_Loaded(object sender, RoutedEventArgs e)
        {
            CharWidth = GetMWidth();

            // Starting at minus the width places the first character at the right edge. MaxWidth
            // then pins the control to its loaded width.
            Offset = -(int)ActualWidth;

            MaxWidth = ActualWidth;

            SetText();
            Scroll();

            FrameTimer.Start();
        }

        private void SetText()
        {
            Panel.Children.Clear();
            foreach (var c in Text)
            {
                Panel.Children.Add(new TextBlock()
                {
                    Text = c.ToString(),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,

                    RenderTransform = new TranslateTransform() { X = ActualWidth * 2 },
                    IsHitTestVisible = false,
                });
            }

            _Transforms = Blocks.Select(i => i.RenderTransform as TranslateTransform).ToArray();
        }

        private void Scroll()
        {
            Offset += Speed;
            // With 20 characters and CharWidth 10, the end is reached once Offset exceeds 200,
            // when the last character has left the left edge.
            if (Offset > _Transforms.Length * CharWidth)
            {
                if (IsLooped)
                {
                    Offset = -ActualWidth;
                }
                else
                {
                    FrameTimer.Stop();
                }
            }

            // For ActualWidth 400 and Periods 1, omega is 2π/400, one full wave across the
            // control. ActualHeight 40 with Amplitude 0.5 gives a peak of 10.
            double omega = Math.PI * 2f / ActualWidth * Periods;
            double dScale = ActualHeight / 2f * Amplitude;

            var start = -CharWidth * 2;
            var end = ActualWidth + CharWidth * 2;

            for (int i = 0; i < _Transforms.Length; ++i)
            {
                double xOffset = ((CharWidth * i) - Offset);
                // Only characters within two character widths of the visible area are updated. The
                // rest keep their last transform, initially X at twice the width, off screen.
                if (xOffset <= start || xOffset >= end) continue;
                _Transforms[i].X = -Offset;
                _Transforms[i].Y = -Math.Sin((Offset * omega) + (i * CharWidth * omega)) * dScale;
            }
        }

        private readonly DispatcherTimer FrameTimer = new DispatcherTimer(DispatcherPriority.Background);

        private IEnumerable<TextBlock> Blocks => Panel.Children.OfType<TextBlock>();

        /// <summary>
        /// Measures a temporary M block with unbounded size and removes it again, so Panel's
        /// children are unchanged.
        /// </summary>
        private double GetMWidth()
        {
            var item = new TextBlock() { Text = "M", HorizontalAlignment = HorizontalAlignment.Center };
            Panel.Children.Add(item);
            item.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            Panel.Children.Remove(item);

            return item.DesiredSize.Width;
        }

        #endregion
    }
}
