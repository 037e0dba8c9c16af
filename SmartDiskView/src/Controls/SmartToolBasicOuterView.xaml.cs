/*
 * Code-behind for SmartToolBasicOuterView, whose constructor only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartDiskView.Controls
{
    /// <summary>
    /// Interaktionslogik für SmartToolBasicOuterView.xaml
    /// </summary>
    public partial class SmartToolBasicOuterView : UserControl
    {
        public SmartToolBasicOuterView()
        {
            InitializeComponent();
        }
    }
}
