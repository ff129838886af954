using UnityEngine;

/// <summary>
/// The loading screen of a level scene. Added in the scene controller's Awake, it pushes the
/// LOADING input layer at once and covers the screen with black and one line of text; the scene
/// runs one load step a frame while that layer exists, and each step reports itself through
/// SetText (the step's name) or SetRandomText (a hint from the TextBank).
/// Loading is over when two frames in a row pass without a report: the steps are one a frame, and
/// a scene's last step or two report nothing. The layer is then popped, the screen removed and
/// this component destroyed, so a later GetComponent finds none.
/// While it is up the layer takes every click, so nothing below it gets input.
/// </summary>
public class CLoadingLayer : MonoBehaviour, InputHandler
{
	private const int QUIET_FRAMES = 2;		//frames without a report that end the loading
	private const float LAYER = 900f;		//in front of the scene, behind a scene fade

	// TextBank keys of the hints SetRandomText picks from.
	private static readonly string[] HINT_KEYS = { "loadingtip1", "loadingtip2", "loadingtip3" };

	private GameObject _group;
	private Sprite2D _background;
	private Text _text;

	private bool _reported;
	private int _quietFrames;
	private bool _pushed;

	void Awake()
	{
		_group = new GameObject();
		_group.name = "loading layer";

		_background = new Sprite2D();
		_background.InitSprite("loading_black", "Images/black", _group);
		_background.SetPosition(0f, 0f, ConsVariable.SCREEN_WIDTH, ConsVariable.SCREEN_HEIGHT, true);
		_background.SetZPosition(LAYER);

		_text = new Text();
		_text.NormalText(string.Empty, _group, "FontChizz28", TextWrapMode.NONE, 100);
		_text.SetAnchor(TextAnchor.MiddleCenter);
		_text.SetAlignment(TextAlignment.Center);
		_text.SetPosition(ConsVariable.SCREEN_WIDTH / 2f, 100f, LAYER + 1f);

		Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.LOADING, this, LayerControl.PROCESS_BELOW_LAYERS);
		_pushed = true;
	}

	/// <summary>
	/// Shows text as the loading line.
	/// </summary>
	public void SetText(string text)
	{
		_text.SetText(text);
		_reported = true;
	}

	/// <summary>
	/// Shows a hint picked at random as the loading line.
	/// </summary>
	public void SetRandomText()
	{
		string key = HINT_KEYS[Random.Range(0, HINT_KEYS.Length)];
		_text.SetText(Singleton.GetInstance()._stringManager.GetStringFromTable(key));
		_reported = true;
	}

	void Update()
	{
		if (_reported)
		{
			_reported = false;
			_quietFrames = 0;
			return;
		}

		_quietFrames++;
		if (_quietFrames >= QUIET_FRAMES)
		{
			Object.Destroy(this);
		}
	}

	void OnDestroy()
	{
		if (_pushed)
		{
			Singleton.GetInstance()._inputManager.PopLayer(eInputLayers.LOADING);
			_pushed = false;
		}
		Object.Destroy(_group);
	}

	public bool MouseDown(float x, float y)
	{
		return true;
	}

	public bool MouseUp(float x, float y)
	{
		return true;
	}

	public void MouseMove(float x, float y)
	{
	}
}
