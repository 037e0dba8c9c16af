/*
 * Keeps an observable list of rows for running processes and computes each row's CPU share,
 * working set and activity over its last 60 refresh cycles. Each list Refresh after the first
 * matches processes to rows by id and drops stale or invalid rows. It then recalculates usage from
 * the elapsed time and re-sorts the rows in place. Rows report selection back to the list, which
 * tracks the selected item and raises SelectChanged for the views.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;
using ProcessViewer.Properties;

namespace ProcessViewer
{
	public class ProcessItems : System.Collections.ObjectModel.ObservableCollection<ProcessItem>
	{
		public delegate void SelectChangedEventHandler();

		public event SelectChangedEventHandler SelectChanged;

		/// <summary>
		/// Incremented on each Refresh; rows stamped with the current value were seen in this cycle
		/// and survive the stale-row pass.
		/// </summary>
		private UInt64 currentRefreshCycle = 0;
		private TimeSpan lastTotalCpuTime = TimeSpan.Zero;
		private DateTime LastTime = DateTime.MinValue;

		public enum eSortOrder
		{
			Name,
			CPU,
			Mem,
			LMA
		}
		public bool Descending { get; private set; } = true;
		public eSortOrder SortOrder { get; private set; } = eSortOrder.LMA;

		private Controls.ProcessListView ProcessListView;

		public ProcessItems()
		{
		}


		public ProcessItem SelectedItem { get; private set; } = null;

		public void Refresh()
		{
			currentRefreshCycle++;
			DateTime newTime = DateTime.Now;
			if(LastTime != DateTime.MinValue)
			{
				TimeSpan deltaTime = (newTime - LastTime);
				foreach (Process proc in Process.GetProcesses())
				{
					try
					{
						// Process id 0 is skipped, and any process whose inspection throws is
						// ignored for this cycle.
						if(proc.Id != 0)
						{
							AddIfNeeded(proc);
						}
					}
					catch (Exception) { }
				}
				// Walking backwards keeps RemoveAt from shifting entries not yet visited. The
				// available CPU time is wall time times core count, so 500 ms on 8 cores gives
				// 4000 ms.
				for (int index = Items.Count - 1; index >= 0; index--)
				{
					if (!Items[index].IsFresh(currentRefreshCycle))
					{
						Items[index].Dispose();
						Items.RemoveAt(index);
					}
					else
					{
						Items[index].RecalculateUsage(deltaTime.TotalMilliseconds * Environment.ProcessorCount);
					}
				}
				IOrderedEnumerable<ProcessItem> SortedItems = null;

				//	Sort order
				switch (SortOrder)
				{
					case eSortOrder.Name:
						if (Descending)
						{
							SortedItems = Items.OrderByDescending(ProcessItem => ProcessItem.Name);
						}
						else
						{
							SortedItems = Items.OrderBy(ProcessItem => ProcessItem.Name);
						}
						break;
					case eSortOrder.CPU:
						if (Descending)
						{
							SortedItems = Items.OrderByDescending(ProcessItem => ProcessItem.CPULoadValue);
						}
						else
						{
							SortedItems = Items.OrderBy(ProcessItem => ProcessItem.CPULoadValue);
						}
						break;
					case eSortOrder.Mem:
						if (Descending)
						{
							SortedItems = Items.OrderByDescending(ProcessItem => ProcessItem.MemLoadValue);
						}
						else
						{
							SortedItems = Items.OrderBy(ProcessItem => ProcessItem.MemLoadValue);
						}
						break;
					case eSortOrder.LMA:
						if (Descending)
						{
							SortedItems = Items.OrderByDescending(ProcessItem => ProcessItem.LastMinutePercentActivity);
						}
						else
						{
							SortedItems = Items.OrderBy(ProcessItem => ProcessItem.LastMinutePercentActivity);
						}
						break;
				}

				// SelectedItem is rebuilt from whichever row still has Selected set, so it becomes
				// null if that process left the list; SelectChanged fires only when it differs.
				var LastProcessItem = SelectedItem;
				SelectedItem = null;

				// OrderBy buffers Items on first enumeration, so sorted rows can be appended
				// behind the originals, which are then removed from the front.
				int OrigCount = Items.Count;
				int SortPos = 0;
				//	copy Sorted Items to this
				foreach(ProcessItem item in SortedItems)
				{
					item.SortPos = SortPos++;
					Items.Add(item);
					if(item.Selected)
					{
						SelectedItem = item;
					}
				}
				for (int index = OrigCount - 1; index >= 0; index--)
				{
					Items.RemoveAt(index);
				}
				if(SelectedItem != LastProcessItem)
				{
					SelectChanged?.Invoke();
				}
			}
			LastTime = newTime;
		}

		/// <summary>
		/// Each call flips the direction, even when the field changes, so the first call from the
		/// default LMA descending to CPU gives CPU ascending.
		/// </summary>
		public void SetSortBy(eSortOrder sortOrder)
		{
			SortOrder = sortOrder;
			Descending = !Descending;
		}


		/// <summary>
		/// Linear search by process id; a new row is created on its first cycle and its first
		/// DeltaMs is 0, since its processor time so far was not spent in this cycle. The Process
		/// of a known row is released, the row keeps its own.
		/// </summary>
		private ProcessItem AddIfNeeded(Process proc)
		{
			foreach(ProcessItem item in this)
			{
				if (item.IsBased(proc))
				{
					item.Refresh(currentRefreshCycle);
					proc.Dispose();
					return item;
				}
			}
			Add(new ProcessItem(this, proc, currentRefreshCycle));
			return Items[Count - 1];
		}

		/// <summary>
		/// Clears Selected on every other row and refreshes the list view only if one was cleared,
		/// but always raises SelectChanged.
		/// </summary>
		public void OnSelected(ProcessItem selectedItem)
		{
			bool changed = false;
			foreach (ProcessItem item in this)
			{
				if(item.Selected && item != selectedItem)
				{
					item.Selected = false;
					changed = true;
				}
			}
			if(changed)
			{
				ProcessListView?.RefreshList();
			}
			SelectedItem = selectedItem;
			SelectChanged?.Invoke();
		}
		public void OnHover(ProcessItem selectedItem)
		{
			bool changed = false;
			foreach (ProcessItem item in this)
			{
				if (item.Hover && item != selectedItem)
				{
					item.Hover = false;
					changed = true;
				}
			}
			if (changed)
			{
				ProcessListView?.RefreshList();
			}
		}

		public void SetListView(Controls.ProcessListView View)
		{
			ProcessListView = View;
		}
	}

	public class ProcessItem : IDisposable
	{
		private Process baseProc;
		private UInt64 CurrentRefreshCycle;
		private UInt64 LastMemRefreshCycle;
		/// <summary>
		/// Next slot to write in LastMinuteUsages, a ring of 60 per-cycle CPU loads that wraps from
		/// 59 to 0.
		/// </summary>
		private int CurrentLastMinuteUsageIndex;

		private ProcessItems Parent;

		/// <summary>
		/// Stretches low loads: up to 0.1 is multiplied by 5, so 0.1 gives 0.5; above that, 0.5
		/// plus half the load, so 0.6 gives 0.8. Indexes outside 0..59 give -1.
		/// </summary>
		public double GetLastMinuteUsageScaled(int index)
		{
			if(index >= 0 && index < 60)
			{
				if(LastMinuteUsages[index] <= 0.1)
				{
					return LastMinuteUsages[index] * 5;
				}
				else
				{
					return 0.5 + LastMinuteUsages[index]* 0.5;
				}
			}
			return -1;
		}
		private TimeSpan LastTotalProcessorTime = TimeSpan.Zero;
		private double[] LastMinuteUsages = new double[60];

		public string CPULoad { get; private set; } = "-";
		public string MemLoad { get; private set; } = "-";

		public bool Valid { get; private set; } = true;

		/// <summary>
		/// If reading the process throws, the row is marked invalid and dropped in the same list
		/// refresh that created it.
		/// </summary>
		public ProcessItem(ProcessItems parent, Process proc, UInt64 currentRefreshCycle)
		{
			try
			{
				Parent = parent;

				baseProc = proc;
				LastTotalProcessorTime = proc.TotalProcessorTime;

				Name = proc.ProcessName;

				for (int i = 0; i < 60; i++)
				{
					LastMinuteUsages[i] = 0;
				}
				Refresh(currentRefreshCycle);
			}
			catch (Exception)
			{
				Valid = false;
			}
		}
		public void Refresh(UInt64 currentRefreshCycle)
		{
			try
			{
				CurrentRefreshCycle = currentRefreshCycle;
				// DeltaMs is the processor time used since the previous cycle; a failing read
				// zeroes it and marks the row invalid.
				DeltaMs = (baseProc.TotalProcessorTime - LastTotalProcessorTime).TotalMilliseconds;
				LastTotalProcessorTime = baseProc.TotalProcessorTime;
			}
			catch (Exception)
			{
				DeltaMs = 0;
				Valid = false;
			}
		}
		/// <summary>
		/// availableCpuTimeMs is the elapsed time multiplied by core count. A zero value gives an
		/// infinite or NaN load without throwing.
		/// </summary>
		public void RecalculateUsage(double availableCpuTimeMs)
		{
			try
			{
				// Example: DeltaMs 200 against 4000 ms available gives 0.05, shown as 5.00%.
				CPULoadValue = DeltaMs / availableCpuTimeMs;

				LastMinuteUsages[CurrentLastMinuteUsageIndex] = CPULoadValue;
				CurrentLastMinuteUsageIndex++;
				if (CurrentLastMinuteUsageIndex == 60)
				{
					CurrentLastMinuteUsageIndex = 0;
				}
				// Activity is the share of the 60 slots with any positive load, so 15 busy slots
				// give 0.25 and LastMinuteWidth 75.
				float LastMinuteUsage = 0;
				for (int i = 0; i < 60; i++)
				{
					if (LastMinuteUsages[i] > 0)
					{
						LastMinuteUsage += 1f / 60;
					}
				}
				LastMinutePercentActivity = LastMinuteUsage;
				CPULoad = CPULoadValue.ToString("P2");
				try
				{
					// The working set is read on the first cycle and then once more than 5 cycles
					// have passed, so a read at cycle 10 repeats at 16. Process caches such values
					// until Refresh, run here on the thread pool.
					if (LastMemRefreshCycle == 0 || (LastMemRefreshCycle + 5 < CurrentRefreshCycle))
					{
						MemLoad = Globals.SizeInBytesToString((UInt64)baseProc.WorkingSet64, true);
						LastMemRefreshCycle = CurrentRefreshCycle;
						Task.Run(() => baseProc.Refresh());
					}
				}
				catch (Exception)
				{
					MemLoad = "-";
				}
			}
			catch (Exception)
			{
				Valid = false;
			}
		}
		/// <summary>
		/// Releases the wrapped process when the row is dropped.
		/// </summary>
		public void Dispose()
		{
			baseProc.Dispose();
		}

		public bool IsFresh(UInt64 currentRefreshCycle)
		{
			// A row is fresh only if valid and stamped with this cycle's number.
			return Valid & CurrentRefreshCycle == currentRefreshCycle;
		}

		public void Terminate()
		{
			baseProc.Kill();
			Thread.Sleep(500);
			if(!baseProc.HasExited)
			{
				MessageBox.WorkingThreadShowInformation(Resources.Error, "");
			}
		}

		public bool IsBased(Process proc)
		{
			return proc.Id == baseProc.Id;
		}
		public string Name { get; private set; }
		private string _path = null;
		public string Path { get
			{
				if (_path == null)
				{
					try
					{
						// Resolved once and cached; if reading the module throws, an empty string
						// is cached instead.
						_path = baseProc?.MainModule?.FileName;
					}
					catch (Exception)
					{
						_path = "";
					}
				}
				return _path;
			}
		}
		private string _DisplayPath = null;
		public string DisplayPath
		{
			get
			{
				if(_DisplayPath == null)
				{
					// Paths of 140 characters or more keep their root, an ellipsis, as many
					// trailing directories as fit and the file name, as in C:\...\Lib\Sub\app.exe.
					if(Path.Length < 140)
					{
						_DisplayPath = Path;
					}
					else
					{
						string fileName = System.IO.Path.GetFileName(Path);
						string pathRoot = System.IO.Path.GetPathRoot(Path);
						string dirName = System.IO.Path.GetDirectoryName(Path).TrimEnd(System.IO.Path.DirectorySeparatorChar);
						_DisplayPath = System.IO.Path.Combine(pathRoot, "...");
						string tail = "";
						string fittingTail = "";
						// fittingTail keeps the last tail that still fit, since tail has already
						// grown past the limit when the loop exits.
						while(_DisplayPath.Length + fileName.Length + tail.Length < 140)
						{
							fittingTail = tail;
							tail = System.IO.Path.Combine(System.IO.Path.GetFileName(dirName), tail);
							dirName = System.IO.Path.GetDirectoryName(dirName).TrimEnd(System.IO.Path.DirectorySeparatorChar);
						}
						_DisplayPath = System.IO.Path.Combine(_DisplayPath, fittingTail, fileName);
					}
				}
				return _DisplayPath;
			}
		}
		public double CPULoadValue { get; private set; }
		public Int64 MemLoadValue
		{
			get
			{
				try
				{
					if (baseProc != null)
					{
						return baseProc.WorkingSet64;
					}
					else
					{
						return -1;
					}
				}
				catch (Exception)
				{
					return -1;
				}
			}
		}
		public float LastMinutePercentActivity { get; private set; }
		public int LastMinuteWidth { get { return (int)(LastMinutePercentActivity * 300); } }

		public int Id
		{
			get
			{
				return baseProc.Id;
			}
		}

		public double DeltaMs { get; private set; }

		private int _sortPos = -1;

		private bool _selected = false;
		public bool Selected
		{
			get
			{
				return _selected;
			}
			// Only a false-to-true change notifies the parent; the flag is set first, so
			// OnSelected skips this row while clearing the others.
			set
			{
				if(value && !_selected)
				{
					_selected = value;
					Parent?.OnSelected(this);
				}
				_selected = value;
			}
		}
		public int SortPos
		{
			get
			{
				return _sortPos;
			}
			// A row that moved in the sort order loses its hover flag, since another row now sits
			// under the pointer.
			set
			{
				if(value != _sortPos)
				{
					Hover = false;
				}
				_sortPos = value;
			}
		}
		private bool _hover = false;
		public bool Hover
		{
			get
			{
				return _hover;
			}
			set
			{
				_hover = value; 
			}
		}
	}

}
