/*
 * Carries the recent entry picked in the tag window; the away window fills tags, notes and
 * billable from it.
 */
namespace ManicTime.Mac
{
	public class TagWindowRecentTagSelectedEvent
	{
		public RecentTagViewModel SelectedTag { get; }

		public TagWindowRecentTagSelectedEvent(RecentTagViewModel selectedTag)
		{
			SelectedTag = selectedTag;
		}
	}
}
