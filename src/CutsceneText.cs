using UnityEngine;

/// <summary>
/// One caption of a cutscene frame. Once shown it stays for _timer seconds, then the cutscene
/// pauses on it with its CONTINUE button; continuing removes it and shows the next caption.
/// </summary>
internal class CutsceneText
{
	public Text _text;					// the caption, built hidden by the cutscene
	public float _showAt;				// cutscene time in milliseconds after which it shows
	public float _timer;				// seconds it stays on screen before the pause
	public bool _played;				// set once shown, so it is shown only once

	private Cutscene _cutscene;

	public CutsceneText()
	{
		_showAt = 0f;
		_timer = 0f;
		_played = false;
	}

	/// <summary>
	/// Shows the caption. After _timer seconds the cutscene's TriggerPause is called with index,
	/// so the CONTINUE button that follows fades this caption through FadeMe.
	/// </summary>
	public void process(Cutscene cutscene, int index)
	{
		_cutscene = cutscene;
		_played = true;
		_text.SetVisible(true);

		GameObject timerobj = new GameObject();
		timerobj.name = "timer caption " + index;
		Countdowntimer timer = timerobj.AddComponent<Countdowntimer>();
		timer.Initialize(_timer, "TriggerPause", timerobj, cutscene, new object[] { index });
		timer.StartTimer();
	}

	/// <summary>
	/// Takes the caption off the screen and moves the cutscene on to its next caption.
	/// </summary>
	public void FadeMe()
	{
		_text.SetVisible(false);
		_cutscene.NextText();
	}
}
