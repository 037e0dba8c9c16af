/*
 * Loads the installed products once per process on a background task, shows progress while it
 * runs, and then replaces the progress bar with the product views. The list, the loaded flag and
 * the load task are static, so every instance shares one list. Product sizes are computed
 * afterwards on a separate long-running task that runs each product's SizeTask in list order.
 */
using System;
using System.Windows.Media.Animation;

using LorvoTia.Core;

using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace UninstallWizard.Controls
{
	/// <summary>
	/// Interaktionslogik für UninstallLoaderCtrl.xaml
	/// </summary>
	public partial class UninstallLoaderCtrl : System.Windows.Controls.UserControl
	{
        private static volatile bool ProductsLoaded = false;
        private static List<UninstallProduct> Products;
        private static Task loadTask;
        /// <summary>
        /// Read by the size loop before each product, so setting it stops the loop early.
        /// </summary>
        private volatile bool _kill = false;

        private Task sizeTask;

		public UninstallLoaderCtrl()
			: base()
		{
			this.InitializeComponent();

            // loadTask is static as well, so only the first instance loads; a later one shows the
            // same list once that load has finished.
            if (!ProductsLoaded && loadTask == null)
            {
                loadTask = Task.Factory.StartNew(() => 
                {
                    LoadProducts(this); 
                });
            }
            else
                loadTask.ContinueWith(t => Dispatcher.BeginInvoke(new Delegate_OnLoaded(OnLoaded), null), TaskContinuationOptions.OnlyOnRanToCompletion);
		}

        /// <summary>
        /// Stops the size loop before its next product and waits for the product in progress to
        /// finish.
        /// </summary>
        ~UninstallLoaderCtrl()
        {
            _kill = true;

            if (sizeTask != null && !sizeTask.IsCompleted)
            {
                sizeTask.Wait();
            }
        }

        private delegate void Delegate_OnLoaded();

        private delegate void Update_ProgressChangeDelegate(double Progress);

        private static void LoadProducts(UninstallLoaderCtrl self)
        {
            if (!ProductsLoaded)
            {
                // OrderBy is a stable sort, so the second OrderBy groups by Category while keeping
                // the DisplayName order inside each category.
                Products = UninstallProduct.AllProducts(self.AllProducts_ProgressChange).OrderBy(m => m.DisplayName).OrderBy(m => m.Category).ToList();
                
                self.sizeTask = Task.Factory.StartNew(() =>
                {
                    foreach (UninstallProduct p in Products)
                    {
                        if (self._kill)
                            break;
                        if (p.SizeTask != null)
                        {
                            // Running the sizes one by one on this task keeps them off the UI
                            // thread and in display order.
                            p.SizeTask.RunSynchronously();
                        }
                    }
                }, TaskCreationOptions.LongRunning);

                // The flag is set before OnLoaded is queued, so later instances take the
                // continuation path instead of loading again.
                ProductsLoaded = true;
                self.Dispatcher.BeginInvoke(new Delegate_OnLoaded(self.OnLoaded), null);
            }
        }

        private void Update_ProgressChange(double Progress)
        {
            // Progress arrives as a fraction, so 0.25 becomes 25 on the bar.
            PbProgress.SetProgressDispatched(Progress * 100, Properties.Resources.Progress, false);
        }

        private void AllProducts_ProgressChange(double Progress)
        {
            // The progress callback comes from the load task, so the update is queued on the UI
            // thread.
            this.Dispatcher.BeginInvoke(new Update_ProgressChangeDelegate(this.Update_ProgressChange), Progress);
        }

        private void OnLoaded()
        {
            // The same list instance backs both views, so removals made by the inner view appear
            // in the list view after a refresh.
            Content.Content = new BasicOuterView(new UninstallView(Products), Products);
            PbProgress.Visibility = System.Windows.Visibility.Collapsed;
            Content.Visibility = System.Windows.Visibility.Visible;
        }
	}
}
