/*
 * Shows a dog figure that can face toward or away from the viewer and pants forever with a small
 * breathing scale animation, which the constructor starts. Facing is set by flipping the sign of
 * the inner figure's horizontal scale; the panting scales the whole control through its own render
 * transform.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Sudoku.Controls
{
    public partial class DogmeatView : UserControl
    {
        public enum Direction
        {
            Away,
            Towards,
        }

        private Direction _Look;

        public Direction Look
        {
            get { return _Look; }
            set
            {
                _Look = value;

                // Keeps the current magnitude so only the sign flips, e.g. ScaleX 0.8 turns
                // Towards into -0.8 and Away back into 0.8.
                var size = Math.Abs(InnerTransform.ScaleX);
                InnerTransform.ScaleX = size * (value == Direction.Towards ? -1 : 1);
            }
        }

        private ScaleTransform OuterTransform { get { return this.RenderTransform as ScaleTransform; } }
        private ScaleTransform InnerTransform { get { return Dog.RenderTransform as ScaleTransform; } }

        public DogmeatView()
        {
            InitializeComponent();
            Pant();
        }

        // dogmeat pants at an amazingly subtle, calm pace
        private void Pant()
        {
            var sb = new Storyboard();
            var length = new Duration(TimeSpan.FromSeconds(0.15));

            // Grows about 0.15% wide and 0.25% tall over 0.15 seconds, then eases back over
            // another 0.15 seconds.
            var pantX = new DoubleAnimation(1.0015, length)
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                AccelerationRatio = 0.5,
                DecelerationRatio = 0.5,
            };

            var pantY = new DoubleAnimation(1.0025, length)
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                AccelerationRatio = 0.5,
                DecelerationRatio = 0.5,
            };

            sb.Children.Add(pantX);
            sb.Children.Add(pantY);

            // These paths need the control's RenderTransform to expose ScaleX and ScaleY, as the
            // ScaleTransform read by OuterTransform does.
            Storyboard.SetTargetProperty(pantX, new PropertyPath("RenderTransform.ScaleX"));
            Storyboard.SetTargetProperty(pantY, new PropertyPath("RenderTransform.ScaleY"));
            Storyboard.SetTarget(pantX, this);
            Storyboard.SetTarget(pantY, this);

            sb.Begin();
        }
    }
}
