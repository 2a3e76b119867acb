/*
 * Holds the device table's rows and builds the text cell for each column. Every selection change
 * is forwarded as a SelectionChanged event, which TableSetup turns into its item-selected
 * notification. Its indexer also serves as the lookup from a selected row index to its item.
 */
using System;
using AppKit;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView
{
    internal class TableDelegate : NSTableViewDelegate
    {
        private readonly TableViewItem[] _values;
        private const string cellIdentifier = "myCellIdentifier";
        
        public TableViewItem this[nint index]
        {
            get
            {
                // NSTableView reports -1 as the selected row when none is selected, so that maps
                // to null. An index at or beyond Count still throws.
                if (index < 0)
                    return null;

                return _values[index];
            }
        }

        public int Count => _values.Length;

        /// <summary>Raised when the selected row changes, by a click or from the keyboard.</summary>
        public event EventHandler SelectionChanged = delegate { };

        public override void SelectionDidChange(NSNotification notification) => SelectionChanged(this, EventArgs.Empty);

        public TableDelegate(TableViewItem[] values)
        {
            _values = values;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // Reuses a cell with this identifier when the table has one and creates one otherwise.
            NSTextField cell = (NSTextField)tableView.MakeView(cellIdentifier, this);
            if (cell == null)
            {
                cell = new NSTextField
                    {
                        Identifier = cellIdentifier,
                        Bordered = false,
                        Selectable = true,
                        DrawsBackground = false,
                        Editable = false
                    };
            }

            // The identifiers match the columns created in TableSetup. A column with any other
            // identifier leaves the cell's existing text unchanged.
            if (tableColumn.Identifier == "device")
                cell.StringValue = this[row].DeviceDisplay;
            else if (tableColumn.Identifier == "lastUpdated")
                cell.StringValue = this[row].LastUpdateDisplay;

            cell.Cell.Wraps = false;
            return cell;
        }
    }
}
