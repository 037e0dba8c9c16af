/*
 * Displays one product row bound to DataSource, with a category header above the row when the
 * product starts a new category. When the product reports that its size check is done, the row
 * rebinds on the UI thread so the size values are read again.
 */
using System.Windows.Controls;
using System.Windows;

using LorvoTia.Core;
using LorvoTia.Core.Helpers;

namespace UninstallWizard.Controls
{
    /// <summary>
    /// Interaktionslogik für DetailListItem.xaml
    /// </summary>
    public partial class DetailListItem : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(UninstallProduct), typeof(DetailListItem));

        public UninstallProduct DataSource
        {
            get { return (UninstallProduct)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// Loaded can fire again whenever the control re-enters the visual tree. This flag makes
        /// sure the event subscription and the height doubling happen only once.
        /// </summary>
        private bool AlreadyLoaded;

        public DetailListItem()
            : base()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if(!AlreadyLoaded)
            {
                if(DataSource != null)
                {
                    DataSource.SizeCheckDone += new UninstallProduct.SizeCheckDoneHandler(this.DataSource_SizeCheckDone);
                }
                AlreadyLoaded = true;
                DataContext = DataSource;
                if (DataSource != null && DataSource.DisplaySeparator)
                {
                    // Doubling the height leaves room for the category header above the row
                    // content.
                    this.Height = this.Height * 2;
                    SeparatorBack.Visibility = Visibility.Visible;
                    SeparatorText.Visibility = Visibility.Visible;

                    // The category's name serves as the resource key for the header text.
                    SeparatorText.Text =
                        Properties.Resources.ResourceManager.GetString(DataSource.Category.ToString());
                }
            }
        }

        private void UpdateSize()
        {
            object data = DataContext;
            // Setting the context to null and then back makes every binding re-read its source
            // values.
            DataContext = null;
            DataContext = data;
        }

        private void DataSource_SizeCheckDone()
        {
            // Size checks run on a background task in the loader, so the rebind is queued on the
            // dispatcher rather than run directly.
            this.Dispatcher.BeginInvoke(new UninstallProduct.SizeCheckDoneHandler(this.UpdateSize), null);
        }
    }
}
