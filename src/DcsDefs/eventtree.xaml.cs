/*
 * Window that lists the settable inputs from DcsVarDefinitions.eventDefs as a tree of aircraft,
 * category and input, narrowed by an aircraft name and a text filter. Each filter change rebuilds
 * the whole tree. Double-clicking an input copies a reference to it to the clipboard. The two test
 * buttons raise OnTestInput with the selected input's name and 0 or 1 for a subscriber to handle.
 */
using AaoDcsBridge.DcsDefs;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AaoDcsBridge.DcsDefs
{
	public partial class EventTree : Window
	{
		public delegate void TestInput(String _args);
		public event TestInput OnTestInput;

		private String filter;
		private String acName;

		public EventTree(String acName)
		{
			InitializeComponent();
			WindowStartupLocation = WindowStartupLocation.CenterOwner;

			Loaded += EventTree_Loaded;
			Closing += EventTree_Closing;

			this.filter = null;
			this.acName = acName;

			PopulateTreeView();
		}

		private void EventTree_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			
		}

		private void EventTree_Loaded(object sender, RoutedEventArgs e)
		{
			tbFilter.Focus();
		}

		private void PopulateTreeView()
		{
			List<String> filterIds = new List<String>();

			if(acName != null)
			{
				// TryGetValue sets filterIds to null when acName has no aliases, and the check
				// below then shows every aircraft; otherwise only the aircraft keys in the alias
				// list appear.
				DcsVarDefinitions.aircraftAliases.TryGetValue(acName, out filterIds);
			}

			this.tvEvents.Items.Clear();

			foreach (String aircraftName in DcsVarDefinitions.eventDefs.Keys)
			{
				if (filterIds == null || filterIds.Count == 0 || filterIds.Contains(aircraftName))
				{
					TreeViewItem tvi0 = new TreeViewItem();
					tvi0.Header = aircraftName;

					foreach (String section in DcsVarDefinitions.eventDefs[aircraftName].Keys)
					{
						TreeViewItem tvi1 = new TreeViewItem();
						tvi1.Header = section;

						foreach (DcsInput input in DcsVarDefinitions.eventDefs[aircraftName][section])
						{
							TreeViewItem tvi2 = new TreeViewItem();
							tvi2.Header = input.ToString();

							// The filter is a case-insensitive substring match on the displayed
							// text, so it matches either the name or the description.
							if (filter == null || tvi2.Header.ToString().ToLower().Contains(filter.ToLower()))
							{
								// Only leaf items get a Tag, which the double-click and test
								// handlers rely on to tell inputs from group nodes.
								tvi2.Tag = input;
								tvi2.MouseDoubleClick += EvtItem_MouseDoubleClick;

								tvi1.Items.Add(tvi2);
							}
						}

						// Categories and aircraft left with no matching inputs are dropped rather
						// than shown empty.
						if (tvi1.Items.Count > 0)
						{
							tvi0.Items.Add(tvi1);
						}
					}

					if (tvi0.Items.Count > 0)
					{
						tvEvents.Items.Add(tvi0);
					}
				}
			}
		}

		private void EvtItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			DcsInput input = (DcsInput)((TreeViewItem)sender).Tag;
			Clipboard.SetText("(>B:" + input.varname + ")");
		}

		private void BClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void BFilter_Click(object sender, RoutedEventArgs e)
		{
			if (tbFilter.Text != null && tbFilter.Text.Length > 0)
			{
				filter = tbFilter.Text;
			}
			else
			{
				filter = null;
			}

			PopulateTreeView();
		}

		private void BClearFilter_Click(object sender, RoutedEventArgs e)
		{
			filter = null;
			PopulateTreeView();
		}

		private void bCollapse_Click(object sender, RoutedEventArgs e)
		{
			foreach (TreeViewItem item in tvEvents.Items)
			{
				CollapseTreeviewItems(item);
			}
		}

		/// <summary>
		/// Recurses so every nested level closes, not just the top items.
		/// </summary>
		private void CollapseTreeviewItems(TreeViewItem Item)
		{
			Item.IsExpanded = false;
			foreach (TreeViewItem item in Item.Items)
			{
				item.IsExpanded = false;
				if (item.HasItems)
				{
					CollapseTreeviewItems(item);
				}
			}
		}

		private void tbFilter_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// The handler ignores its arguments, so Enter in the filter box applies the filter
				// just as the button does.
				BFilter_Click(null, null);
			}
		}

		private void bTest0_Click(object sender, RoutedEventArgs e)
		{
			// Nothing happens when no item is selected or when an aircraft or category node is
			// selected, since those nodes have no Tag.
			if (tvEvents.SelectedItem != null && ((TreeViewItem)tvEvents.SelectedItem).Tag != null)
			{
				DcsInput input = ((DcsInput)((TreeViewItem)tvEvents.SelectedItem).Tag);

				if (this.OnTestInput != null)
				{
					this.OnTestInput(input.varname + " " + "0");
				}
			}
		}

		private void bTest1_Click(object sender, RoutedEventArgs e)
		{
			if (tvEvents.SelectedItem != null && ((TreeViewItem)tvEvents.SelectedItem).Tag != null)
			{
				DcsInput input = ((DcsInput)((TreeViewItem)tvEvents.SelectedItem).Tag);

				if (this.OnTestInput != null)
				{
					this.OnTestInput(input.varname + " " + "1");
				}
			}
		}
	}
}
