using System.Windows;
using System.Windows.Controls;

namespace LorvoTia.Core.GUIs
{
    /// <summary>
    /// The window that Dialogs shows a control in. It closes when the user closes it or when the
    /// control hides itself, and then lets go of the control so it can be shown again.
    /// </summary>
    public class ModalWindow : Window
    {
        private readonly Control Ctrl;

        public ModalWindow(Control ctrl, string title)
        {
            Ctrl = ctrl;
            Title = title;
            Content = ctrl;
            FontFamily = Fonts.Default;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Ctrl.IsVisibleChanged += Ctrl_IsVisibleChanged;
            Closed += ModalWindow_Closed;
        }

        private void Ctrl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Ctrl.Visibility != Visibility.Visible)
                Close();
        }

        private void ModalWindow_Closed(object sender, System.EventArgs e)
        {
            Ctrl.IsVisibleChanged -= Ctrl_IsVisibleChanged;
            Content = null;
        }
    }
}
