/*
 * Hosts a supplied control in the top grid row and drives the terminate and identify buttons from
 * the shared process list's selection. SetProcesses subscribes to SelectChanged, and loading,
 * adding a control and each selection change all re-run one state method. That method enables both
 * buttons only while an item is selected. Identify opens the selected process in a modal window.
 * Terminate asks for confirmation, then kills the process and refreshes the list.
 */
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core;
using ProcessViewer.Properties;

namespace ProcessViewer.Controls
{
	/// <summary>
	/// Interaction logic for BasicInnerView.xaml
	/// </summary>
	public partial class BasicInnerView : UserControl
	{
		private ProcessItems Processes;

		public BasicInnerView()
		{
			InitializeComponent();

			this.Loaded += BasicInnerView_Loaded;
		}
		private void BasicInnerView_Loaded(object sender, RoutedEventArgs e)
		{
			BasicInnerView_OnChanged();
		}
		public void SetProcesses(ProcessItems processes)
		{
			processes.SelectChanged += BasicInnerView_OnChanged;
			Processes = processes;
		}
		public void AddControl(Control control)
		{
			if(control != null)
			{
				MainGrid.Children.Add(control);
				Grid.SetRow(control, 0);
				BasicInnerView_OnChanged();
			}
		}

		private void BasicInnerView_OnChanged()
		{
			if(Processes?.SelectedItem != null)
			{
				BtnTerminate.IsEnabled = true;
				BtnTerminate.Opacity = 1;
				BtnIdentifiy.IsEnabled = true;
				BtnIdentifiy.Opacity = 1;
			}
			else
			{
				BtnTerminate.IsEnabled = false;
				BtnTerminate.Opacity = 0.5;
				BtnIdentifiy.IsEnabled = false;
				BtnIdentifiy.Opacity = 0.5;
			}
		}

		private void BtnIdentifiy_Click(object sender, RoutedEventArgs e)
		{
			if (Processes?.SelectedItem != null)
			{
				Dialogs.ShowModal(new ProcessItemCtrl(Processes.SelectedItem), Processes.SelectedItem.Name, 0.8, 0.5);
			}
		}

		private void BtnTerminate_Click(object sender, RoutedEventArgs e)
		{
			if (Processes?.SelectedItem != null)
			{
				string TerminateConfirmationHeadline = string.Format(ProcessViewer.Properties.Resources.TerminateConfirmationHeadline, Processes.SelectedItem.Name);
				System.Windows.MessageBoxResult r = LorvoTia.Core.MessageBox.WorkingThreadShowConfirmation(ProcessViewer.Properties.Resources.TerminatenConfirmation, TerminateConfirmationHeadline, false);
				if (r == System.Windows.MessageBoxResult.OK)
				{
					Processes.SelectedItem?.Terminate();
					// The refresh drops the killed row once its process no longer appears among
					// the running processes.
					Processes.Refresh();
				}
			}
		}
	}
}
