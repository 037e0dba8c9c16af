/*
 * Shows one process as a card: its file name, display path, icon, an installed product name when a
 * folder lookup finds one, and a 60-bar chart of last-minute usage. All of this is filled in on
 * Loaded rather than in the constructor, so the named XAML elements exist and the chart grid has a
 * measured height. The three buttons run a web search for the file name, queue an uninstall of the
 * program's folder and open the wizard, or just dismiss the card.
 */
using ProcessViewer;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Controls;

namespace ProcessViewer.Controls
{
    /// <summary>
    /// Interaction logic for ProcessItemCtrl.xaml
    /// </summary>
    public partial class ProcessItemCtrl : UserControl
    {
        private ProcessItem ProcessItem;
        public ImageSource Icon { get; private set; }

        public ProcessItemCtrl(ProcessItem processItem)
        {
            this.ProcessItem = processItem;
            InitializeComponent();
            Loaded += ProcessItemCtrl_Loaded;
        }

        private void ProcessItemCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            string Filename = Path.GetFileName(ProcessItem.Path);
            // GetFileName gives null or empty for a missing path or one ending in a separator, so
            // the process name is shown instead.
            if (string.IsNullOrEmpty(Filename))
                Filename = ProcessItem.Name;
            this.LblName.Content = Filename;
            this.LblPath.Content = ProcessItem.DisplayPath;

            this.Icon = Images.IcoFromFile(ProcessItem.Path);
            // On a null icon the image keeps whatever source the XAML set.
            if (Icon != null)
                this.ImgIcon.Source = Icon;

            try
            {
                String ProductName = InstalledProducts.GetProductForPath(Path.GetDirectoryName(ProcessItem.Path));
                if (!String.IsNullOrEmpty(ProductName))
                {
                    this.LblProduct.Content = ProductName;
                }
                else 
                { 
                    this.Btn2.Visibility = Visibility.Hidden;
                }
            }
            catch(Exception)
            {
                this.Btn2.Visibility = Visibility.Hidden;
            }

            // Bar heights are fractions of the grid's height as read here, once, so they do not
            // follow later resizes; each rectangle goes into the column just added.
            for (int i = 0; i < 60; i++)
            {
                var col = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
                GridLMA.ColumnDefinitions.Add(col);
                var rect= new System.Windows.Shapes.Rectangle()
                {
                    VerticalAlignment = VerticalAlignment.Bottom,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Height = GridLMA.ActualHeight * ProcessItem.GetLastMinuteUsageScaled(i),
                    Fill = Brushs.BlueDark,
                };
                GridLMA.Children.Add(rect);
                Grid.SetColumn(rect, GridLMA.ColumnDefinitions.Count - 1);
            }
        }

        private void EasyColorBtn_Click(object sender, RoutedEventArgs e)
        {
            // The empty-string fallback keeps EscapeDataString from throwing when the path has no
            // file name.
            Globals.OpenUrl("http://www.google.com/search?q="+Uri.EscapeDataString(Path.GetFileName( ProcessItem.Path) ?? "") );
        }

        private void EasyColorBtn_Click_1(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            InstalledProducts.QueueUninstall(Path.GetDirectoryName(ProcessItem.Path));
            WindowManager.ShowWindow("UninstallWizardBase");
        }
        private void EasyColorBtn_Click_2(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }
    }
}
