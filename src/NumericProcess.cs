/// <summary>
/// Tweens a float from a start to an end value over a timed duration with smoothstep easing; call
/// Update each frame, then read GetCurrentValue.
/// </summary>
internal class NumericProcess : AbstractTimedProcess
{
	private float from;

	private float to;

	private float current;

	public NumericProcess(float from, float to, float time) : base(time)
	{
		this.from = from;
		this.to = to;
		this.current = from;
	}

	public override void Update()
	{
		base.Update();
		if (base.GetTimer().HasElapsed())
		{
			// Snap exactly to the target once time is up.
			this.current = this.to;
			return;
		}
		this.current = InterpolationUtils.Lerp(this.from, this.to, InterpolationUtils.SmoothStep(base.GetTimeRatio()));
	}

	public float GetCurrentValue()
	{
		return this.current;
	}

	public void ForceEnd()
	{
		// Only ends the timer; the value reaches the target on the next Update.
		base.GetTimer().EndTimer();
	}
}
