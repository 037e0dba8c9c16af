/*
 * Toggle switch UserControl that shows one of two images, ImgOn or ImgOff, according to IsChecked,
 * and swaps ImgOff for a locked variant while IsLocked is true. A coerce callback and the
 * IsChecked setter together keep IsChecked false while locked, and IsLocked_Changed unchecks the
 * switch when the lock turns on. Clicking the inner button flips IsChecked through its setter and
 * then raises the control's own bubbling Click event.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LorvoTia.Core.Helpers;

namespace LorvoTia.Core.Controls
{
    /// <summary>
    /// Interaction logic for SwitchButton.xaml
    /// </summary>
    public partial class SwitchButton : UserControl
    {
        public SwitchButton()
        {
            InitializeComponent();
            Cursor = Cursors.Hand;
            this.Loaded += SwitchButton_Loaded;
        }

        private void SwitchButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Images are loaded from Globals.AbsoluteResourcesDirectory at load time. ImgOff
            // follows the current IsLocked, which also covers a lock value set before load.
            ImgOn.Source = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "SwitchOn.png")));
            ImgOff.Source = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, IsLocked ? "SwitchOffLocked.png" : "SwitchOff.png")));
        }

        public static RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
  "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SwitchButton));
        public event RoutedEventHandler Click { add { AddHandler(ClickEvent, value); } remove { RemoveHandler(ClickEvent, value); } }

        /// <summary>
        /// The coerce callback returns false whenever the control is locked, so even a true that
        /// bypasses the setter ends up false as the effective value.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
DependencyProperty.Register("IsChecked", typeof(bool), typeof(SwitchButton), new PropertyMetadata(false, IsChecked_Changed, (d, value) => ((SwitchButton)d).IsLocked ? false : value));

        public static readonly DependencyProperty IsLockedProperty =
DependencyProperty.Register("IsLocked", typeof(bool), typeof(SwitchButton), new PropertyMetadata(false, IsLocked_Changed));

        public bool IsLocked
        {
            get { return (bool)GetValue(IsLockedProperty); }
            set { SetValue(IsLockedProperty, value); }
        }

        /// <summary>
        /// Runs for every change, from code, XAML, binding or style alike.
        /// </summary>
        private static void IsLocked_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SwitchButton self = (SwitchButton)d;
            if ((bool)e.NewValue)
            {
                self.ImgOff.Source = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "SwitchOffLocked.png")));

                // Coercion of IsChecked is not re-run when IsLocked changes, so a switch that was
                // on would stay on unless it is set to false here.
                if(self.IsChecked)
                    self.IsChecked = false;
            }
            else
            {
                self.ImgOff.Source = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "SwitchOff.png")));
            }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set
            {
                // While locked only false is accepted. Setting true is silently ignored, and the
                // images stay as they are; a true from XAML, binding or style is coerced to false.
                if (!IsLocked || value == false)
                    SetValue(IsCheckedProperty, value);
            }
        }

        /// <summary>
        /// Called only when the effective value changes, so the images are not touched by a set
        /// that leaves IsChecked the same.
        /// </summary>
        private static void IsChecked_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SwitchButton self = (SwitchButton)d;
            if ((bool)e.NewValue == false)
            {
                self.ImgOn.Visibility = Visibility.Hidden;
                self.ImgOff.Visibility = Visibility.Visible;
            }
            else
            {
                self.ImgOn.Visibility = Visibility.Visible;
                self.ImgOff.Visibility = Visibility.Hidden;
            }
        }

        protected virtual void OnClick()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SwitchButton.ClickEvent);
            newEventArgs.Source = this;
            RaiseEvent(newEventArgs);
        }
        /// <summary>
        /// Toggling goes through the IsChecked setter. On a locked switch that is off, the value
        /// therefore stays false, yet Click is still raised.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            IsChecked = !IsChecked;
            OnClick();
        }
    }
}
