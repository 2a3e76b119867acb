/// <summary>
/// Returns text unchanged, or formatted with string.Format when arguments are given.
/// </summary>
internal sealed class Locale
{
	private Locale()
	{
	}

	public static string GetText(string s)
	{
		return s;
	}

	public static string GetText(string s, params object[] args)
	{
		return string.Format(s, args);
	}
}
