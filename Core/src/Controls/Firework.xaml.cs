using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace LorvoTia.Core.Controls
{
    /// <summary>
    /// A short burst of sparks over the window that clears itself when it has played.
    /// </summary>
    public partial class Firework : UserControl
    {
        private const int Sparks = 36;
        private static readonly Duration BurstDuration = new Duration(TimeSpan.FromSeconds(1.2));

        public Firework()
        {
            InitializeComponent();
        }

        public void StartFire()
        {
            // Sparks of a burst still playing are removed before the new one starts.
            FireCanvas.Children.Clear();
            double centerX = ActualWidth / 2;
            double centerY = ActualHeight / 2;
            // Sparks fly a third of the shorter side; 900 by 600 gives 200 pixels. Before layout
            // both sizes are 0 and the sparks do not move.
            double reach = Math.Min(ActualWidth, ActualHeight) / 3;
            Brush[] brushes = { Brushs.Create(Colors.Green), Brushs.Yellow, Brushs.BlueDark };
            for (int i = 0; i < Sparks; i++)
            {
                var spark = new Ellipse() { Width = 8, Height = 8, Fill = brushes[i % brushes.Length] };
                FireCanvas.Children.Add(spark);
                // 36 sparks are spaced 10 degrees apart.
                double angle = 2 * Math.PI * i / Sparks;
                spark.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(centerX, centerX + reach * Math.Cos(angle), BurstDuration));
                spark.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(centerY, centerY + reach * Math.Sin(angle), BurstDuration));
                var fade = new DoubleAnimation(1, 0, BurstDuration);
                // All fades share one duration and start together, so the last one ending clears
                // every spark.
                if (i == Sparks - 1)
                    fade.Completed += (s, e) => FireCanvas.Children.Clear();
                spark.BeginAnimation(OpacityProperty, fade);
            }
        }
    }
}
