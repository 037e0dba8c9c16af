/*
 * Image-based clickable UserControl that shows a hover effect in one of three ways and re-raises
 * its inner click as its own bubbling Click routed event. With HoverSrc set, the enter and up
 * handlers swap Img for HoverImg. Without it, the Overlay element is shown and filled with
 * OverlayBrush. In BackgroundMode the control's Background is replaced by OverlayBrush and later
 * restored from the saved OrigBackground. The mouse handlers share that saved brush and the
 * visibility of Img, HoverImg and Overlay, so the down handler undoes the hover look and the up
 * handler puts it back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LorvoTia.Core.Controls
{
    /// <summary>
    /// Interaction logic for EasyImgButton.xaml
    /// </summary>
    public partial class EasyImgButton : UserControl
    {
        public EasyImgButton()
        {
            InitializeComponent();
            Cursor = Cursors.Hand;
            this.Loaded += EasyImgButton_Loaded;
        }

        /// <summary>
        /// Values set from XAML, bindings or styles go through SetValue and skip the CLR setters
        /// below, so this check repeats the overlay hiding those setters do, once the final values
        /// are in place.
        /// </summary>
        private void EasyImgButton_Loaded(object sender, RoutedEventArgs e)
        {
            if (BackgroundMode || HoverSrc != null)
                this.Overlay.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Registered with bubble routing, so ancestors can handle Click from this button without
        /// subscribing to it directly.
        /// </summary>
        public static RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
          "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EasyImgButton));
        public event RoutedEventHandler Click { add {AddHandler(ClickEvent, value);} remove {RemoveHandler(ClickEvent, value);} }

        public static readonly DependencyProperty ImgSrcProperty =
    DependencyProperty.Register("ImgSrc", typeof(ImageSource), typeof(EasyImgButton));

        public static readonly DependencyProperty HoverSrcProperty =
DependencyProperty.Register("HoverSrc", typeof(ImageSource), typeof(EasyImgButton), new PropertyMetadata(null));

        /// <summary>
        /// The default comes from Brushs.Bright. It is used both as the overlay fill and, in
        /// BackgroundMode, as the hover background.
        /// </summary>
        public static readonly DependencyProperty OverlayBrushProperty =
DependencyProperty.Register("OverlayBrush", typeof(Brush), typeof(EasyImgButton), new PropertyMetadata(Brushs.Bright));

        public static readonly DependencyProperty BackgroundModeProperty =
    DependencyProperty.Register("BackgroundMode", typeof(bool), typeof(EasyImgButton), new PropertyMetadata(false));






        public bool BackgroundMode {
            get { return (bool)GetValue(BackgroundModeProperty); }
            set
            {
                // Turning the mode on hides Overlay. Turning it off does not show Overlay again;
                // it only appears on a later enter in image mode without a hover image.
                if (value)
                    this.Overlay.Visibility = Visibility.Hidden;

                SetValue(BackgroundModeProperty, value);
            }
        }
        public ImageSource ImgSrc
        {
            get { return (ImageSource)GetValue(ImgSrcProperty); }
            set { SetValue(ImgSrcProperty, value); }
        }

        public ImageSource HoverSrc
        {
            get { return (ImageSource)GetValue(HoverSrcProperty); }
            set 
            {
                // Overlay is hidden even when value is null, so clearing HoverSrc from code also
                // leaves the overlay hidden until the next enter.
                this.Overlay.Visibility = Visibility.Hidden;
                SetValue(HoverSrcProperty, value); 
            }
        }

        public Brush OverlayBrush
        {
            get { return (Brush)GetValue(OverlayBrushProperty); }
            set { SetValue(OverlayBrushProperty, value); }
        }

        /// <summary>
        /// Source is set to this control so handlers see the EasyImgButton rather than whatever
        /// raised the inner click.
        /// </summary>
        protected virtual void OnClick()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(EasyImgButton.ClickEvent);
            newEventArgs.Source = this;
            RaiseEvent(newEventArgs);
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick();
        }

        /// <summary>
        /// Resets all three hover styles no matter which one was applied: it hides Overlay,
        /// restores the saved background in BackgroundMode, and shows Img again when a hover image
        /// exists.
        /// </summary>
        private void Btn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Overlay.Visibility = Visibility.Hidden;
            if (BackgroundMode)
                Background = OrigBackground;

            if (HoverSrc != null)
            {
                HoverImg.Visibility = Visibility.Hidden;
                Img.Visibility = Visibility.Visible;
            }
        }

        private void Btn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!BackgroundMode)
            {
                if (HoverSrc != null)
                {
                    
                    HoverImg.Visibility = Visibility.Visible;
                    Img.Visibility = Visibility.Hidden;
                }
                else
                {
                    Overlay.Visibility = Visibility.Visible;
                    Overlay.Fill = OverlayBrush;
                }
            }
            else
            {
                // The current background is saved before it is replaced, so the leave and down
                // handlers can put it back.
                OrigBackground = Background;
                Background = OverlayBrush;
            }
                
        }

        /// <summary>
        /// Pressed-state fill for Overlay when no hover image is set. For example, enter shows
        /// Overlay with OverlayBrush, down turns it black, and up returns it to OverlayBrush.
        /// </summary>
        private SolidColorBrush BlackBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0));
        private void Btn_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Pressing drops the hover look: the normal image returns, or the background is
            // restored from OrigBackground.
            if (!BackgroundMode)
            {
                if (HoverSrc != null)
                {
                    HoverImg.Visibility = Visibility.Hidden;
                    Img.Visibility = Visibility.Visible;
                }
                else
                    Overlay.Fill = BlackBrush;
            }
            else
                Background = OrigBackground;
        }

        /// <summary>
        /// Shared by the enter, down, up and leave handlers. It only holds a meaningful brush after
        /// enter or up has stored one in BackgroundMode.
        /// </summary>
        private Brush OrigBackground;
        private void Btn_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!BackgroundMode)
            {
                if (HoverSrc != null)
                {
                    HoverImg.Visibility = Visibility.Visible;
                    Img.Visibility = Visibility.Hidden;
                }
                else
                    Overlay.Fill = OverlayBrush;
            } else
            {
                // Background was already restored at mouse down, so saving it again here keeps
                // OrigBackground as the plain background before OverlayBrush is reapplied.
                OrigBackground = Background;
                Background = OverlayBrush;
            }
        }
    }
}
