using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace LorvoTia.Core.Controls
{
    /// <summary>
    /// A ring drawn for Value 0..100 with the value as text in its centre.
    /// </summary>
    public partial class RadialProgress : UserControl
    {
        public RadialProgress()
        {
            InitializeComponent();
            // The ring stays grey until a state is set.
            SetStateUnknown();
            TextBrush = Brushs.Foreground;
            RefreshText();
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(RadialProgress), new PropertyMetadata(0.0, OnValueChanged));

        public static readonly DependencyProperty BrushProperty =
            DependencyProperty.Register("Brush", typeof(Brush), typeof(RadialProgress));

        public static readonly DependencyProperty TextBrushProperty =
            DependencyProperty.Register("TextBrush", typeof(Brush), typeof(RadialProgress));

        private bool TextHidden;
        private bool MarqueeActive;

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        public Brush TextBrush
        {
            get { return (Brush)GetValue(TextBrushProperty); }
            set { SetValue(TextBrushProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var progress = (RadialProgress)d;
            progress.RefreshText();
            // Value is not coerced; the text shows it as given, while DrawArc clamps the ring to
            // 0..100.
            progress.DrawArc();
        }

        public void HideText()
        {
            TextHidden = true;
            RefreshText();
        }

        protected void RefreshText()
        {
            // Math.Round rounds halves to even: 42.5 shows "42 %", 43.5 shows "44 %".
            ValueText.Text = Math.Round(Value).ToString() + " %";
            ValueText.Visibility = TextHidden ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// While active a quarter ring turns, for as long as no value is known.
        /// </summary>
        public void SetMarqueeAnimationActive(bool active)
        {
            MarqueeActive = active;
            // Setting null removes the turn, so the angle falls back to its base value.
            if (active)
                ArcRotation.BeginAnimation(RotateTransform.AngleProperty,
                    new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.2)) { RepeatBehavior = RepeatBehavior.Forever });
            else
                ArcRotation.BeginAnimation(RotateTransform.AngleProperty, null);
            // The drawn share switches between a fixed quarter and Value, so the arc is redrawn.
            DrawArc();
        }

        public void SetStateOK()
        {
            Brush = Brushs.Create(Colors.Green);
        }

        public void SetStateWARN()
        {
            Brush = Brushs.Create(Colors.Red);
        }

        public void SetStateUnknown()
        {
            Brush = Brushs.Create(Colors.Grey);
        }

        private void RingGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The radius follows the grid's actual size, so every resize redraws.
            DrawArc();
        }

        /// <summary>
        /// Draws the arc clockwise from the top; a full ring is drawn as a closed ellipse.
        /// </summary>
        private void DrawArc()
        {
            double size = Math.Min(RingGrid.ActualWidth, RingGrid.ActualHeight);
            // The stroke is centred on the path, so half its thickness is taken off each side; 100
            // pixels with stroke 10 gives radius 45.
            double radius = (size - Arc.StrokeThickness) / 2;
            // Value becomes 0..1: 130 gives a full ring, -5 gives none.
            double share = MarqueeActive ? 0.25 : Math.Max(0, Math.Min(Value, 100)) / 100;
            // Nothing is drawn before layout or at 0 percent.
            if (radius <= 0 || share <= 0)
            {
                Arc.Data = null;
                return;
            }
            Point center = new Point(RingGrid.ActualWidth / 2, RingGrid.ActualHeight / 2);
            // An arc whose end equals its start draws nothing, so a full ring needs an ellipse.
            if (share >= 1)
            {
                Arc.Data = new EllipseGeometry(center, radius, radius);
                return;
            }
            double angle = share * 2 * Math.PI;
            Point start = new Point(center.X, center.Y - radius);
            // The angle runs clockwise from the top; share 0.25 ends at the rightmost point of the
            // ring.
            Point end = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
            var figure = new PathFigure() { StartPoint = start };
            // Beyond half the large-arc flag is needed, or the shorter way round would be drawn.
            figure.Segments.Add(new ArcSegment(end, new Size(radius, radius), 0, share > 0.5, SweepDirection.Clockwise, true));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            Arc.Data = geometry;
        }
    }
}
