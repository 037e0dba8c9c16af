/*
 * Shows one mode as a tile with a two-part caption, description, logo and on/off switch. The
 * constructor picks logos by mode Id, splits the name into a big and a small caption, sets the
 * switch from the mode's state and subscribes to its state changes. State change events are moved
 * onto the control's dispatcher before the switch and logo are updated. The switch and config
 * buttons act only when the protector is Unlocked; config raises ShowDetail with the mode's config
 * control.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;
using static SmartCheck.Controls.SmartCtrl;

namespace SmartCheck.Controls
{
    /// <summary>
    /// Interaction logic for SmartModeCtrl.xaml
    /// </summary>
    public partial class SmartModeCtrl : UserControl
    {
        /// <summary>
        /// Caption, description and icon are bindable properties; DataContext is this control, so
        /// the XAML binds to them directly.
        /// </summary>
        public static readonly DependencyProperty CaptionBigProperty =
            DependencyProperty.Register("CaptionBig", typeof(string), typeof(SmartModeCtrl));

        public string CaptionBig
        {
            get { return (string)GetValue(CaptionBigProperty); }
            set { SetValue(CaptionBigProperty, value); }
        }

        public static readonly DependencyProperty CaptionSmallProperty =
            DependencyProperty.Register("CaptionSmall", typeof(string), typeof(SmartModeCtrl));

        public string CaptionSmall
        {
            get { return (string)GetValue(CaptionSmallProperty); }
            set { SetValue(CaptionSmallProperty, value); }
        }

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(SmartModeCtrl));

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public static readonly DependencyProperty IconSrcProperty =
            DependencyProperty.Register("IconSrc", typeof(string), typeof(SmartModeCtrl));

        public string IconSrc
        {
            get { return (string)GetValue(IconSrcProperty); }
            set { SetValue(IconSrcProperty, value); }
        }

        /// <summary>
        /// Both stay null for any Id other than the two matched below; RefreshLogo then leaves
        /// Logo.Source unchanged.
        /// </summary>
        public BitmapImage LogoOn;
        public BitmapImage LogoOff;

        ISmartMode SmartMode { get; set; }
        public event ShowDetailEventHandler ShowDetail;
        public SmartModeCtrl(ISmartMode smartMode)
        {
            SmartMode = smartMode;

            DataContext = this;

            // The logos are picked by exact Id match before InitializeComponent.
            if (SmartMode.Id == "InstantBoostBase")
            {
                LogoOn = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "flame_on.png")));
                LogoOff = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "flame_off.png")));
            }
            else if (SmartMode.Id == "PowerSaverBase")
            {
                LogoOn = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "power_on.png")));
                LogoOff = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "power_off.png")));
            }
            InitializeComponent();

            CaptionBig = SmartMode.Name;
            CaptionSmall = "";

            // Scans from the second character; at the first pair of consecutive uppercase letters
            // the name is split before the first of the pair. Example: "SmartPCBoost" finds 'P' at
            // 5 then 'C' at 6, giving "Smart" and "PCBoost".
            bool lastCharWasUpperCase = false;
            int captionIndex = 0;
            for (int i = 1; i < SmartMode.Name.Length; i++)
            {
                if (Char.IsUpper(SmartMode.Name[i]))
                {
                    captionIndex = i;
                    if (lastCharWasUpperCase)
                    {
                        CaptionBig = SmartMode.Name.Substring(0, i - 1);
                        CaptionSmall = SmartMode.Name.Substring(i - 1);

                        break;
                    }
                    else
                        lastCharWasUpperCase = true;
                }
                else
                {
                    lastCharWasUpperCase = false;
                }

            }
            // Without such a pair, the split falls at the last uppercase letter seen:
            // "PowerSaverBase" gives "PowerSaver" and "Base"; a name with no uppercase after its
            // first character stays whole in CaptionBig.
            if (string.IsNullOrEmpty(CaptionSmall) && captionIndex > 0)
            {
                CaptionBig = SmartMode.Name.Substring(0, captionIndex);
                CaptionSmall = SmartMode.Name.Substring(captionIndex);
            }

            Description = SmartMode.Description;


            SmartMode.StateChange += SmartMode_StateChange;
            // Sets the switch from the mode's current state. The switch is disabled while the mode
            // is Changing.
            BtnSwitch.IsChecked = SmartMode.State == ISmartMode.eSmartModeState.On;
            BtnSwitch.IsEnabled = SmartMode.State != ISmartMode.eSmartModeState.Changing;

            // With no config control available, the config button and details image are hidden but
            // keep their space.
            if (!SmartMode.CtrlAvailable)
            {
                BtnConfig.Visibility = Visibility.Hidden;
                ImgDetails.Visibility = Visibility.Hidden;
            }

            RefreshLogo();
            Loaded += SmartModeCtrl_Loaded;
        }
        /// <summary>
        /// Picks the logo from the switch's checked state, so it must run after the switch has been
        /// set from the mode's state.
        /// </summary>
        void RefreshLogo()
        {
            if (BtnSwitch.IsChecked)
            {
                if (LogoOn != null) Logo.Source = LogoOn;
            }
            else
            {
                if (LogoOff != null) Logo.Source = LogoOff;
            }
        }

        private void SmartModeCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            // The settings icon is loaded only when the control is loaded.
            ImgDetails.Source = new BitmapImage(new Uri(System.IO.Path.Combine(Globals.AbsoluteResourcesDirectory, "IconSettings.png")));
        }

        private delegate void Update_StateChangeDelegate(object sender, ISmartMode.SmartModeStateChangeEventArgs e);
        private void Update_StateChange(object sender, ISmartMode.SmartModeStateChangeEventArgs e)
        {
            BtnSwitch.IsChecked = SmartMode.State == ISmartMode.eSmartModeState.On;
            BtnSwitch.IsEnabled = SmartMode.State != ISmartMode.eSmartModeState.Changing;
            RefreshLogo();
        }

        private void SmartMode_StateChange(object sender, ISmartMode.SmartModeStateChangeEventArgs e)
        {
            // Queues the update on the control's dispatcher, so the switch and logo are touched on
            // their own thread whichever thread raises the event.
            Dispatcher.BeginInvoke(new Update_StateChangeDelegate(Update_StateChange), new object[] { sender, e });
        }

        /// <summary>
        /// StartSwitch runs only when unlocked; the switch's checked state is later set from the
        /// mode's state by Update_StateChange.
        /// </summary>
        private void BtnSwitch_Click(object sender, RoutedEventArgs e)
        {
            if (SmartProtect.Protector.Instance.State == SmartProtect.Protector.eProtectState.Unlocked)
            {
                SmartMode.StartSwitch();
            }
        }

        private void BtnConfig_Click(object sender, RoutedEventArgs e)
        {
            // The mode, not this control, is passed as sender, which SmartCtrl casts to ISmartMode
            // for the dialog title.
            if (SmartProtect.Protector.Instance.State == SmartProtect.Protector.eProtectState.Unlocked)
                ShowDetail(SmartMode, new ShowDetailCtrlEventArgs() { DetailCtrl = SmartMode.ConfigCtrl });
        }
    }
}
