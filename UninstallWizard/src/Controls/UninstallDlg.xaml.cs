/*
 * Uninstalls the selected products in a three-step dialog: a start summary, a progress step that
 * handles one product at a time, and a result summary. The next button moves from Start to
 * Deinstalling, sets the skip flag while uninstalling, and collapses the dialog at Result. Each
 * product's StartUninstall gets StartNextProduct as its completion callback, which queues
 * NextProduct on the dispatcher, so the products run one after another. IsSkipped is passed as the
 * cancel check that the skip button feeds. Freed space is estimated from the sizes of removed
 * products and from the change in free drive space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Animation;

using LorvoTia.Core;
using LorvoTia.Core.Helpers;


namespace UninstallWizard.Controls
{
    /// <summary>
    /// Interaction logic for UninstallDlg.xaml
    /// </summary>
    public partial class UninstallDlg : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// This is a private list, so removing entries in BuildResult does not change the caller's
        /// list.
        /// </summary>
        private List<UninstallProduct> Products;

        private enum eStep
        {
            Start = 0,
            Deinstalling = 1,
            Result = 2
        }

        private eStep Step = eStep.Start;
        /// <summary>
        /// Counts the quiet-install products, which sit at the front of Products.
        /// </summary>
        private int automaticCount;
        private bool Skipped = false;
        /// <summary>
        /// Index of the next product to start. After a start it points one past the product that is
        /// running.
        /// </summary>
        private int currentProduct = 0;
        /// <summary>
        /// Sum of Size for products confirmed as uninstalled, which is a lower bound for the space
        /// freed.
        /// </summary>
        private long minSize;
        /// <summary>
        /// Set while a quiet product that stayed installed is retried with the manual approach, so
        /// each product gets at most one retry.
        /// </summary>
        private bool triedManual = false;
        /// <summary>
        /// Free space summed over all valid drives before anything is uninstalled.
        /// </summary>
        private long oldSize;

        public UninstallDlg(List<UninstallProduct> products)
            : base()
        {
            Products = new List<UninstallProduct>();
            foreach(UninstallProduct p in products)
            {
                if(p.IsSelected)
                {
                    // Quiet products are inserted ahead of the manual ones, keeping selection
                    // order within each group. Example: selecting A (manual), B (quiet) and C
                    // (quiet) in that order builds [A], then [B, A], then [B, C, A].
                    if (p.IsQuietInstall)
                    {
                        Products.Insert(automaticCount, p);
                        automaticCount++;
                    }
                    else
                    {
                        Products.Add(p);
                    }
                }
            }

            InitializeComponent();

            oldSize = GetTotalAvailableSpace();

            this.Loaded += new System.Windows.RoutedEventHandler(this.UninstallDlg_Loaded);
        }

        private void UninstallDlg_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            BuildStep();
        }

        private void BuildStep()
        {
            switch(Step)
            {
                case eStep.Start:
                    System.Diagnostics.Debug.WriteLine("-- uninstall - start");
                    BuildStart();
                    break;

                case eStep.Deinstalling:
                    System.Diagnostics.Debug.WriteLine("-- uninstall - uninstalling");
                    NextProduct(); //populate progress view
                    break;

                case eStep.Result:
                    System.Diagnostics.Debug.WriteLine("-- uninstall - done");
                    BuildResult();
                    break;

                default:
                    break;
            }
        }

        private bool IsSkipped()
        {
            return Skipped;
        }

        private void StartNextProduct()
        {
            System.Diagnostics.Debug.WriteLine("-- uninstall - start next product");
            // Queuing rather than calling directly runs NextProduct on the UI thread after the
            // completion callback has returned.
            this.Dispatcher.BeginInvoke(new UninstallProduct.UninstallDoneDelegate(this.NextProduct), null);
        }

        private void NextProduct()
        {
            System.Diagnostics.Debug.WriteLine("-- uninstall - next product");
            // The flag is cleared for every product, so a skip only affects the uninstall that was
            // running when it was pressed.
            this.Skipped = false;

            //count to min size
            int lastItem = currentProduct-1;
            // The product checked here is the one that just finished, because currentProduct was
            // advanced right after it started.
            if (lastItem >= 0)
            {
                if (!Products[lastItem].IsInstalled)
                {
                    minSize += Products[lastItem].Size;
                }
                else
                {
                    //solution: try again - but use a manual uninstallation approach
                    if (!triedManual && Products[lastItem].IsQuietInstall)
                    {
                        triedManual = true;
                        System.Diagnostics.Debug.WriteLine("-- uninstall - product left installed, force manual uninstall approach");
                        CurrentStepContent.Text = String.Format(Properties.Resources.DlgStep2ManualForced, Products[lastItem].DisplayName);
                        Products[lastItem].StartUninstall(new UninstallProduct.UninstallDoneDelegate(this.StartNextProduct), new UninstallProduct.UninstallCancelDelegate(this.IsSkipped), true);
                        return;
                    }
                }
            }
            // Reached when the previous product was removed, was already retried, or is a manual
            // product that stayed installed. The retry flag resets for the next product.
            triedManual = false;

            // When the counter reaches the count, every product has been started and the dialog
            // moves on to the result step.
            if (currentProduct == Products.Count)
            {
                System.Diagnostics.Debug.WriteLine("-- uninstall - finished all");

                Step = eStep.Result;
                BuildStep();
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("-- uninstall - uninstall product " + (currentProduct+1));

                // Shows a 1-based position, for example 2 of 3 when currentProduct is 1.
                CurrentStep.Text = String.Format(Properties.Resources.DlgStep2Text, currentProduct + 1, Products.Count);
                BtnNext1.Visibility = System.Windows.Visibility.Visible;
                BtnText.Visibility = System.Windows.Visibility.Visible;
                BtnText.Text = Properties.Resources.DlgBtnSkip;

                if (Products[currentProduct].IsQuietInstall)
                {
                    CurrentStepContent.Text = String.Format(Properties.Resources.DlgStep2Automatic, Products[currentProduct].DisplayName);
                }
                else
                {
                    CurrentStepContent.Text = String.Format(Properties.Resources.DlgStep2Manual, Products[currentProduct].DisplayName);
                }
                Products[currentProduct].StartUninstall(new UninstallProduct.UninstallDoneDelegate(this.StartNextProduct), new UninstallProduct.UninstallCancelDelegate(this.IsSkipped), false);
                // The counter advances after starting, so the next NextProduct call inspects this
                // product first.
                currentProduct++;
            }
        }

        private void BuildResult()
        {
            CurrentStep.Text = String.Format(Properties.Resources.DlgStep3Text, Products.Count);
            BtnNext1.Visibility = System.Windows.Visibility.Visible;
            BtnText.Visibility = System.Windows.Visibility.Visible;
            BtnText.Text = Properties.Resources.DlgBtnClose;

            int fails;
            // fails holds the number of products that were run, taken before the removal.
            // Afterwards Products keeps only the ones still installed, so fails minus
            // Products.Count is the number removed.
            fails = Products.Count;
            Products.RemoveAll(m => !m.IsInstalled);

            System.Diagnostics.Debug.WriteLine("-- uninstallation result: " + string.Join(" || ", Products.Select((x,i) => string.Format("[{0}]: {1}: {2}", i, x.DisplayName, x.IsInstalled))));

            long measuredSize = GetTotalAvailableSpace() - oldSize;
            // Taking the larger value keeps the figure non-negative and at least the summed
            // product sizes, even when other disk activity shrinks the measured gain.
            long deinstallSize = Math.Max(minSize, measuredSize);

            // Example: with 3 products and 2 removed, Products.Count is 1, so DlgStep3 gets 2.
            // With 1 removed, DlgStep31 is used, and with none removed the error text DlgStep30 is
            // shown.
            if (fails == Products.Count)
            {
                CurrentStepContent.Text = Properties.Resources.DlgStep30; //errors
            }
            else
            {
                if (fails - Products.Count == 1)
                {
                    CurrentStepContent.Text = string.Format(Properties.Resources.DlgStep31, Globals.SizeInBytesToString((ulong)deinstallSize, true));
                }
                else
                {
                    CurrentStepContent.Text = string.Format(Properties.Resources.DlgStep3,
                                                            fails - Products.Count,
                                                            Globals.SizeInBytesToString((ulong)deinstallSize, true));
                }
            }
        }

        private long GetTotalAvailableSpace()
        {
            long space = 0;
            foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
            {
                // Only drives accepted by Globals.IsDriveInfoValid are included in the sum.
                if (Globals.IsDriveInfoValid(drive))
                {
                    space += drive.TotalFreeSpace;
                }
            }
            return space;
        }

        private void BuildStart()
        {
            if(Products.Count == 1)
            {
                CurrentStep.Text = Properties.Resources.DlgStep1Text1;
            }
            else
            {
                CurrentStep.Text = String.Format(Properties.Resources.DlgStep1Text, Products.Count);
            }
            BtnNext1.Visibility = System.Windows.Visibility.Visible;
            BtnText.Visibility = System.Windows.Visibility.Visible;
            BtnText.Text = Properties.Resources.DlgBtn;

            string automatic = "";
            string manual = "";

            if(automaticCount > 0)
            {
                if (automaticCount == 1)
                {
                    automatic = Properties.Resources.DlgStep1Automatic1;
                }
                else
                {
                    automatic = String.Format(Properties.Resources.DlgStep1Automatic, automaticCount);
                }
            }

            // Example: 3 products with automaticCount 1 give the singular automatic text plus the
            // manual text formatted with 2, joined by a blank line.
            if(Products.Count-automaticCount > 0)
            {
                if(Products.Count-automaticCount == 1)
                {
                    manual = Properties.Resources.DlgStep1Manual1;
                }
                else
                {
                    manual = String.Format(Properties.Resources.DlgStep1Manual, Products.Count-automaticCount);
                }
            }

            if(!string.IsNullOrEmpty(automatic))
            {
                CurrentStepContent.Text = automatic;
                if(!string.IsNullOrEmpty(manual))
                {
                    CurrentStepContent.Text += "\n" + "\n" + manual;
                }
            }
            else
            {
                // With no quiet products only the manual text is shown, and it is empty when
                // Products is empty.
                CurrentStepContent.Text = manual;
            }
        }

        private void BtnNext1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("-- uninstallation next button click");
            if (Step == eStep.Start)
            {
                System.Diagnostics.Debug.WriteLine("-- uninstallation next button click in start");

                // Moving to Deinstalling starts the first product through NextProduct.
                Step = eStep.Deinstalling;
                BuildStep();
            }
            else if(Step == eStep.Deinstalling)
            {
                System.Diagnostics.Debug.WriteLine("-- uninstallation next button click in uninstalling");
                //skip
                Skipped = true;
            }
            else if(Step == eStep.Result)
            {
                System.Diagnostics.Debug.WriteLine("-- uninstallation next button click in results");

                // Collapsing the control ends the dialog, and the caller then refreshes its lists.
                Visibility = System.Windows.Visibility.Collapsed;
                LorvoTia.Core.Firework.Fire();
            }
        }
    }
}
