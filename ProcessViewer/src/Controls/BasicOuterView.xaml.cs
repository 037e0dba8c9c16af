/*
 * Wraps a given control in the inner view, wiring the shared process list first so button states
 * follow the current selection.
 */
using System.Windows.Controls;

namespace ProcessViewer.Controls
{
	/// <summary>
	/// Interaction logic for BasicOuterView.xaml
	/// </summary>
	public partial class BasicOuterView : UserControl
	{
		public BasicOuterView(Control control, ProcessItems processes )
		{
			InitializeComponent();

			InnerView.SetProcesses(processes);

			InnerView.AddControl(control);
		}
	}
}
