using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ProcessViewer;
using Xunit;

namespace LorvoTia.Tests
{
    public class ProcessViewerTests
    {
        [Fact]
        public void RefreshListsTheProcessesInTheSortOrder()
        {
            var items = new ProcessItems();
            // A new list sorts by LMA, descending.
            Assert.Equal(ProcessItems.eSortOrder.LMA, items.SortOrder);
            Assert.True(items.Descending);

            // another column: the direction flips as well
            items.SetSortBy(ProcessItems.eSortOrder.Name);
            Assert.Equal(ProcessItems.eSortOrder.Name, items.SortOrder);
            // Switching to another column resets the direction to ascending.
            Assert.False(items.Descending);

            // The first Refresh leaves the list empty; rows appear from the second call on.
            items.Refresh();
            Assert.Empty(items);
            Thread.Sleep(100);
            items.Refresh();
            Assert.Contains(items, item => item.Id == Environment.ProcessId);
            // the tool's state text: ProcessViewerBase.Check formats this count after two refreshes
            Assert.InRange(items.Count, 2, Process.GetProcesses().Length + 10);
            Assert.Equal($"There are currently {items.Count} Processes running. Click!",
                string.Format(ProcessViewer.Properties.Resources.Result, items.Count.ToString()));
            var names = items.Select(item => item.Name).ToList();
            Assert.Equal(names.OrderBy(name => name), names);

            // the same column again: only the direction flips
            items.SetSortBy(ProcessItems.eSortOrder.Name);
            Assert.True(items.Descending);
            items.Refresh();
            names = items.Select(item => item.Name).ToList();
            Assert.Equal(names.OrderByDescending(name => name), names);
        }

        [Fact]
        public void TerminateEndsTheProcessAndRefreshDropsItsRow()
        {
            using Process child = Process.Start("sleep", "60");
            var items = new ProcessItems();
            items.Refresh();
            Thread.Sleep(100);
            items.Refresh();
            ProcessItem row = items.Single(item => item.Id == child.Id);

            row.Terminate();

            // HasExited is checked at once, so Terminate must return only after the process has
            // ended.
            Assert.True(child.HasExited);
            items.Refresh();
            Assert.DoesNotContain(items, item => item.Id == child.Id);
        }
    }
}
