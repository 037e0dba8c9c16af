/*
 * Lists process items and rebinds the list once a second while the view is visible, with an arrow
 * beside the active sort column. The first Loaded refreshes the collection, starts a one-second
 * DispatcherTimer and draws the sort arrows; later Loaded events only restart that timer. Each
 * tick refreshes the collection, then queues RefreshList, which rebinds the list and redraws the
 * arrows. The sort buttons pass the chosen column to the collection.
 */
using ProcessViewer;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LorvoTia.Core.Controls;
using LorvoTia.Core.Helpers;

namespace ProcessViewer.Controls
{
    /// <summary>
    /// Interaction logic for ProcessListView.xaml
    /// </summary>
    public partial class ProcessListView : UserControl
    {
        private ProcessItems ProcessItems;
        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Guards the one-time setup, so a view re-added to the visual tree neither refreshes twice
        /// on Loaded nor builds a second timer.
        /// </summary>
        private bool alreadyLoaded = false;

        public ProcessListView(ProcessItems processItems)
        {
            InitializeComponent();
            
            this.ProcessItems = processItems;
            // The collection gets a back-reference to this view before the list is bound to it.
            ProcessItems.SetListView( this);
            ItemList.ItemsSource = ProcessItems;
            Loaded += ProcessListView_Loaded;
            // The timer stops while the view is out of the visual tree and starts again on Loaded.
            Unloaded += (sender, e) => dispatcherTimer?.Stop();
        }
        private void ProcessListView_Loaded(object sender, RoutedEventArgs e)
        {
            if( !alreadyLoaded)
            {
                alreadyLoaded = true;
                this.ProcessItems.Refresh();
                try
                {
                    if( dispatcherTimer == null)
                    {
                        dispatcherTimer = new DispatcherTimer();
                        dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
                        dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);
                        dispatcherTimer.Start();
                    }
                }
                catch( Exception ex)
                {
                    Logger.Instance.Error( "Error initalizing ProcessViewr" );
                    Logger.Instance.Exception(ex, "Error initalizing ProcessViewr Meter");
                    this.Visibility = Visibility.Hidden;
                }
                ShowSort();
            }
            else
                dispatcherTimer?.Start();
        }
        private void DispatcherTimer_Tick(object sender,
        EventArgs e)
        {
            // Ticks skip all work while the view is hidden or collapsed, including after a setup
            // failure.
            if( Visibility == Visibility.Visible) 
            {
                ProcessItems.Refresh();

                // RefreshList is queued on the dispatcher rather than called directly, so the
                // rebinding runs after this tick handler returns.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    RefreshList();
                }));
            }
        }

        public void ShowSort()
        {
            string Arrow = "▲";
            if (ProcessItems.Descending)
                Arrow = "▼";

            // All four labels are cleared first so at most one shows an arrow; a sort order not
            // matched below leaves them all blank.
            LblSortCPU.Text = "";
            LblSortMem.Text = "";
            LblSortName.Text = "";
            LblSortLMA.Text = "";

            switch (ProcessItems.SortOrder)
            {
                default:
                    break;
                case ProcessItems.eSortOrder.Name:
                    LblSortName.Text = Arrow;
                    break;
                case ProcessItems.eSortOrder.CPU:
                    LblSortCPU.Text = Arrow;
                    break;
                case ProcessItems.eSortOrder.Mem:
                    LblSortMem.Text = Arrow;
                    break;
                case ProcessItems.eSortOrder.LMA:
                    LblSortLMA.Text = Arrow;
                    break;
            }
        }
        public void RefreshList()
        {
            // Assigning the same collection again would not count as a change, so clearing to null
            // first makes the list rebuild its items in the current order.
            ItemList.ItemsSource = null;
            ItemList.ItemsSource = ProcessItems;
            ShowSort();
        }

        private void BtnName_Click(object sender, RoutedEventArgs e)
        {
            // These handlers only change the sort; the arrows are redrawn when ShowSort next runs,
            // such as on the next RefreshList.
            ProcessItems.SetSortBy(ProcessItems.eSortOrder.Name);
        }

        private void BtnCPU_Click(object sender, RoutedEventArgs e)
        {
            ProcessItems.SetSortBy(ProcessItems.eSortOrder.CPU);
        }

        private void BtnMem_Click(object sender, RoutedEventArgs e)
        {
            ProcessItems.SetSortBy(ProcessItems.eSortOrder.Mem);
        }

        private void BtnLMA_Click(object sender, RoutedEventArgs e)
        {
            ProcessItems.SetSortBy(ProcessItems.eSortOrder.LMA);
        }
    }
}
