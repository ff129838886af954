using UnityEngine;

/// <summary>
/// Scene fade through a full-screen black layer drawn over everything. Initialize(true) at a
/// scene's start fades in from black; Initialize(false, name) fades out to black, then stores name
/// in Singleton._applicationToLoad and loads the "Flush" scene, which loads it. With effects off
/// either fade takes one frame.
/// Singleton._transitioning is set while a fade runs (scenes ignore input meanwhile). A fade-in
/// clears it when it ends; a fade-out keeps it until the scene goes, so the next scene starts with
/// it cleared. A later fade takes the flag over, so a fade-in that ends during a fade-out leaves
/// it set.
/// The fade runs on the black layer's own object, not on the caller's object, so it goes on when
/// the caller's object is switched off meanwhile (a window's group is hidden when it has left).
/// </summary>
public class Transition : MonoBehaviour
{
	private const float FADE_TIME = 0.5f;
	private const float LAYER = 1000f;	//in front of every other 2D layer

	private static Transition _owner;	//the fade that set Singleton._transitioning last

	private Sprite2D _black;
	private bool _fadeIn;
	private string _scene;
	private float _polled;
	private bool _running;

	public void Initialize(bool fadeIn, string scene = null)
	{
		Sprite2D black = BlackLayer("transition_black", fadeIn ? 1f : 0f);

		Transition fade = black.GetGameObject().AddComponent<Transition>();
		fade._black = black;
		fade._fadeIn = fadeIn;
		fade._scene = scene;
		fade._polled = 0f;
		fade._running = true;

		_owner = fade;
		Singleton.GetInstance()._transitioning = true;
	}

	void Update()
	{
		if (!_running)
		{
			return;
		}

		float ratio = FadeStep(ref _polled);
		_black.SetAlpha(_fadeIn ? 1f - ratio : ratio);

		if (ratio < 1f)
		{
			return;
		}

		_running = false;

		if (_fadeIn)
		{
			// Removing the layer removes this component too, and OnDestroy clears the flag.
			_black.DestroySprite();
			return;
		}

		Singleton.GetInstance()._applicationToLoad = _scene;
		Application.LoadLevel("Flush");
	}

	/// <summary>
	/// A full-screen black layer in front of every other 2D layer, at the given alpha.
	/// </summary>
	internal static Sprite2D BlackLayer(string name, float alpha)
	{
		Sprite2D black = new Sprite2D();
		black.InitSprite(name, "Images/black");
		black.SetPosition(0f, 0f, ConsVariable.SCREEN_WIDTH, ConsVariable.SCREEN_HEIGHT, true);
		black.SetZPosition(LAYER);
		black.SetAlpha(alpha);
		return black;
	}

	/// <summary>
	/// Adds one frame to a fade's polled time (all of it with effects off) and returns how far the
	/// fade has gone, 0 to 1.
	/// </summary>
	internal static float FadeStep(ref float polled)
	{
		polled = Singleton.GetInstance()._useEffects ? polled + Time.deltaTime : FADE_TIME;
		return Mathf.Clamp01(polled / FADE_TIME);
	}

	void OnDestroy()
	{
		if (ReferenceEquals(_owner, this))
		{
			_owner = null;
			Singleton.GetInstance()._transitioning = false;
		}
	}
}
