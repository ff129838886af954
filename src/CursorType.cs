/// <summary>
/// Selects which cursor look is shown, such as drag, whack or crosshair.
/// </summary>
public enum CursorType
{
	NORMAL,
	DRAG,
	WHACK,
	BONE_FIX,
	BRUSH,
	CROSSHAIR
}
