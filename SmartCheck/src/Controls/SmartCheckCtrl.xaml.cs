/*
 * Presents one check as a card with captions split from its name, its result text, an action
 * button, a details button and a progress bar. The constructor copies the check's texts into
 * bindable properties and subscribes to the check's progress and state events. Each handler posts
 * its update to the UI thread, refreshes the card, and then re-raises the event with the check as
 * sender. Clicking details either raises ShowDetail at once or, when no details exist yet, starts
 * the check and sets a flag so the details open once it finishes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Media.Imaging;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;
using System.Windows.Controls.Primitives;

namespace SmartCheck.Controls
{
    public partial class SmartCheckCtrl : UserControl
    {
        bool AlreadyLoaded;
        /// <summary>
        /// BtnDetails_Click sets this when details are requested before any exist, and
        /// Update_StateChange clears it once it has shown them.
        /// </summary>
        bool TryToShowDetailsAfterAction;

        ISmartCheck SmartCheck { get; set; }

        /// <summary>
        /// These are dependency properties, so the XAML bindings refresh when the handlers below
        /// assign new texts.
        /// </summary>
        public static readonly DependencyProperty CaptionBigProperty = DependencyProperty.Register(nameof(CaptionBig), typeof(string), typeof(SmartCheckCtrl));
        public static readonly DependencyProperty CaptionSmallProperty = DependencyProperty.Register(nameof(CaptionSmall), typeof(string), typeof(SmartCheckCtrl));
        public static readonly DependencyProperty ResultTextProperty = DependencyProperty.Register(nameof(ResultText), typeof(string), typeof(SmartCheckCtrl));
        public static readonly DependencyProperty BtnCaptionProperty = DependencyProperty.Register(nameof(BtnCaption), typeof(string), typeof(SmartCheckCtrl));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(nameof(Description), typeof(string), typeof(SmartCheckCtrl));

        public string CaptionBig { get { return (string)GetValue(CaptionBigProperty); } set { SetValue(CaptionBigProperty, value); } }
        public string CaptionSmall { get { return (string)GetValue(CaptionSmallProperty); } set { SetValue(CaptionSmallProperty, value); } }
        public string ResultText { get { return (string)GetValue(ResultTextProperty); } set { SetValue(ResultTextProperty, value); } }
        public string BtnCaption { get { return (string)GetValue(BtnCaptionProperty); } set { SetValue(BtnCaptionProperty, value); } }
        public string Description { get { return (string)GetValue(DescriptionProperty); } set { SetValue(DescriptionProperty, value); } }


        public event SmartCtrl.ShowDetailEventHandler ShowDetail;
        public event ISmartCheck.SmartCheckProgressChangeEventHandler ProgressChange;
        public event ISmartCheck.SmartCheckStateChangeEventHandler StateChange;


        public SmartCheckCtrl(ISmartCheck smartCheck)
        {
            SmartCheck = smartCheck;
            // This is set before InitializeComponent so the XAML bindings resolve against this
            // control's own properties.
            DataContext = this;
            InitializeComponent();
            CaptionBig = SmartCheck.Name;
            CaptionSmall = "";
            bool caseChanged = false;
            int changedIndex = 0;
            // The loop starts at index 1, which skips the leading capital. When two uppercase
            // letters appear in a row, the name is split before the first of them, so "MyPCBoost"
            // gives "My" and "PCBoost". Otherwise changedIndex ends on the last uppercase letter.
            for (int i = 1; i < SmartCheck.Name.Length; i++)
            {
                if (char.IsUpper(SmartCheck.Name[i]))
                {
                    changedIndex = i;
                    if (caseChanged)
                    {
                        CaptionBig = SmartCheck.Name.Substring(0, i - 1);
                        CaptionSmall = SmartCheck.Name.Substring(i - 1);
                        break;
                    }
                    else
                    {
                        caseChanged = true;
                    }
                }
                else
                {
                    caseChanged = false;
                }
            }
            // Without a double capital, the name is split at its last uppercase letter, so
            // "StartUpBooster" gives "StartUp" and "Booster". A name with no uppercase letter
            // after the first character stays whole in CaptionBig.
            if (String.IsNullOrEmpty(CaptionSmall) && changedIndex > 0)
            {
                CaptionBig = SmartCheck.Name.Substring(0, changedIndex);
                CaptionSmall = SmartCheck.Name.Substring(changedIndex);
            }
            ResultText = SmartCheck.Result;
            BtnCaption = SmartCheck.BtnCaption;
            Description = SmartCheck.Description;
            SmartCheck.StateChange += SmartCheck_StateChange;
            SmartCheck.ProgressChange += SmartCheck_ProgressChange;
            Loaded += SmartCheckCtrl_Loaded;
        }

        private void SmartCheckCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs only on the first Loaded event, since WPF can raise Loaded again when the
            // card re-enters the visual tree.
            if (!AlreadyLoaded)
            {
                AlreadyLoaded = true;
                ImgDetails.Source = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, @"IconSettings.png")));
                PbProgress.SetStateUnknown();
            }
        }

        private delegate void Update_ProgressChangeDelegate(object sender, ISmartCheck.SmartCheckProgressChangeEventArgs e);
        private void Update_ProgressChange(object sender, ISmartCheck.SmartCheckProgressChangeEventArgs e)
        {
            // Progress is a fraction scaled to the bar's range, so 0.42 becomes 42. A null Text
            // leaves the previous result text in place.
            PbProgress.Value = e.Progress * 100;
            if (e.Text != null)
            {
                ResultText = e.Text;
            }
            // The event is forwarded with the check itself as sender, not the original sender.
            ProgressChange(SmartCheck, e);
        }

        private void SmartCheck_ProgressChange(object sender, ISmartCheck.SmartCheckProgressChangeEventArgs e)
        {
            // The check may raise this event off the UI thread, so BeginInvoke queues the update
            // on the control's dispatcher without waiting for it to run.
            Dispatcher.BeginInvoke(new Update_ProgressChangeDelegate(Update_ProgressChange), sender, e);
        }

        private delegate void Update_StateChangeDelegate(object sender, ISmartCheck.SmartCheckStateChangeEventArgs e);
        private void Update_StateChange(object sender, ISmartCheck.SmartCheckStateChangeEventArgs e)
        {
            BtnCaption = SmartCheck.BtnCaption;
            switch (e.State)
            {
                case ISmartCheck.eSmartCheckState.Checking:
                case ISmartCheck.eSmartCheckState.Solving:
                    PbProgress.Visibility = Visibility.Visible;
                    // Details stay disabled while a check or action runs, and are enabled again in
                    // every other state.
                    BtnDetails.Opacity = 0.5;
                    BtnDetails.IsEnabled = false;
                    break;
                default:
                    // Any state other than Checking or Solving settles the card: the result text
                    // is read again, and the bar is set to the warning, OK or unknown state
                    // according to ResultState.
                    ResultText = SmartCheck.Result;
                    if (SmartCheck.ResultState == ISmartCheck.eResultState.Bad)
                    {
                        PbProgress.SetStateWARN();
                    }
                    else if (SmartCheck.ResultState == ISmartCheck.eResultState.Good)
                    {
                        PbProgress.SetStateOK();
                    }
                    else
                    {
                        PbProgress.SetStateUnknown();
                    }
                    BtnDetails.Opacity = 1;
                    BtnDetails.IsEnabled = true;
                    break;
            }
            // Listeners hear about the new state before any detail view opens.
            StateChange(SmartCheck, e);
            if (e.State == ISmartCheck.eSmartCheckState.Checked || e.State == ISmartCheck.eSmartCheckState.Solved)
            {
                if (TryToShowDetailsAfterAction && SmartCheck.DetailsAvailable)
                {
                    // The flag is cleared before ShowDetail is raised, so later checks or solves
                    // do not reopen the details.
                    TryToShowDetailsAfterAction = false;
                    var eventArgs = new SmartCtrl.ShowDetailCtrlEventArgs() { DetailCtrl = SmartCheck.DetailCtrl };
                    ShowDetail(SmartCheck, eventArgs);
                }
            }
        }

        private void SmartCheck_StateChange(object sender, ISmartCheck.SmartCheckStateChangeEventArgs e)
        {
            // This uses the same marshalling as SmartCheck_ProgressChange, so card updates and
            // forwarded events run in the order the check raised them.
            Dispatcher.BeginInvoke(new Update_StateChangeDelegate(Update_StateChange), sender, e);
        }

        private void BtnAction_Click(object sender, RoutedEventArgs e)
        {
            // Once a check is solved and cannot be rechecked, the action button behaves like the
            // details button; the null arguments are never read there.
            if (SmartCheck.State == ISmartCheck.eSmartCheckState.Solved && !SmartCheck.ReCheckIsPossible)
            {
                BtnDetails_Click(null, null);
            }
            else
            {
                SmartCheck.StartAction();
            }
        }

        private void BtnDetails_Click(object sender, RoutedEventArgs e)
        {
            if (SmartCheck.DetailsAvailable)
            {
                // The null-conditional call skips tracking when no UATracker instance exists.
                UATracker.Instance?.Track_SC_Details(SmartCheck.Id);
                var eventArgs = new SmartCtrl.ShowDetailCtrlEventArgs() { DetailCtrl = SmartCheck.DetailCtrl };
                ShowDetail(SmartCheck, eventArgs);
            }
            else
            {
                // With no details yet, the check is run first, and Update_StateChange shows the
                // details when it reaches Checked or Solved.
                TryToShowDetailsAfterAction = true;
                SmartCheck.StartAction();
            }
        }

        private void BtnAction_HoverChange(object sender, RoutedEventArgs e)
        {
        }
    }
}
