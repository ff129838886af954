using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The effects that stations share in a level. _stationAvailable names the task effect of each
/// station type that has one (Station.CreateParticles builds it from "Images/Effects/" + name; the
/// dress effect's back layer is the name without its last two characters). The bank holds pooled
/// one-shot animations per type (the casket closing and its money), one added per PopulateBank
/// call, so every effect station brings its own; a pooled animation is free again once it has
/// stopped playing. Initialize, run by each StationManager, builds the shared cleaning animation
/// (with effects on) and the six coins Coin0 to Coin5 that fly to the money counter, each moved by
/// a BezierInterpolation whose start and end points the payers set. Everything is placed under
/// _stationAnimationEffects; ClearParticleBank destroys it all at the reset of the singletons.
/// </summary>
public class StationParticleEffectsManager
{
	private const string EffectsFolder = "Images/Effects/";
	private const string CoinImage = "Images/Particles/coin";
	private const int CoinCount = 6;

	public GameObject _stationAnimationEffects = null;
	public Dictionary<stationType, string> _stationAvailable = new Dictionary<stationType, string>();

	// Effect names of the pooled animations.
	private Dictionary<stationType, string> _bankEffects = new Dictionary<stationType, string>();
	private Dictionary<stationType, List<AnimatedSprite>> _bank = new Dictionary<stationType, List<AnimatedSprite>>();

	private AnimatedSprite _cleaningAnimation = null;
	private Dictionary<string, Sprite> _movingSprites = new Dictionary<string, Sprite>();

	public StationParticleEffectsManager()
	{
		// One task effect for each station that runs a microgame.
		_stationAvailable.Add(stationType.STATION_CASKET, "casket_vfx");
		_stationAvailable.Add(stationType.STATION_BONE, "bone_vfx");
		_stationAvailable.Add(stationType.STATION_DRESS, "dress_vfx_f");
		_stationAvailable.Add(stationType.STATION_FORMALIN, "formalin_vfx");
		_stationAvailable.Add(stationType.STATION_MAKEUP, "makeup_vfx");
		_stationAvailable.Add(stationType.STATION_FEEDING, "feeding_vfx");
		_stationAvailable.Add(stationType.STATION_PICTURE, "picture_vfx");
		_stationAvailable.Add(stationType.STATION_VOODOO, "voodoo_vfx");

		_bankEffects.Add(stationType.STATION_CASKET_CLOSE, "casket_close_vfx");
		_bankEffects.Add(stationType.STATION_CASKET_CLOSE_MONEY, "casket_money_vfx");
	}

	/// <summary>
	/// Builds the level's shared effects under _stationAnimationEffects, which the caller has just
	/// made.
	/// </summary>
	public void Initialize()
	{
		if (Singleton.GetInstance()._useEffects)
		{
			_cleaningAnimation = new AnimatedSprite("station_cleaning", EffectsFolder + "clean_vfx", _stationAnimationEffects);
			_cleaningAnimation.SetZPosition(ConsVariable.EffectsLayer);
			_cleaningAnimation.SetVisible(false);
		}

		for (int i = 0; i < CoinCount; i++)
		{
			string coinName = "Coin" + i;
			Sprite coin = new Sprite();
			coin.InitSprite(coinName, CoinImage, _stationAnimationEffects);
			coin.SetZPosition(ConsVariable.EffectsLayer);

			// Start, control point and end, bottom-up screen pixels; the payers set the start and
			// the end, so the coin arcs toward the top middle of the screen on its way.
			List<Vector2> points = new List<Vector2>();
			points.Add(new Vector2(0f, 0f));
			points.Add(new Vector2(ConsVariable.SCREEN_WIDTH / 2, ConsVariable.SCREEN_HEIGHT - 168));
			points.Add(new Vector2(0f, 0f));

			BezierInterpolation bezier = coin.GetGameObject().AddComponent<BezierInterpolation>();
			bezier.Initialize(points, coin);
			bezier._play = false;
			bezier._hideAfterPlaying = true;

			coin.GetGameObject().SetActiveRecursively(false);
			_movingSprites[coinName] = coin;
		}
	}

	/// <summary>
	/// Adds one pooled animation of the type to the bank.
	/// </summary>
	public void PopulateBank(stationType type)
	{
		string effect = _bankEffects[type];
		AnimatedSprite animation = new AnimatedSprite(effect, EffectsFolder + effect, _stationAnimationEffects);
		animation.SetZPosition(ConsVariable.EffectsLayer);
		animation.SetVisible(false);

		if (!_bank.ContainsKey(type))
			_bank.Add(type, new List<AnimatedSprite>());
		_bank[type].Add(animation);
	}

	/// <summary>
	/// The first pooled animation of the type that is not playing; when all are, the first one,
	/// which the caller restarts. Null when the bank holds none of the type.
	/// </summary>
	public AnimatedSprite GetAnimationInPool(stationType type)
	{
		List<AnimatedSprite> pool;
		if (!_bank.TryGetValue(type, out pool) || pool.Count == 0)
			return null;

		foreach (AnimatedSprite animation in pool)
		{
			if (!animation._animatedSprite3D._play)
				return animation;
		}
		return pool[0];
	}

	/// <summary>
	/// The shared cleaning animation; null when the level was set up with effects off.
	/// </summary>
	public AnimatedSprite GetCleaningAnimation()
	{
		return _cleaningAnimation;
	}

	/// <summary>
	/// The named moving sprite (Coin0 to Coin5), or null before Initialize or after
	/// ClearParticleBank.
	/// </summary>
	public Sprite GetMovingSprite(string name)
	{
		Sprite sprite = null;
		_movingSprites.TryGetValue(name, out sprite);
		return sprite;
	}

	/// <summary>
	/// The per-type tweak of ConsVariable.ParticleStationOffsets.
	/// </summary>
	public Vector2 GetOffset(stationType type)
	{
		return ConsVariable.ParticleStationOffsets[(int)type];
	}

	public void ClearParticleBank()
	{
		foreach (List<AnimatedSprite> pool in _bank.Values)
		{
			foreach (AnimatedSprite animation in pool)
			{
				animation.DestroyAnimation();
			}
		}
		_bank.Clear();

		if (_cleaningAnimation != null)
			_cleaningAnimation.DestroyAnimation();
		_cleaningAnimation = null;

		foreach (Sprite coin in _movingSprites.Values)
		{
			coin.DestroySprite();
		}
		_movingSprites.Clear();
	}
}
