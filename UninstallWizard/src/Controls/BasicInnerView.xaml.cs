/*
 * Hosts the product list and the button that starts uninstalling, and keeps that button's enabled
 * state and caption in step with how many products are selected. SetProducts must run before
 * AddControl. SetProducts hooks each product's SelectChanged to the caption update and runs the
 * queued-product check, and AddControl needs the list so it can count selections. Clicking the
 * button opens the uninstall dialog modally over the shared list. When the dialog closes, products
 * that are no longer installed are dropped and both the wizard and the hosted list view are
 * refreshed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using LorvoTia.Core;
using LorvoTia.Core.Helpers;

using System.ComponentModel;

namespace UninstallWizard.Controls
{
    /// <summary>
    /// Interaktionslogik für BasicInnerView.xaml
    /// </summary>
    public partial class BasicInnerView : UserControl
    {
        /// <summary>
        /// This list is shared with the hosted UninstallView and the loader, and this class removes
        /// entries from it after each uninstall run.
        /// </summary>
        private List<UninstallProduct> Products;
        private UninstallView child;

        public BasicInnerView()
            : base()
        {
            InitializeComponent();

            // The button starts dimmed and disabled, which matches the zero-selection state that
            // BasicInnerView_OnChanged sets.
            BtnBack.IsEnabled = false;
            BtnBack.Opacity = 0.5;
            BtnSubline.Text = Properties.Resources.UIBtnCaptionSubline0;
            BtnSubline.Opacity = 0.5;

            this.Loaded += new System.Windows.RoutedEventHandler(this.BasicInnerView_Loaded);
        }

        private void BasicInnerView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            bool AutoSelectionDone = false;
            // If a product key is queued, the first product with that registry key (compared
            // ignoring case) is selected, and the uninstall dialog opens at once as if the button
            // had been clicked.
            string ProductRegKeyToSelect = InstalledProducts.GetQueuedProduct();
            if (!string.IsNullOrEmpty(ProductRegKeyToSelect))
            {
                foreach(UninstallProduct p in Products)
                {
                    if(ProductRegKeyToSelect.Equals(p.RegKey, StringComparison.InvariantCultureIgnoreCase))
                    {
                        p.IsSelected = true;
                        AutoSelectionDone = true;
                        break;
                    }
                }
            }

            if(AutoSelectionDone)
            {
                Btn_Click(null, null);
            }
        }

        public void SetProducts(List<UninstallProduct> products)
        {
            Products = products;
            
            foreach(UninstallProduct p in Products)
            {
                p.SelectChanged += new UninstallProduct.SelectChangedEventHandler(this.BasicInnerView_OnChanged);
            }

            this.BasicInnerView_Loaded(null, null);
        }

        public void AddControl(System.Windows.Controls.Control control)
        {
            MainGrid.Children.Add(control);
            // The control must be an UninstallView, because any other control makes this cast
            // throw InvalidCastException.
            child = (UninstallView)control;
            Grid.SetRow(control, 0);

            // Sets the button state for any products that were already selected before the control
            // was added.
            BasicInnerView_OnChanged();
        }

        private void BasicInnerView_OnChanged()
        {
            int amount = 0;
            foreach (UninstallProduct p in Products)
            {
                if (p.IsSelected)
                {
                    amount++;
                }
            }

            // Example: with no selection the button is dimmed and shows the zero caption. One
            // selection shows the singular caption, and three selections format 3 into
            // UIBtnCaptionSubline.
            if (amount == 0)
            {
                BtnBack.IsEnabled = false;
                BtnBack.Opacity = 0.5;
                BtnSubline.Text = Properties.Resources.UIBtnCaptionSubline0;
                BtnSubline.Opacity = 0.5;

                BtnBackText.Opacity = 0.5;
            }
            else
            {
                BtnSubline.Visibility = System.Windows.Visibility.Visible;
                if (amount == 1)
                {
                    BtnSubline.Text = Properties.Resources.UIBtnCaptionSubline1;
                }
                else
                {
                    BtnSubline.Text = String.Format(Properties.Resources.UIBtnCaptionSubline, amount);
                }
                BtnBack.IsEnabled = true;
                BtnBack.Opacity = 1.0;

                BtnSubline.Opacity = 1.0;
                BtnBackText.Opacity = 1.0;
            }
        }

        private void Btn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SmartProtect.Protector.eProtectState.Unlocked != SmartProtect.Protector.Instance.State)
                return; //original file integrity is broken - not showing UI 

            // The dialog receives the full list and picks out the selected products itself.
            System.Windows.Controls.Control ctrl = new UninstallDlg(Products);
            LorvoTia.Core.Dialogs.ShowModal(ctrl, Properties.Resources.DisplayName, 0.5, 0.6);

            // Products uninstalled during the dialog leave the shared list here, so the views
            // bound to that list are refreshed below.
            Products.RemoveAll(m => !m.IsInstalled);
            BasicInnerView_OnChanged();
            if (UninstallWizardBase.Instance != null)
            {
                UninstallWizardBase.Instance.Refresh();
            }
            if (child != null)
            {
                child.Refresh();
            }
        }
    }
}
