/*
 * Lays out a two-column grid of check tiles and a three-column grid of mode tiles, and drives one
 * check-all button and a shared progress ring from the checks' events. AddSmartCheck and
 * AddSmartMode wrap each item in its own control, place it in the next free cell and subscribe to
 * its events. Progress reports are stored per sender and averaged into the ring; once the average
 * reaches 1 the ring gets a final state from the checks' results. State changes update an issue
 * count, re-evaluate the button, and are passed on through this control's own StateChange event.
 * The pro area collapses once the protector reports Unlocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using LorvoTia.Core;
using LorvoTia.Core.Controls;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;

namespace SmartCheck.Controls
{
    /// <summary>
    /// Interaction logic for SmartCtrl.xaml
    /// </summary>
    public partial class SmartCtrl : UserControl
    {
        /// <summary>
        /// Carries the control that a tile wants shown in a modal dialog when its details are
        /// requested.
        /// </summary>
        public class ShowDetailCtrlEventArgs : EventArgs
        {
            public Control DetailCtrl { get; set; }
        }
        public delegate void ShowDetailEventHandler(object sender, ShowDetailCtrlEventArgs e);
        /// <summary>
        /// Every check added, in order of adding; CheckAll, the button refresh and the final ring
        /// state all iterate it.
        /// </summary>
        List<ISmartCheck> SmartChecks = new List<ISmartCheck>();
        /// <summary>
        /// Latest progress of each check that has reported, keyed by the sender object; emptied
        /// when the combined progress reaches 1.
        /// </summary>
        Dictionary<object, double> _progressObjects = new Dictionary<object, double>();
        public SmartCtrl()
        {
            InitializeComponent();

            Loaded += SmartCtrl_Loaded;
            MainProgress.Loaded += MainProgress_Loaded;

            // Subscribes to a static event, so this control reruns CheckIfUnlocked whenever
            // UnlockableWindow raises it.
            UnlockableWindow.CheckIfUnlockedMainWindow += CheckIfUnlocked;
        }


        /// <summary>
        /// Refreshes once more when the ring has loaded, because RefreshCheckAllBtn writes the
        /// ring's state and text.
        /// </summary>
        private void MainProgress_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshCheckAllBtn();
        }

        private void SmartCtrl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both images are built from an absolute path under
            // Globals.AbsoluteResourcesDirectory, which the Uri constructor needs here.
            BtnCheckAll.ImgSrc = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "btnOneClick.png")));
            BtnPro.ImgSrc = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "BtnPro.png")));
            CheckIfUnlocked();
            RefreshCheckAllBtn();
        }

        /// <summary>
        /// Number of checks added so far; its parity picks column 0 or 1 for the next tile.
        /// </summary>
        int currentCol = 0;

        int OpenIssuesCount = 0;
        public event ISmartCheck.SmartCheckStateChangeEventHandler StateChange;
        /// <summary>
        /// Example: the first check (currentCol 0) adds row 0 and goes to column 0, the second (1)
        /// goes to row 0 column 1, the third (2) adds row 1 and goes to column 0; every row is 120
        /// high.
        /// </summary>
        public void AddSmartCheck(ISmartCheck smartCheck)
        {
            SmartChecks.Add(smartCheck);
            var smartCheckCtrl = new SmartCheckCtrl(smartCheck);
            smartCheckCtrl.ShowDetail += SmartCheckCtrl_ShowDetail;
            smartCheckCtrl.ProgressChange += SmartCheckCtrl_ProgressChange;
            smartCheckCtrl.StateChange += SmartCheckCtrl_StateChange;
            if (currentCol % 2 == 0)
            {
                var def = new System.Windows.Controls.RowDefinition();
                def.Height = new System.Windows.GridLength(120);
                GridSmartCheck.RowDefinitions.Add(def);
            }
            GridSmartCheck.Children.Add(smartCheckCtrl);
            Grid.SetRow(smartCheckCtrl, GridSmartCheck.RowDefinitions.Count - 1);
            Grid.SetColumn(smartCheckCtrl, currentCol % 2);

            currentCol++;

        }

        /// <summary>
        /// Starts only checks in a settled state, so a check already checking or solving is skipped
        /// rather than started again.
        /// </summary>
        private void CheckAll()
        {
            foreach (var smartCheck in SmartChecks)
            {
                if (IsSettled(smartCheck))
                {
                    smartCheck.StartAction();
                }
            }
        }

        /// <summary>
        /// True for the four states in which no action of the check is running; any other state
        /// counts as busy.
        /// </summary>
        private static bool IsSettled(ISmartCheck smartCheck)
        {
            return smartCheck.State == ISmartCheck.eSmartCheckState.Unkown || smartCheck.State == ISmartCheck.eSmartCheckState.Checked || smartCheck.State == ISmartCheck.eSmartCheckState.Solved || smartCheck.State == ISmartCheck.eSmartCheckState.Error;
        }

        /// <summary>
        /// The button is enabled whenever no check is busy, that is every check is Unkown, Checked,
        /// Solved or Error, the states CheckAll starts again.
        /// </summary>
        private void RefreshCheckAllBtn()
        {
            //check if an action is running
            foreach (var sm in SmartChecks)
            {
                // One busy check disables the button and returns before the ring is reset, so a
                // running progress display is left as it is.
                if (!IsSettled(sm))
                {
                    BtnCheckAll.IsEnabled = false;
                    return;
                }
            }
            //no action is running
            MainProgress.SetStateEmpty();
            MainProgress.CurrentText = Properties.Resources.CheckAll;
            BtnCheckAll.IsEnabled = true;
        }

        /// <summary>
        /// Bad adds one open issue; the count never goes below zero.
        /// </summary>
        private void SmartCheckCtrl_StateChange(object sender, ISmartCheck.SmartCheckStateChangeEventArgs e)
        {
            if (e.ResultState == ISmartCheck.eResultState.Bad)
            {
                OpenIssuesCount++;
            }
            else
            {
                // Any result other than Bad counts as one issue gone, even if no issue was
                // counted for that check before.
                OpenIssuesCount--;
                if (OpenIssuesCount < 0) OpenIssuesCount = 0;

            }
            RefreshCheckAllBtn();
            // Re-raises with the same sender and arguments, after the button state has been
            // refreshed.
            StateChange(sender, e);
        }

        /// <summary>
        /// The first report from a sender adds it and shows its name as the current text, which
        /// needs the sender to be an ISmartCheck; later reports only replace its value.
        /// </summary>
        private void SmartCheckCtrl_ProgressChange(object sender, ISmartCheck.SmartCheckProgressChangeEventArgs e)
        {
            if (!_progressObjects.ContainsKey(sender))
            {
                _progressObjects.Add(sender, e.Progress);
                MainProgress.CurrentText = string.Format(Properties.Resources.SmartCheckCurrent, ((ISmartCheck)sender).Name);
            }
            else
                _progressObjects[sender] = e.Progress;

            var combinedProgress = 0.0;

            foreach (var p in _progressObjects.Values)
            {

                combinedProgress += p;
            }

            // Average over the checks that have reported and the running ones that have not yet,
            // which count as 0. With two checks at 0.5 and 1.0 the ring shows 75.
            combinedProgress /= _progressObjects.Keys.Count + SmartChecks.Count(c => (c.State == ISmartCheck.eSmartCheckState.Checking || c.State == ISmartCheck.eSmartCheckState.Solving) && !_progressObjects.ContainsKey(c));

            // The average lies between 0 and 1 and is scaled to the ring's 0 to 100.
            MainProgress.Value = combinedProgress * 100;



            // At completion the ring is reset to Unknown, then set OK if any check is Good, then
            // WARN if any is Bad; WARN is applied last, so one Good and one Bad check end as WARN,
            // and no Good or Bad check leaves Unknown.
            if (combinedProgress >= 1)
            {
                //clear dic when ready
                _progressObjects.Clear();
                MainProgress.SetStateUnknown();
                foreach (var smartCheck in SmartChecks)
                {
                    if (smartCheck.ResultState == ISmartCheck.eResultState.Good)
                    {
                        MainProgress.SetStateOK();
                        break;
                    }
                }

                foreach (var smartCheck in SmartChecks)
                {
                    if (smartCheck.ResultState == ISmartCheck.eResultState.Bad)
                    {
                        MainProgress.SetStateWARN();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The sender is cast to ISmartCheck to take the dialog title from its DisplayName.
        /// </summary>
        private void SmartCheckCtrl_ShowDetail(object sender, ShowDetailCtrlEventArgs e)
        {
            Dialogs.ShowModal(e.DetailCtrl, ((ISmartCheck)sender).DisplayName, 0.8, 0.8);
        }
        private void SmartModeCtrl_ShowDetail(object sender, ShowDetailCtrlEventArgs e)
        {
            Dialogs.ShowModal(e.DetailCtrl, ((ISmartMode)sender).DisplayName, 0.8, 0.8);
        }


        /// <summary>
        /// Number of modes added; it gives row (count / 3) and column (count % 3) of the next tile.
        /// </summary>
        int SmartModesCount { get; set; }
        /// <summary>
        /// Example: modes 0 to 2 add row 0 and one star column each; mode 3 adds row 1 and goes to
        /// column 0; columns stop at three, so later modes reuse them.
        /// </summary>
        public void AddSmartMode(ISmartMode smartMode)
        {
            var smartModeCtrl = new SmartModeCtrl(smartMode);
            smartModeCtrl.ShowDetail += SmartModeCtrl_ShowDetail;

            if (SmartModesCount % 3 == 0)
            {
                var def = new System.Windows.Controls.RowDefinition();
                def.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                GridSmartModes.RowDefinitions.Add(def);
            }
            if (SmartModesCount < 3)
            {
                var def = new System.Windows.Controls.ColumnDefinition();
                def.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                GridSmartModes.ColumnDefinitions.Add(def);
            }

            GridSmartModes.Children.Add(smartModeCtrl);
            Grid.SetRow(smartModeCtrl, SmartModesCount / 3);
            Grid.SetColumn(smartModeCtrl, SmartModesCount % 3);
            SmartModesCount++;

        }

        private void BtnCheckAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckAll();
            // Runs right after starting the checks, so the button becomes disabled as soon as any
            // check has left Unkown.
            RefreshCheckAllBtn();
        }

        private void MainProgress_Loaded_1(object sender, System.Windows.RoutedEventArgs e)
        {
        }
        /// <summary>
        /// While Unlock runs, the main window's Tag is "modal" and its cursor is the wait cursor;
        /// both are restored afterwards, whatever the result.
        /// </summary>
        private void BtnPro_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Tag = "modal";
            var cur = System.Windows.Application.Current.MainWindow.Cursor;
            System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;


            // On success the firework plays and the global unlock check runs; CheckIfUnlocked
            // below runs in either case.
            if (SmartProtect.Protector.Instance.Unlock())
            {
                LorvoTia.Core.Firework.Fire();
                LorvoTia.Core.UnlockableWindow.CheckIfUnlocked();
            }
            CheckIfUnlocked();
            System.Windows.Application.Current.MainWindow.Cursor = cur;
            System.Windows.Application.Current.MainWindow.Tag = "";

        }

        /// <summary>
        /// Only hides the pro area; nothing here shows it again.
        /// </summary>
        public void CheckIfUnlocked()
        {
            if (SmartProtect.Protector.Instance.State == SmartProtect.Protector.eProtectState.Unlocked)
            {
                ProGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
