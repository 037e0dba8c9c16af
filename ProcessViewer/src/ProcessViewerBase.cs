/*
 * Registers the process viewer as a tool. Check refreshes twice half a second apart, because the
 * first call only records the time baseline, then reports the process count. CreateNewCtrl builds
 * the list and button views over one shared ProcessItems.
 */
using System.Threading;
using System.Windows.Controls;
using LorvoTia.Core;
using LorvoTia.Core.Interfaces;
using ProcessViewer.Properties;

namespace ProcessViewer
{
	public class ProcessViewerBase : SmartToolBase
	{
		private ProcessItems Processes = new ProcessItems();

		public ProcessViewerBase()
		{
			this.Id = "ProcessViewerBase";
			this.Name = ProcessViewer.Properties.Resources.SmartToolName;
			this.Description = ProcessViewer.Properties.Resources.SmartToolDescription;
		}

		protected override string Check()
		{
			Processes.Refresh();
			Thread.Sleep(500);
			Processes.Refresh();

			return string.Format(ProcessViewer.Properties.Resources.Result, Processes.Count.ToString());
		}

		protected override Control CreateNewCtrl()
		{
			return new Controls.BasicOuterView(new Controls.ProcessListView(Processes), Processes);
		}
	}
}
