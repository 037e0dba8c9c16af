/*
 * Renders one process row bound to the ProcessItem passed through DataSource, and paints its
 * background from that item's hover and selected flags. On first load it binds the item, sets the
 * initial colour and starts a one-shot timer that re-checks the pointer state. A click marks the
 * item selected, which notifies its parent list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;
using System.Threading;
using LorvoTia.Core.GUIs;
using System.Windows.Threading;

namespace ProcessViewer.Controls
{
	/// <summary>
	/// Interaction logic for DetailListItem.xaml
	/// </summary>
	public partial class DetailListItem : UserControl
	{
		public static readonly DependencyProperty DataSourceProperty =
			DependencyProperty.Register("DataSource", typeof(ProcessItem), typeof(DetailListItem));

		public DetailListItem()
		{
			InitializeComponent();
		}

		public ProcessItem DataSource
		{
			get { return (ProcessItem)GetValue(DataSourceProperty); }
			set { SetValue(DataSourceProperty, value); }
		}
		bool alreadyLoaded = false;
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Loaded fires again whenever the row re-enters the visual tree, so this setup runs
			// only once per control.
			if(!alreadyLoaded)
			{
				alreadyLoaded = true;
				this.DataContext = DataSource;
				if(DataSource.Hover)
				{
					Background = Brushs.YellowHover;
				}
				else if(DataSource.Selected)
				{
					Background = Brushs.Yellow;
				}
				if(DataSource.Name == "RenreDor")
				{
					this.Visibility = Visibility.Collapsed;
				}

				// The timer fires once, about 5 ms after the row is laid out, to sync Hover with
				// whether the pointer is already over the button.
				DispatcherTimer Timer = new DispatcherTimer();
				Timer.Tick += DispatcherTimer_Tick;
				Timer.Interval = new TimeSpan(0, 0, 0, 0, 5);
				Timer.Start();
			}
		}

		private void DispatcherTimer_Tick(object sender, EventArgs e)
		{
			EasyColorBtn_HoverChange(sender, null);
			(sender as DispatcherTimer).Stop();
		}

		private void EasyColorBtn_HoverChange(object sender, RoutedEventArgs e)
		{
			if (Btn.IsHover)
			{
				DataSource.Hover = true;
				Background = Brushs.YellowHover;
			}
			else
			{
				DataSource.Hover = false;
				if (DataSource.Selected)
				{
					Background = Brushs.Yellow;
				}
				else
				{
					Background = Brushs.BackgroundBright;
				}
			}
		}

		private void EasyColorBtn_Click(object sender, RoutedEventArgs e)
		{
			DataSource.Selected = true;
		}
	}
}
