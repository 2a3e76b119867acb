/*
 * Builds the scrollable two-column device table and reports which item is selected. Clicks,
 * delegate selection changes and one explicit call at setup all pass through TableViewOnActivated.
 * That method looks up the selected row in the TableDelegate and raises ItemSelected with it, or
 * null when no row is selected. Callers must subscribe to ItemSelected before calling
 * SetupTableView to catch the initial row. SetEnabled and Dispose require SetupTableView to have
 * run first.
 */
using System;
using AppKit;
using CoreGraphics;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView
{
    internal class TableSetup : IDisposable
    {
        private NSTableView _tableView;

        public event EventHandler<TableViewItem> ItemSelected = delegate { };

        public TableSetup()
        {
        }

        internal NSView SetupTableView(CGRect frame, TableViewItem[] items)
        {
            _tableView = new NSTableView { Frame = frame };

            NSTableColumn nameColumn = new NSTableColumn("device");
            nameColumn.HeaderCell.StringValue = "Device";
            nameColumn.Width = 140;

            NSTableColumn lastUpdatedColumn = new NSTableColumn("lastUpdated");
            lastUpdatedColumn.HeaderCell.StringValue = "Last updated";
            lastUpdatedColumn.Width = 220;

            _tableView.AddColumn(nameColumn);
            _tableView.AddColumn(lastUpdatedColumn);

            // The delegate owns the rows. The data source only reads its count, so both describe
            // the same array.
            TableDelegate tableDelegate = new TableDelegate(items);
            _tableView.Delegate = tableDelegate;
            _tableView.DataSource = new TableDataSource(tableDelegate);

            // Activated fires on a click, so each click reports the clicked row as the selection;
            // a selection changed from the keyboard is reported when the delegate is told of it.
            _tableView.Activated += TableViewOnActivated;
            // The notification's own sender is replaced by the table view, because
            // TableViewOnActivated casts its sender to NSTableView.
            tableDelegate.SelectionChanged += (_, e) => TableViewOnActivated(_tableView, e);

            _tableView.AllowsEmptySelection = false;
            _tableView.AllowsMultipleSelection = false;
            // Selects the first row up front. The explicit call then reports it regardless of
            // whether selecting raised any event. With no items, no row can be selected, so
            // SelectedRow stays -1 and null is reported.
            _tableView.SelectRow(0, false);
            TableViewOnActivated(_tableView, EventArgs.Empty);
            return new NSScrollView(frame)
                                    {
                                        AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
                                        DocumentView = _tableView,
                                    };
        }

        public void SetEnabled(bool enabled)
        {
            _tableView.Enabled = enabled;
            // A disabled table is dimmed to 30% opacity, so the disabled state is visible.
            _tableView.AlphaValue = enabled ? 1.0f : 0.3f;
        }

        private void TableViewOnActivated(object sender, EventArgs e)
        {
            NSTableView tableView = (NSTableView)sender;
            // The item comes from the delegate's indexer, which maps the -1 "no selection" row to
            // null.
            ItemSelected.Invoke(sender, ((TableDelegate)tableView.Delegate)[tableView.SelectedRow]);
        }

        public void Dispose()
        {
            // Only the Activated handler is removed here before the table is released.
            _tableView.Activated -= TableViewOnActivated;
            _tableView.Dispose();
            _tableView = null;
        }
    }
}
