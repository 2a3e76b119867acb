/*
 * An immutable table row. It holds the environment id, which is reported when the row is selected,
 * plus the two strings shown in the device and last-updated columns.
 */
namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView
{
    internal class TableViewItem
    {
        public string EnvironmentId { get; }
        public string DeviceDisplay { get; }
        public string LastUpdateDisplay { get; }

        public TableViewItem(string environmentId, string deviceDisplay, string lastUpdateDisplay)
        {
            EnvironmentId = environmentId;
            DeviceDisplay = deviceDisplay;
            LastUpdateDisplay = lastUpdateDisplay;
        }
    }
}
