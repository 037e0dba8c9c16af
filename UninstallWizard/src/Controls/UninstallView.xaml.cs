/*
 * Lists the products grouped by category, with a fixed header above the list that shows the
 * category of the top visible item. Separators are flagged once in the constructor. The header
 * follows scrolling through the ScrollViewer found in the list's visual tree.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Controls;

using LorvoTia.Core;
using LorvoTia.Core.Helpers;

namespace UninstallWizard.Controls
{
    /// <summary>
    /// Interaktionslogik für UninstallView.xaml
    /// </summary>
    public partial class UninstallView : System.Windows.Controls.UserControl
    {
        private List<UninstallProduct> Products;
        private ScrollViewer scrollViewer;
        private int lastScrollOffset = 0;

        public UninstallView(List<UninstallProduct> products)
            : base()
        {
            InitializeComponent();

            Products = products;

            if (Products.Count > 0)
            {
                // Starting at 1 leaves the first item without a separator, since the fixed header
                // already names its category. Example: categories A, A, B flag only index 2.
                for (int i = 1; i < Products.Count; i++)
				{
                    if (Products[i].Category != Products[i - 1].Category)
                    {
                        Products[i].DisplaySeparator = true;
                    }
				}
            }

            ItemList.ItemsSource = Products;

            this.Loaded += new System.Windows.RoutedEventHandler(this.UninstallView_Loaded);
        }

        private void UninstallView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // If the list's first visual child is not a ScrollViewer, scrolling is not tracked and
            // the header keeps its initial category.
            scrollViewer = VisualTreeHelper.GetChild(ItemList, 0) as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.ScrollChanged += new System.Windows.Controls.ScrollChangedEventHandler(this.ScrollViewer_ScrollChanged);
            }

            //apply correct separator text
            if (lastScrollOffset >= 0 && lastScrollOffset < ItemList.Items.Count)
            {
                SeparatorText.Text = Properties.Resources.ResourceManager.GetString(
                        (ItemList.Items[lastScrollOffset] as UninstallProduct).Category.ToString());
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            // The vertical offset is used as the index of the top item, which matches item-based
            // scrolling where the offset counts items.
            int curOffset = (int)scrollViewer.VerticalOffset;

            if (curOffset != lastScrollOffset && curOffset >= 0 && curOffset < ItemList.Items.Count)
            {
                lastScrollOffset = curOffset;

                SeparatorText.Text = Properties.Resources.ResourceManager.GetString(
                        (ItemList.Items[lastScrollOffset] as UninstallProduct).Category.ToString());
            }
        }

        public void Refresh()
        {
            // Re-reads the list after products have been removed from it elsewhere.
            ItemList.Items.Refresh();
        }
    }
}
