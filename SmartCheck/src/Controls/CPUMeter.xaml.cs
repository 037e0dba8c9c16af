/*
 * Shows total processor usage in a bar that refreshes once a second. On first load it creates a
 * processor-time counter, sets up a full background bar and an empty foreground bar, and starts a
 * one-second timer whose ticks copy each new reading into the foreground bar. If setup throws, it
 * logs the error and hides the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Media.Animation;
using LorvoTia.Core.Helpers;
using System.Windows.Interop;
using LorvoTia.Core.Interfaces;

namespace SmartCheck.Controls
{
    public partial class CPUMeter : UserControl
    {
        PerformanceCounter cpuCounter = null;
        DispatcherTimer dispatcherTimer = null;
        /// <summary>
        /// Loaded can fire again whenever the control re-enters the visual tree, so this flag keeps
        /// setup to one run.
        /// </summary>
        private bool WasLoaded;


        public CPUMeter()
        {
            InitializeComponent();
            this.Loaded += CPUMeter_Loaded;
        }

        private void CPUMeter_Loaded(object sender, RoutedEventArgs e)
        {
            if (!WasLoaded)
            {
                WasLoaded = true;
                try
                {
                    cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total", true);
                    CPUPercentBackground.SetMarqueeAnimationActive(false);
                    CPUPercentBackground.HideText();
                    CPUPercentBackground.Value = 100;
                    CPUPercent.SetMarqueeAnimationActive(false);
                    CPUPercent.Value = 0;
                    CPUPercent.TextBrush = CPUPercentBackground.Brush;
                    // The first NextValue of a rate counter returns 0, so this call primes it and
                    // the first tick gets a real reading.
                    cpuCounter.NextValue();
                    if (dispatcherTimer == null && cpuCounter != null)
                    {
                        dispatcherTimer = new DispatcherTimer();
                        dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
                        dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                        dispatcherTimer.Start();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error("Error initalizing CPU Meter");
                    Logger.Instance.Exception(ex, "Error initalizing CPU Meter");
                    Visibility = Visibility.Hidden;
                }
            }
        }
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (cpuCounter != null)
            {
                // DispatcherTimer ticks on the UI thread, so the bar can be set directly here.
                CPUPercent.Value = cpuCounter.NextValue();
            }
        }
    }


}
