/*
 * Wraps a content control in the inner view. It hands over the product list first, because
 * AddControl counts selections in that list and would fail on a null list.
 */
using System.Collections.Generic;

namespace UninstallWizard.Controls
{
    /// <summary>
    /// Interaktionslogik für BasicOuterView.xaml
    /// </summary>
    public partial class BasicOuterView : System.Windows.Controls.UserControl
    {
        private List<UninstallProduct> Products;

        public BasicOuterView(System.Windows.Controls.Control control, List<UninstallProduct> products)
            : base()
        {
            Products = products;

            InitializeComponent();

            InnerView.SetProducts(Products);
            InnerView.AddControl(control);
        }
    }
}
