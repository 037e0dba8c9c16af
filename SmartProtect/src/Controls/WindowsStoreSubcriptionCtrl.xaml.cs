using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SmartProtect;
using LorvoTia.Core;
using Colors = LorvoTia.Core.Colors;

namespace SmartProtect.Controls
{
    /// <summary>
    /// Interaction logic for WindowsStoreSubcriptionCtrl.xaml
    /// </summary>
    public partial class WindowsStoreSubcriptionCtrl : UserControl
    {
        public enum eSubscriptionState
        {
            Canceled, Year, Month
        }

        eSubscriptionState SubscriptionStateCurrent = eSubscriptionState.Year;
        public eSubscriptionState SubscriptionState;
        public WindowsStoreSubcriptionCtrl()
        {
            InitializeComponent();
            this.Loaded += WindowsStoreSubcriptionCtrl_Loaded;
        }

        /// <summary>
        /// Each load resets the result to Canceled, so callers see a plan only after it is
        /// confirmed. The pending choice restarts on Year to match the highlighted button.
        /// </summary>
        private void WindowsStoreSubcriptionCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            SubscriptionState = eSubscriptionState.Canceled;
            SubscriptionStateCurrent = eSubscriptionState.Year;
            BtnYear.ColorDefault = Colors.GreenAlpha02;
            BtnMonth.ColorDefault = Colors.GreenAlpha00;
            ImageYear.Visibility = Visibility.Visible;
            ImageMonth.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// Copies the pending choice into the result and hides the control.
        /// </summary>
        private void EasyColorBtn_Click(object sender, RoutedEventArgs e)
        {
            SubscriptionState = SubscriptionStateCurrent;
              this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Selects Year without committing it. The highlight and image must change together with
        /// the pending state so they stay in step.
        /// </summary>
        private void EasyColorBtn_Click_1(object sender, RoutedEventArgs e)
        {
            SubscriptionStateCurrent =  eSubscriptionState.Year;
            BtnYear.ColorDefault = Colors.GreenAlpha02;
            BtnMonth.ColorDefault = Colors.GreenAlpha00;
            ImageYear.Visibility = Visibility.Visible;
            ImageMonth.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// Mirror of the Year selection for Month.
        /// </summary>
        private void EasyColorBtn_Click_2(object sender, RoutedEventArgs e)
        {
            SubscriptionStateCurrent = eSubscriptionState.Month;
            BtnMonth.ColorDefault = Colors.GreenAlpha02;
            BtnYear.ColorDefault = Colors.GreenAlpha00;
            ImageYear.Visibility = Visibility.Hidden;
            ImageMonth.Visibility = Visibility.Visible;
        }
    }
}
