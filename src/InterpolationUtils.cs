/// <summary>
/// Stateless float helpers: linear blending, smoothstep easing, and a quadratic arc through three
/// points, used to drive eased values and arcs.
/// </summary>
internal class InterpolationUtils
{
	private InterpolationUtils()
	{
	}

	public static float Lerp(float from, float to, float t)
	{
		return from + (to - from) * t;
	}

	/// <summary>
	/// Returns 3t² − 2t³, which maps 0 to 0 and 1 to 1 with zero slope at both ends.
	/// </summary>
	public static float SmoothStep(float interpolationValue)
	{
		return interpolationValue * interpolationValue * (3f - 2f * interpolationValue);
	}

	public static float GetParabolicPos(float t, float y0, float y1, float dh)
	{
		return InterpolationUtils.GetParabolicPos(t, y0, y1, dh, 0.2f);
	}

	/// <summary>
	/// Fits y = a·t² + b·t + y0 through y0 at t=0, y0 − dh at t=tFracIncrease and y1 at t=1; e.g.
	/// y0=y1=0, dh=10, 0.2 gives a=62.5, b=−62.5.
	/// </summary>
	public static float GetParabolicPos(float t, float y0, float y1, float dh, float tFracIncrease)
	{
		float result = y0;
		float num = tFracIncrease;
		float num2 = num * num;
		float num3 = y0 - dh;
		float num4 = (y1 * num - num3 - y0 * (num - 1f)) / (num - num2);
		float num5 = y1 - y0 - num4;
		result = num4 * t * t + num5 * t + y0;
		return result;
	}
}
