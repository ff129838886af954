using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

/// <summary>
/// One frame of a cutscene: an image that appears at its start time, runs its transitions one
/// after another, and finishes at its end time. Times are cutscene milliseconds, the clock the
/// captions' showAt uses.
/// </summary>
internal class CutSceneFrame
{
	public string _framename;			// key of the frame and of its captions in textCinematics
	public Vector2 _framestartend;		// x: start, y: end, in milliseconds
	public bool _playing;				// set by the first Play and kept, finished or not

	private Sprite _sprite;
	private List<CutsceneTransition> _transitions = new List<CutsceneTransition>();
	private int _current = -1;			// transition now running, -1 before the first
	private float _polled;				// latest cutscene time in milliseconds
	private bool _finished;
	private bool _finishReported;

	public CutSceneFrame()
	{
		_framename = string.Empty;
		_playing = false;
	}

	/// <summary>
	/// Reads &lt;Frame name image x y w h start end&gt; with &lt;Transition&gt; children (see
	/// ReadTransition). The image is Images/cinematics/ plus image, placed with its top-left at
	/// x, y (y from the top) and sized w by h, hidden until the frame starts. Later frames draw
	/// over earlier ones.
	/// </summary>
	public void Initialize(XmlNode node)
	{
		XmlAttributeCollection attribs = node.Attributes;
		_framename = attribs.GetNamedItem("name").Value;
		_framestartend = new Vector2(float.Parse(attribs.GetNamedItem("start").Value, CultureInfo.InvariantCulture), float.Parse(attribs.GetNamedItem("end").Value, CultureInfo.InvariantCulture));

		float x = float.Parse(attribs.GetNamedItem("x").Value, CultureInfo.InvariantCulture);
		float y = float.Parse(attribs.GetNamedItem("y").Value, CultureInfo.InvariantCulture);
		float w = float.Parse(attribs.GetNamedItem("w").Value, CultureInfo.InvariantCulture);
		float h = float.Parse(attribs.GetNamedItem("h").Value, CultureInfo.InvariantCulture);

		GameObject group = new GameObject();
		group.name = "frame " + _framename;

		_sprite = new Sprite();
		_sprite.InitSprite(_framename, "Images/cinematics/" + attribs.GetNamedItem("image").Value, group);
		_sprite.SetPosition(x, y, w, h);
		// A frame starting a second later sits one unit nearer the camera.
		_sprite.SetZPosition(_framestartend.x * 0.001f);
		_sprite.SetVisible(false);

		foreach (XmlNode child in node.ChildNodes)
		{
			if (child.Name == "Transition")
			{
				_transitions.Add(ReadTransition(child, x, y));
			}
		}
	}

	/// <summary>
	/// The first call shows the image and starts the first transition. Every later call comes
	/// from a transition that has ended: a looping one runs again, otherwise the next one
	/// starts, and after the last the image stays as it was left. Nothing runs once the frame
	/// has finished.
	/// </summary>
	public void Play()
	{
		if (_finished)
		{
			return;
		}

		if (!_playing)
		{
			_playing = true;
			_sprite.SetVisible(true);
		}
		else if (_transitions[_current]._loop)
		{
			_transitions[_current].process(this);
			return;
		}

		_current++;
		if (_current < _transitions.Count)
		{
			_transitions[_current].process(this);
		}
	}

	public void UpdatePolled(float polled)
	{
		_polled = polled;
	}

	/// <summary>
	/// Runs each update while the frame plays; the frame finishes when the clock reaches its end
	/// time.
	/// </summary>
	public void UpdateUnplayed()
	{
		if (!_finished && _polled >= _framestartend.y)
		{
			_finished = true;
		}
	}

	/// <summary>
	/// True on the one call after the frame has reached its end time, so the cutscene ends once.
	/// </summary>
	public bool FrameFinishedPlaying()
	{
		if (_finished && !_finishReported)
		{
			_finishReported = true;
			return true;
		}

		return false;
	}

	/// <summary>
	/// &lt;Transition type time x y toX toY alpha toAlpha loop&gt;: type is MOVE, STILL or FADE
	/// and time its length in milliseconds; both are required. x, y (default: the frame's) is
	/// where it starts, top-left with y from the top; toX, toY (default: x, y) is where MOVE
	/// ends. alpha (default 1) is the alpha the image starts with, toAlpha (default: alpha) the
	/// alpha STILL leaves it at; FADE hands the image to a Fadeout for the time. loop="true" runs
	/// the transition again each time it ends.
	/// </summary>
	private CutsceneTransition ReadTransition(XmlNode node, float frameX, float frameY)
	{
		XmlAttributeCollection attribs = node.Attributes;
		CutsceneTransition transition = new CutsceneTransition();
		transition._type = (cutsceneTransitions)System.Enum.Parse(typeof(cutsceneTransitions), attribs.GetNamedItem("type").Value, true);
		transition._timer = float.Parse(attribs.GetNamedItem("time").Value, CultureInfo.InvariantCulture) / 1000f;
		transition._spr = _sprite;

		float x = ReadFloat(attribs, "x", frameX);
		float y = ReadFloat(attribs, "y", frameY);
		float toX = ReadFloat(attribs, "toX", x);
		float toY = ReadFloat(attribs, "toY", y);
		float alpha = ReadFloat(attribs, "alpha", 1f);
		transition._alphastart = new Vector2(alpha, ReadFloat(attribs, "toAlpha", alpha));

		if (transition._type == cutsceneTransitions.MOVE)
		{
			// The move interpolator takes the bottom-left corner with y from the bottom, measured
			// with the image's unscaled height.
			float height = _sprite.GetPixelInset().height;
			transition._startposition = new Vector2(x, ConsVariable.SCREEN_HEIGHT - y - height);
			transition._endposition = new Vector2(toX, ConsVariable.SCREEN_HEIGHT - toY - height);
		}
		else
		{
			transition._startposition = new Vector2(x, y);
			transition._endposition = new Vector2(toX, toY);
		}

		XmlNode loop = attribs.GetNamedItem("loop");
		transition._loop = (loop != null && bool.Parse(loop.Value));
		return transition;
	}

	private float ReadFloat(XmlAttributeCollection attribs, string name, float defaultValue)
	{
		XmlNode attrib = attribs.GetNamedItem(name);
		if (attrib == null)
		{
			return defaultValue;
		}

		return float.Parse(attrib.Value, CultureInfo.InvariantCulture);
	}
}
