/*
 * Carries notes chosen in the tag window; the away window copies them into its notes field.
 */
namespace ManicTime.Mac
{
	public class TagWindowNotesSelectedEvent
	{
		public string SelectedNotes { get; }

		public TagWindowNotesSelectedEvent(string selectedNotes)
		{
			SelectedNotes = selectedNotes;
		}
	}
}
