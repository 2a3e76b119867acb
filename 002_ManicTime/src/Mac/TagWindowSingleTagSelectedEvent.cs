/*
 * Carries one tag to append to the away window's tag list unless already present.
 */
namespace ManicTime.Mac
{
	public class TagWindowSingleTagSelectedEvent
	{
		public string SelectedTag { get; }

		public TagWindowSingleTagSelectedEvent(string selectedTag)
		{
			SelectedTag = selectedTag;
		}
	}
}
