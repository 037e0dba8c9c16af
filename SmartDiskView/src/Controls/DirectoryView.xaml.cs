/*
 * Lists the sub-folders of the current Item as clickable rows, largest first. ChangeRootPartion
 * scans a drive on a worker thread and posts the result back to the dispatcher, where SetItem
 * rebuilds the rows and raises RootChanged. Clicking a row with sub-folders makes it the Item,
 * GoBackRootView returns to its Parent, and hovering raises HoverDir.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using SmartDiskView.FileSystem;
using LorvoTia.Core;
using LorvoTia.Core.Controls;
using LorvoTia.Core.Helpers;

namespace SmartDiskView.Controls
{
    /// <summary>
    /// Shows the sub-folders of the current Item largest first, each with a bar for its share of
    /// the Item's size.
    /// </summary>
    public partial class DirectoryView : UserControl
    {
        public delegate void HoverDirEventHandler(DiskViewItem item);

        /// <summary>
        /// Raised with the folder under the pointer, and with null when the pointer leaves it.
        /// </summary>
        public event HoverDirEventHandler HoverDir;

        public static RoutedEvent RootChangedEvent = EventManager.RegisterRoutedEvent(
            "RootChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DirectoryView));
        public event RoutedEventHandler RootChanged { add { AddHandler(RootChangedEvent, value); } remove { RemoveHandler(RootChangedEvent, value); } }

        public DiskViewItem Item { get; private set; }

        private bool Scanning;

        public DirectoryView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts scanning the drive in the background; when the scan ends, its root becomes the
        /// current Item. False while another scan runs.
        /// </summary>
        public bool ChangeRootPartion(string drive)
        {
            // Scanning is cleared only in the dispatcher callback after the scan, so a call made
            // during a scan returns false and starts no second scan.
            if (Scanning)
                return false;
            Scanning = true;
            // The panel stays empty while the scan runs, but Item keeps the previous folder until
            // SetItem replaces it.
            ItemPanel.Children.Clear();
            Task.Run(() =>
            {
                DiskViewItem root = DiskViewItem.Scan(drive);
                // SetItem creates UI elements, so it must run on the control's dispatcher, not on
                // the scan's worker thread.
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    Scanning = false;
                    SetItem(root);
                }));
            });
            return true;
        }

        public void GoBackRootView()
        {
            // Nothing happens before the first scan ends (Item is null) or at a scan root (Parent
            // is null).
            if (Item?.Parent != null)
                SetItem(Item.Parent);
        }

        private void SetItem(DiskViewItem item)
        {
            Item = item;
            ItemPanel.Children.Clear();
            foreach (DiskViewItem child in item.Children.OrderByDescending(c => c.Size))
            {
                var bar = new Grid() { Height = 24 };
                // The two star columns split the bar by bytes: a 30-byte child of a 100-byte Item
                // gets 30* and 70*, so the rectangle in column 0 fills 30% of the row.
                bar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(child.Size, GridUnitType.Star) });
                bar.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(item.Size - child.Size, GridUnitType.Star) });
                bar.Children.Add(new Rectangle() { Fill = Brushs.GreyLight });
                var text = new TextBlock()
                {
                    Text = child.OwnPath + "  " + Globals.SizeInBytesToString((ulong)child.Size, true),
                    Margin = new Thickness(4, 0, 4, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                // The label spans both columns so it is not squeezed into the child's share of the
                // bar.
                Grid.SetColumnSpan(text, 2);
                bar.Children.Add(text);

                var row = new EasyColorBtn() { Content = bar, Tag = child, HorizontalContentAlignment = HorizontalAlignment.Stretch };
                row.HoverChange += Row_HoverChange;
                row.Click += Row_Click;
                ItemPanel.Children.Add(row);
            }
            RaiseEvent(new RoutedEventArgs(RootChangedEvent, this));
        }

        private void Row_HoverChange(object sender, RoutedEventArgs e)
        {
            var row = (EasyColorBtn)sender;
            // When the pointer leaves a row, IsHover is false and listeners get null.
            HoverDir?.Invoke(row.IsHover ? (DiskViewItem)row.Tag : null);
        }

        /// <summary>
        /// Only a folder with sub-folders is opened.
        /// </summary>
        private void Row_Click(object sender, RoutedEventArgs e)
        {
            var child = (DiskViewItem)((EasyColorBtn)sender).Tag;
            // A folder without sub-folders would show no rows, so clicking it leaves the view
            // unchanged.
            if (child.Children.Count > 0)
                SetItem(child);
        }
    }
}
