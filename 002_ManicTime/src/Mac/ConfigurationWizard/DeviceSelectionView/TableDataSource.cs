/*
 * Supplies the device table's row count by asking the TableDelegate that holds the items. The data
 * source and the delegate therefore report the same number of rows.
 */
using AppKit;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView
{
    internal class TableDataSource : NSTableViewDataSource
    {
        private readonly TableDelegate _tableDelegate;
        
        public TableDataSource(TableDelegate tableDelegate)
        {
            _tableDelegate = tableDelegate;
        }
        
        public override nint GetRowCount(NSTableView tableView)
        {
            return _tableDelegate.Count;
        }
    }
}
