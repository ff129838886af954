using UnityEngine;

/// <summary>
/// Conversions between the 1024x768 design screen and the world the quads live in.
/// </summary>
public static class HoUtils
{
	/// <summary>
	/// World units are screen pixels: a bottom-up design-screen point becomes the world point under
	/// it at the current display scale, on the z = 0 plane. At scale 0.78125, (512, 384) gives
	/// (400, 300, 0).
	/// </summary>
	public static Vector3 ScreenToWorld(Vector2 screen)
	{
		return new Vector3(screen.x * ConsVariable._ScaleX, screen.y * ConsVariable._ScaleY, 0f);
	}
}
