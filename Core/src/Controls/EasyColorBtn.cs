using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LorvoTia.Core.Controls
{
    /// <summary>
    /// A flat button that holds content: its background shows ColorDefault, and ColorHover while
    /// the pointer is over it.
    /// </summary>
    public class EasyColorBtn : ContentControl
    {
        static EasyColorBtn()
        {
            // Without this the control keeps ContentControl's default style; the key makes WPF
            // look for a theme style keyed to EasyColorBtn, and ThemeInfo points that lookup at
            // this assembly.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EasyColorBtn), new FrameworkPropertyMetadata(typeof(EasyColorBtn)));
        }

        public EasyColorBtn()
        {
            Cursor = Cursors.Hand;
            // IsHover is still false here, so the background starts as ColorDefault; the colour
            // setters repaint it later.
            RefreshBackground();
            // Disabling drops the hover state, so a disabled button does not keep the hover colour
            // or margin.
            IsEnabledChanged += EasyColorBtn_IsEnabledChanged;
        }

        public static RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EasyColorBtn));
        public event RoutedEventHandler Click { add { AddHandler(ClickEvent, value); } remove { RemoveHandler(ClickEvent, value); } }

        /// <summary>
        /// Raised whenever IsHover changes.
        /// </summary>
        public static RoutedEvent HoverChangeEvent = EventManager.RegisterRoutedEvent(
            "HoverChange", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EasyColorBtn));
        public event RoutedEventHandler HoverChange { add { AddHandler(HoverChangeEvent, value); } remove { RemoveHandler(HoverChangeEvent, value); } }

        private Color _colorDefault = System.Windows.Media.Colors.Transparent;
        private Color _colorHover = Colors.GreenAlpha02;
        private Thickness? _marginHover;
        private Thickness _marginDefault;
        private bool _pressed;

        public Color ColorDefault
        {
            get { return _colorDefault; }
            set { _colorDefault = value; RefreshBackground(); }
        }

        public Color ColorHover
        {
            get { return _colorHover; }
            set { _colorHover = value; RefreshBackground(); }
        }

        /// <summary>
        /// The margin while hovered; unset, hovering keeps the margin as it is.
        /// </summary>
        public Thickness MarginHover
        {
            // While unset, this reads back the current Margin.
            get { return _marginHover ?? Margin; }
            set { _marginHover = value; }
        }

        public bool IsHover { get; private set; }

        private void RefreshBackground()
        {
            Background = Brushs.Create(IsHover ? ColorHover : ColorDefault);
        }

        private void SetHover(bool hover)
        {
            // Repeated enters or leaves are ignored, so the default margin is saved once per hover
            // and HoverChange fires only on a real change.
            if (hover == IsHover)
                return;
            if (_marginHover.HasValue)
            {
                if (hover)
                {
                    // The margin at hover start is restored on leave, so a Margin set while
                    // hovered is lost on leave.
                    _marginDefault = Margin;
                    Margin = _marginHover.Value;
                }
                else
                    Margin = _marginDefault;
            }
            // IsHover must change before RefreshBackground, which picks the colour from it.
            IsHover = hover;
            RefreshBackground();
            RaiseEvent(new RoutedEventArgs(HoverChangeEvent, this));
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            SetHover(true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving drops the press, so press, leave, re-enter and release gives no click.
            _pressed = false;
            SetHover(false);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _pressed = true;
        }

        /// <summary>
        /// A click is a press and release over the button while it is enabled.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_pressed && IsEnabled)
            {
                // Cleared so one press gives at most one click.
                _pressed = false;
                RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            }
        }

        private void EasyColorBtn_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
                SetHover(false);
        }
    }
}
