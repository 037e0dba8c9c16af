/*
 * Builds one button and label per drive accepted by Globals.IsDriveInfoValid, and tracks the
 * selected drive so DirectoryView can be rooted there. A click, which is acted on only while the
 * Protector is unlocked, asks DirectoryView to change its root. If it accepts, the headline shows
 * a loading text and the buttons are redrawn. When DirectoryView raises RootChanged, the headline,
 * size line and back button are updated, and the size text is cached. Hovering over an item shows
 * its path and its share of the drive's used space. Leaving the item restores the cached text.
 */
using SmartDiskView.FileSystem;
using SmartProtect;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core;
using LorvoTia.Core.Controls;
using LorvoTia.Core.Helpers;
using static SmartProtect.Protector;

namespace SmartDiskView.Controls
{
    /// <summary>
    /// Interaktionslogik für SmartToolBasicInnerView.xaml
    /// </summary>
    public partial class SmartToolBasicInnerView : UserControl
    {
        #region Members

        /// <summary>
        /// Used bytes per drive name, the divisor for every percentage shown, so currentDrive must
        /// be one of these keys whenever sizes are formatted.
        /// </summary>
        private Dictionary<string, double> DriveSizes = new Dictionary<string, double>();
        /// <summary>
        /// Maps each drive button to the label drawn over it, so both can be recolored together.
        /// </summary>
        Dictionary<EasyColorBtn, Label> _partitionButtons = new Dictionary<EasyColorBtn, Label>();
        /// <summary>
        /// Matches a button's Tag; stays empty until DirectoryView accepts a root change.
        /// </summary>
        private String currentDrive = "";
        /// <summary>
        /// Size text of the current root, restored by HoverDir when no item is hovered.
        /// </summary>
        private string currentSize = "";

        #endregion Members

        public SmartToolBasicInnerView()
        {
            InitializeComponent();

            // Counts every enumerated drive, valid or not, so only a valid first drive starts
            // green.
            int i = 0;
            foreach (DriveInfo di in DriveInfo.GetDrives())
            {
                if (Globals.IsDriveInfoValid(di))
                {
                    ColumnDefinition colDef = new ColumnDefinition();
                    colDef.Width = new GridLength(50);
                    MenuBtnGrid.ColumnDefinitions.Add(colDef);

                    EasyColorBtn btn = new EasyColorBtn();
                    btn.Tag = di.Name;
                    btn.Click += PartitionBtn_Click;
                    btn.HoverChange += PartitionBtn_HoverChange;
                    btn.ToolTip = LorvoTia.Core.Helpers.Globals.SizeInBytesToString((ulong)di.TotalSize, true);
                    if (i == 0)
                    {
                        btn.ColorDefault = Colors.Green;
                    }
                    else
                    {
                        btn.ColorDefault = Colors.GreyLight;
                    }

                    btn.ColorHover = Colors.Green;
                    btn.Margin = new Thickness(5, 0, 5, 0);
                    btn.MarginHover = btn.Margin;

                    Label lbl = new Label();
                    lbl.Foreground = Brushs.GreyDark;
                    lbl.Content = di.Name;
                    lbl.FontFamily = Fonts.Bold;
                    lbl.IsHitTestVisible = false;
                    lbl.VerticalAlignment = VerticalAlignment.Center;
                    lbl.HorizontalAlignment = HorizontalAlignment.Center;

                    MenuBtnGrid.Children.Add(btn);
                    MenuBtnGrid.Children.Add(lbl);
                    // Button and label share the newly added column; the label ignores hit testing
                    // so clicks fall through to the button.
                    Grid.SetColumn(btn, MenuBtnGrid.ColumnDefinitions.Count - 1);
                    Grid.SetColumn(lbl, MenuBtnGrid.ColumnDefinitions.Count - 1);

                    // Stores used space, not capacity: a 500 GB drive with 200 GB free stores 300
                    // GB, so a 30 GB folder later shows 10%. The entry is added before the
                    // preselection below, since RootChanged looks it up.
                    DriveSizes.Add(di.Name, di.TotalSize - di.TotalFreeSpace);
                    _partitionButtons.Add(btn, lbl);

                    //Override for default selected
                    if (Environment.GetFolderPath(Environment.SpecialFolder.Windows)
                            .ToLower().Contains(di.RootDirectory.FullName.ToLower()))
                    {
                        // The drive whose root occurs in the Windows folder path is selected by
                        // calling the click handler directly, so it still depends on the unlock
                        // state and on ChangeRootPartion succeeding.
                        PartitionBtn_Click(btn, null);
                    }
                }
                i++;
            }

            // Overwrites the per-button default colors from the loop with the selection-based
            // scheme.
            RefreshPartitionsButtons();

            Loaded += SmartToolBasicInnerView_Loaded;
        }

        private void SmartToolBasicInnerView_Loaded(object sender, RoutedEventArgs e)
        {
            // HoverDir is subscribed only once the control has loaded.
            DirectoryView.HoverDir += HoverDir;
        }

        public void HoverDir(DiskViewItem item)
        {
            if (item != null)
            {
                Current.Text = item.OwnPath;
                Size.Foreground = Brushs.Foreground;
                // Percentage is item size over the drive's used bytes, rounded to one decimal; 30
                // GB of 300 GB gives 10.
                Size.Text = string.Format(Properties.Resources.UISize, Globals.SizeInBytesToString((ulong)item.Size, true), Math.Round((item.Size / (DriveSizes[currentDrive])) * 100, 1), currentDrive);
            }
            else
            {
                Current.Text = "";
                Size.Foreground = Brushs.Dark;
                Size.Text = currentSize;
            }
        }

        /// <summary>
        /// The selected drive's button is green and disabled with a light label. Others are enabled
        /// and grey, and their label turns light while hovered.
        /// </summary>
        private void RefreshPartitionsButtons()
        {
            foreach (var btn in _partitionButtons.Keys)
            {
                String tag = ((string)btn.Tag);

                if (currentDrive == tag)
                {
                    btn.ColorHover = Colors.Green;
                    btn.ColorDefault = Colors.Green;
                    _partitionButtons[btn].Foreground = Brushs.GreyLight;
                    btn.IsEnabled = false;
                }
                else
                {
                    btn.IsEnabled = true;

                    btn.ColorHover = Colors.Green;

                    btn.ColorDefault = Colors.GreyLight;
                    _partitionButtons[btn].Foreground = Brushs.GreyDark;
                    if (btn.IsHover)
                    {
                        _partitionButtons[btn].Foreground = Brushs.GreyLight;
                    }
                }
            }
        }

        /// <summary>
        /// Every hover change redraws all buttons, so label contrast follows the hover state.
        /// </summary>
        private void PartitionBtn_HoverChange(object sender, RoutedEventArgs e)
        {
            EasyColorBtn btn = (EasyColorBtn)sender;
            if (btn != null)
            {
                RefreshPartitionsButtons();
            }
        }

        private void PartitionBtn_Click(object sender, RoutedEventArgs e)
        {
            // Clicks, including the startup preselection, do nothing unless the protector is
            // unlocked.
            if (Protector.Instance.State != Protector.eProtectState.Unlocked)
            {
                return;
            }

            EasyColorBtn btn = (EasyColorBtn)sender;
            if (btn != null)
            {
                //Reset Views
                if (DirectoryView.ChangeRootPartion((string)btn.Tag))
                {
                    // Until RootChanged arrives, navigation is hidden and disabled and the
                    // headline shows the loading text.
                    GridBtn.Visibility = Visibility.Hidden;
                    GridBtn.Opacity = 0.5;
                    BtnBack.IsEnabled = false;
                    Headline.Text = String.Format(Properties.Resources.Loading, (string)btn.Tag);
                    currentDrive = (string)btn.Tag;
                    RefreshPartitionsButtons();
                }
            }
        }

        /// <summary>
        /// Raised by DirectoryView after a root change; e.OriginalSource is cast to DirectoryView.
        /// </summary>
        private void SmartToolListView_RootChanged(object sender, RoutedEventArgs e)
        {
            DiskViewItem item = ((DirectoryView)e.OriginalSource).Item;
            Headline.Text = $"{item.Path}\\";
            // A drive root path may already end in a separator, so the appended one doubles it;
            // the pair is collapsed here.
            Headline.Text = Headline.Text.Replace("\\\\", "\\");
            Current.Text = "";
            currentSize = string.Format(Properties.Resources.UISize, Globals.SizeInBytesToString((ulong)item.Size, true), Math.Round((item.Size / (DriveSizes[currentDrive])) * 100, 1), currentDrive);
            Size.Text = currentSize;

            GridBtn.Visibility = Visibility.Visible;

            // An item without a parent is a drive root, so there is nowhere to go back to.
            if (item.Parent == null)
            {
                //First level, we have a drive
                GridBtn.Opacity = 0.5;
                BtnBack.IsEnabled = false;
                BtnSubline.Visibility = Visibility.Hidden;
            }
            else
            {
                GridBtn.Opacity = 1;
                BtnBack.IsEnabled = true;
                BtnSubline.Text = item.Parent.Path;
                // Long parent paths become root, "...", some trailing directories, then the last
                // name.
                if (BtnSubline.Text.Length > 40)
                {
                    //Shorten to 40 chars
                    String name = Path.GetFileName(BtnSubline.Text);
                    String root = Path.GetPathRoot(BtnSubline.Text);
                    String parts = Path.GetDirectoryName(BtnSubline.Text).TrimEnd(Path.DirectorySeparatorChar);

                    BtnSubline.Text = Path.Combine(root, "...");
                    String path = "";
                    String prev = "";
                    // Prepends trailing directory names one at a time while the total stays under
                    // 40. prev keeps the last candidate, one step behind path, so the final step
                    // that reached 40 is dropped.
                    while (BtnSubline.Text.Length + name.Length + path.Length < 40)
                    {
                        prev = path;
                        path = Path.Combine(Path.GetFileName(parts), path);
                        parts = Path.GetDirectoryName(parts).TrimEnd(Path.DirectorySeparatorChar);
                    }
                    BtnSubline.Text = Path.Combine(BtnSubline.Text, prev, name);
                }

                BtnSubline.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Asks DirectoryView to step back; the UI updates when it raises RootChanged.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            DirectoryView.GoBackRootView();
        }
    }
}
