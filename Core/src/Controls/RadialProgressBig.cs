using System;
using System.Windows;

namespace LorvoTia.Core.Controls
{
    /// <summary>
    /// The large ring of the dashboard and of the uninstall loader: a RadialProgress with a line
    /// of text under the value.
    /// </summary>
    public class RadialProgressBig : RadialProgress
    {
        public RadialProgressBig()
        {
            Width = 160;
            Height = 160;
            Arc.StrokeThickness = 10;
            Track.StrokeThickness = 10;
            CurrentTextBlock.Visibility = Visibility.Visible;
            CurrentTextBlock.MaxWidth = 120;
        }

        public string CurrentText
        {
            get { return CurrentTextBlock.Text; }
            set { CurrentTextBlock.Text = value; }
        }

        /// <summary>
        /// No value, just CurrentText; the next Value shows the value again.
        /// </summary>
        public void SetStateEmpty()
        {
            SetMarqueeAnimationActive(false);
            SetStateUnknown();
            Value = 0;
            ValueText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sets Value, CurrentText and the marquee through the control's Dispatcher, so that any
        /// thread may call it.
        /// </summary>
        public void SetProgressDispatched(double value, string text, bool marquee)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Value = value;
                CurrentText = text;
                SetMarqueeAnimationActive(marquee);
            }));
        }
    }
}
