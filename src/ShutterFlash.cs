/*
 * Plays a two-stage flash. First a star sprite is scaled through an InterpolatedScale. When
 * OnScaleEnd runs, the star is hidden and a white rectangle appears at 0.75 alpha, which Update
 * then fades out over FADE_OUT_TIME. _playing is true only during that fade.
 */
using UnityEngine;

public class ShutterFlash
{
	const float FADE_OUT_TIME = 0.3f;

	public bool _playing;
	
	Sprite _shutterSprite;
	Sprite _whiteRect;
	InterpolatedScale _iscale;

	float _fadeOutPolledTime;

	public ShutterFlash(GameObject parent, 
		float zPosition,
		Rect whiteoutSize)
	{
		_shutterSprite = new Sprite();
		_shutterSprite.InitSprite("flash_star", "Images/LevelDetails/Interior/Micro/Photo/flash", parent);
		_shutterSprite.SetZPosition(zPosition);
		_shutterSprite.SetVisible(false);
		_shutterSprite.SetAlpha(0.5f);
		
		_iscale = _shutterSprite.GetGameObject().AddComponent<InterpolatedScale>();
		_iscale.Initialize(new Vector2(0.1f, 0.1f), new Vector2(1,1), 0.1f, _shutterSprite);

		_whiteRect = new Sprite();
		_whiteRect.InitSprite("whiteout", "Images/white", whiteoutSize);
		_whiteRect.SetParentTransform(parent);
		_whiteRect.SetZPosition(zPosition);
		_whiteRect.SetVisible(false);
	}

	public void Play(float x, float y) {
		_playing = false;

		_fadeOutPolledTime = 0f;
		
		_iscale.Reset();
		// Registers OnScaleEnd, which starts the whiteout stage.
		_iscale.SetCallback(this, "OnScaleEnd", null);
		_shutterSprite.SetPosition(x, y, false, true);
		_shutterSprite.SetVisible(true);
		_whiteRect.SetVisible(false);
		_iscale.UpdateStartPos();
		_iscale.WillPlay(true);
	}

	public void OnScaleEnd() {
		_shutterSprite.SetVisible(false);
		_whiteRect.SetVisible(true);
		_whiteRect.SetAlpha(0.75f);
		_fadeOutPolledTime = 0f;
		_playing = true;
	}

	public void Update() {
		if (!_playing) return;
		_fadeOutPolledTime += Time.deltaTime;
		float ratio = _fadeOutPolledTime / FADE_OUT_TIME;
		if (ratio >= 1.0f) {
			ratio = 1.0f;
			_playing = false;
		}
		// Alpha falls linearly from 0.75 to 0; e.g. 0.15 s in gives a ratio of 0.5 and an alpha of
		// 0.375.
		_whiteRect.SetAlpha(0.75f - ratio * 0.75f);
	}

	public void DestroyFlash() {
		_iscale.Destroy();
		_shutterSprite.DestroySprite();
		_whiteRect.DestroySprite();
	}
}
