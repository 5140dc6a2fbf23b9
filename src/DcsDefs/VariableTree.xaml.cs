/*
 * Shows the variable definitions in DcsVarDefinitions.varDefs as an aircraft, category and
 * variable tree. The aircraft can be limited to the aliases of the name passed to the constructor,
 * and the variables to those whose text contains a filter string. The filter field is shared
 * state: the filter buttons and the Return key set it, then call PopulateTreeView to rebuild the
 * tree. Double-clicking a variable raises OnItemSelected with it, and right-clicking copies
 * "(L:varname)" to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AaoDcsBridge.DcsDefs
{
    /// <summary>
    /// Interaction logic for VariableTree.xaml
    /// </summary>
    public partial class VariableTree : Window
    {
        /// <summary>
        /// Subscribers receive the DcsVariable stored in the double-clicked item's Tag.
        /// </summary>
        public delegate void ItemSelected(DcsVariable _args);
        public event ItemSelected OnItemSelected;

        /// <summary>
        /// Null means no filtering; it is only set to non-empty text.
        /// </summary>
        string filter;
        private string acName;

        public VariableTree(string acName)
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Loaded += VariableTree_Loaded;
            this.Closing += VariableTree_Closing;
            filter = null;
            this.acName = acName;
            PopulateTreeView();
        }

        private void VariableTree_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void VariableTree_Loaded(object sender, RoutedEventArgs e)
        {
            tbFilter.Focus();
        }

        /// <summary>
        /// Clears and rebuilds the whole tree, so it can be called again after any filter change.
        /// </summary>
        private void PopulateTreeView()
        {
            // Aircraft names
            List<string> acNames = new List<string>();
            if (acName != null)
            {
                // If the alias lookup misses, acNames ends up null and the check below then lets
                // every aircraft through.
                DcsVarDefinitions.aircraftAliases.TryGetValue(acName, out acNames);
            }

            tvEvents.Items.Clear();
            foreach (string acKey in DcsVarDefinitions.varDefs.Keys)
            {
                if ((acNames == null) || (acNames.Count == 0) || acNames.Contains(acKey))
                {
                    TreeViewItem itemAircraft = new TreeViewItem();
                    itemAircraft.Header = acKey;

                    foreach (string catKey in DcsVarDefinitions.varDefs[acKey].Keys)
                    {
                        TreeViewItem itemCategory = new TreeViewItem();
                        itemCategory.Header = catKey;

                        foreach (DcsVariable item in DcsVarDefinitions.varDefs[acKey][catKey])
                        {
                            TreeViewItem itemChild = new TreeViewItem();
                            itemChild.Header = item.ToString();
                            // The match is a case-insensitive substring test on the item's display
                            // text, so filter "GEAR" matches "Landing gear lever". Only matching
                            // items get a Tag and mouse handlers.
                            if ((filter == null) || itemChild.Header.ToString().ToLower().Contains(filter.ToLower()))
                            {
                                itemChild.Tag = item;
                                itemChild.MouseDoubleClick += VarItem_MouseDoubleClick;
                                itemChild.MouseRightButtonUp += VarItem_MouseRightButtonUp;
                                itemCategory.Items.Add(itemChild);
                            }
                        }
                        // Categories with no matching variables are dropped, and so are aircraft
                        // with no remaining categories, so only branches with matches appear.
                        if (itemCategory.Items.Count > 0)
                        {
                            itemAircraft.Items.Add(itemCategory);
                        }
                    }
                    if (itemAircraft.Items.Count > 0)
                    {
                        this.tvEvents.Items.Add(itemAircraft);
                    }
                }
            }
        }

        private void VarItem_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                DcsVariable data = ((TreeViewItem)sender).Tag as DcsVariable;
                if (data != null)
                {
                    // For varname "X" this copies "(L:X)". Clipboard failures are swallowed by the
                    // empty catch.
                    Clipboard.SetText("(L:" + data.varname + ")");
                }
            }
            catch { }
        }

        private void VarItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A direct cast is used because this handler is only attached to items that were given
            // a DcsVariable Tag.
            DcsVariable data = (DcsVariable)((TreeViewItem)sender).Tag;
            if (OnItemSelected != null)
            {
                OnItemSelected(data);
            }
        }
        
        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BFilter_Click(object sender, RoutedEventArgs e)
        {
            // Empty text is treated the same as clearing the filter.
            if ((tbFilter.Text != null) && (tbFilter.Text.Length > 0))
            {
                this.filter = tbFilter.Text;
            }
            else
            {
                this.filter = null;
            }
            this.PopulateTreeView();
        }

        private void BClearFilter_Click(object sender, RoutedEventArgs e)
        {
            this.filter = null;
            this.PopulateTreeView();
        }

        private void bCollapse_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItem item in tvEvents.Items)
            {
                CollapseTreeviewItems(item);
            }
        }

        /// <summary>
        /// Collapses the item and, recursively, every descendant under it.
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

        private void OnItemMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // When the sender is not itself selected, this looks among its direct children for
                // the selected item and copies that item's variable reference.
                if (sender is TreeViewItem)
                {
                    if (!((TreeViewItem)sender).IsSelected)
                    {
                        foreach (TreeViewItem item in ((TreeViewItem)sender).Items)
                        {
                            if (item.IsSelected)
                            {
                                DcsVariable data = (DcsVariable)item.Tag;
                                Clipboard.SetText("(L:" + data.varname + ")");
                                break;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        private void tbFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Reuses the filter button handler, which ignores its sender and event arguments,
                // so passing nulls is acceptable.
                this.BFilter_Click(null, null);
            }
        }

    }
}
