/// <summary>
/// Lists the display, fade-in, fade-out and end phases of a credits entry.
/// </summary>
public enum CreditsEntryState
{
	DISPLAY,
	FADE_IN,
	FADE_OUT,
	END
}
