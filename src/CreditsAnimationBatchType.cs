/// <summary>
/// Marks a credits animation batch as normal or as shown only at game end.
/// </summary>
public enum CreditsAnimationBatchType
{
	NORMAL,
	GAME_END_ONLY
}
