using UnityEngine;

/// <summary>
/// Game-wide settings and shared state. Constants fix the design screen and the depth of each
/// drawing band; the static fields are tuning values, many of them overwritten at load time from
/// the level data files (QDSManager, StoneDef, Exterior, WhackAMole), plus the current screen
/// scale and the debug switches.
/// Depths follow SetZPosition: a larger value draws in front. The scene and its characters use
/// about 0 to 11, world overlays 12 to 80, the HUD starts at 100 and the windows sit above it.
/// Times are in seconds and speeds in design pixels per second.
/// </summary>
public static class ConsVariable
{
	// ---------------------------------------------------------------- screen

	/// <summary>
	/// The design resolution; layouts are in these pixels and _ScaleX/_ScaleY map them to the window.
	/// </summary>
	public const int SCREEN_WIDTH = 1024;
	public const int SCREEN_HEIGHT = 768;

	/// <summary>
	/// Current screen scale against the design resolution; OptionsData sets 0.78125 for 800x600.
	/// </summary>
	public static float _ScaleX = 1f;
	public static float _ScaleY = 1f;

	public const float PI = Mathf.PI;

	// ---------------------------------------------------------------- switches

	public static bool AllowCheats = false;
	public static bool showDebug = false;
	/// <summary>
	/// Pause the level when the application loses focus.
	/// </summary>
	public static bool AutoPause = true;

	// ---------------------------------------------------------------- depths (larger is in front)

	/// <summary>
	/// Depth per pixel below the floor line, as in Sprite2D and Sprite3D; the floor band spans
	/// about 0 to 8.
	/// </summary>
	public const float _Zmultiplier = 0.01f;
	/// <summary>
	/// Default character depth inside the floor band, before station ordering moves it.
	/// </summary>
	public const int CharacterZ = 5;
	/// <summary>
	/// Scene element layer whose depth (times 0.001) collectibles use; Interior sets it.
	/// </summary>
	public static float CollectiblesLayer = 0f;
	/// <summary>
	/// Stone deflection bullets and pickups; their shadows sit one below.
	/// </summary>
	public const float BulletZLayer = 12f;
	public const float EffectsLayer = 20f;
	/// <summary>
	/// Halo stars, kept under the thought bubble.
	/// </summary>
	public const float Halolayer = 25f;
	public const float ZombieBubble = 30f;
	public const float ZombieBillDisplay = 32f;
	public const float QueueNumbers = 35f;
	/// <summary>
	/// Power-up shower spray; the shower head sits one below.
	/// </summary>
	public const float showerLayer = 40f;
	/// <summary>
	/// Debug boxes; the debug path map takes this as its layer number (depth times 0.001).
	/// </summary>
	public const int DebugAabbZ = 80;
	/// <summary>
	/// The HUD and full-screen menus; the no-mess banner starts 10 below it.
	/// </summary>
	public const int UILayerNumer = 100;
	/// <summary>
	/// Minigame band over the HUD (DefaultBG uses MiniGamesZ * 1000 as its layer number); the
	/// goal notification sits 10 below it.
	/// </summary>
	public const int MiniGamesZ = 120;
	/// <summary>
	/// Minigame end logos and animated popups, above the minigame band.
	/// </summary>
	public const float MiniGamesLogoEnd = 125f;
	/// <summary>
	/// Tutorial papers, shown over the game, the HUD and the minigames.
	/// </summary>
	public const float TutorialLayer = 140f;
	public const float UILevelRecapLayer = 150f;
	/// <summary>
	/// Clapping crowd over the level recap; each clap takes the next whole layer.
	/// </summary>
	public const int clappingLayer = 170;
	/// <summary>
	/// Pause window; the other menu windows add 10 to 125 to it.
	/// </summary>
	public const int UIPauseWindow = 200;
	/// <summary>
	/// Above every pause-based window; the tutorial window adds 30.
	/// </summary>
	public const int UIConfirmationWindow = 400;
	public const float UIAchievementLayer = 500f;

	// ---------------------------------------------------------------- colours

	public static readonly Color darkbrown = new Color(0.24f, 0.14f, 0.06f);
	public static readonly Color lightyellow = new Color(1f, 0.95f, 0.7f);
	public static readonly Color darkyellow = new Color(0.85f, 0.65f, 0.13f);
	public static readonly Color orange = new Color(1f, 0.55f, 0.1f);
	public static readonly Color stonegreen = new Color(0.55f, 0.66f, 0.45f);
	public static readonly Color stonegreen_dark = new Color(0.27f, 0.36f, 0.22f);
	public static readonly Color timergreen = new Color(0.35f, 0.8f, 0.25f);
	public static readonly Color timerpurple = new Color(0.55f, 0.25f, 0.7f);
	public static readonly Color tutorialbrown = new Color(0.35f, 0.2f, 0.1f);
	public static readonly Color tutorialwhite = new Color(1f, 0.98f, 0.94f);
	public static readonly Color whiteoutline = new Color(1f, 1f, 1f);
	public static readonly Color greenfill = new Color(0.45f, 0.9f, 0.3f);
	public static readonly Color greenline = new Color(0.1f, 0.35f, 0.05f);
	public static readonly Color combofill = new Color(1f, 0.6f, 0.15f);
	public static readonly Color comboline = new Color(0.45f, 0.12f, 0f);
	public static readonly Color yellowfill = new Color(1f, 0.85f, 0.2f);
	public static readonly Color yellowline = new Color(0.45f, 0.3f, 0f);

	// ---------------------------------------------------------------- interface

	public const string DefaultProfile = "Player";
	/// <summary>
	/// Scale a button or panel grows to on hover.
	/// </summary>
	public static float ButtonGrowthX = 1.1f;
	public static float ButtonGrowthY = 1.1f;
	public static float WindowDropTime = 1f;
	public static float WindowLeaveTime = 0.5f;
	public static float WindowRiseTime = 0.5f;
	/// <summary>
	/// Level select scroll between its two screens, so a full screen width takes half a second.
	/// </summary>
	public static float MapSpeed = 2048f;
	public static float PopupTime = 2f;
	public static float AchievementPopupTime = 3f;
	public static float MicrogameTransitionTime = 0.5f;
	/// <summary>
	/// Press-to-release distance in pixels beyond which a click counts as a drag.
	/// </summary>
	public static float radiusHitTest = 20f;
	/// <summary>
	/// Zombie icons in the replay window.
	/// </summary>
	public static int MaxZombies = 20;

	/// <summary>
	/// Per-stationType tweak, in pixels, added to the task and cleaning effect position, indexed
	/// by (int)stationType (STATION_SEAT to STATION_UNIDENTIFIED).
	/// </summary>
	public static readonly Vector2[] ParticleStationOffsets = new Vector2[]
	{
		new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f),
		new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f),
		new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f),
		new Vector2(0f, 0f), new Vector2(0f, 0f)
	};
	/// <summary>
	/// Per-stationType offset, in pixels, of the item picture from the centre of the upgrade
	/// window's item box, indexed by (int)stationType.
	/// </summary>
	public static readonly Vector2[] StationUpgradeOffsets = new Vector2[]
	{
		new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f),
		new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f),
		new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f),
		new Vector2(0f, 0f), new Vector2(0f, 0f)
	};

	// ---------------------------------------------------------------- interior (fldata DesignData)

	/// <summary>
	/// Patience steps a zombie starts with.
	/// </summary>
	public static int MaxPatience = 5;
	public static int PatienceAfterWhack = 2;
	/// <summary>
	/// How long a chasing zombie walks before it gives up and leaves.
	/// </summary>
	public static float WalkTime = 10f;
	public static float WakeZombieRate = 3f;
	public static float MainCharacterSpeed = 220f;
	public static float AssistantEntranceTime = 20f;
	public static float AssistantZombieWalkTime = 10f;
	public static float StretcherSpeed = 200f;
	public static float MicrogameDuration = 10f;
	/// <summary>
	/// Tasks the heroine can queue.
	/// </summary>
	public static int MaxQueue = 5;
	public static float MoneyPerStation = 10f;
	/// <summary>
	/// Chase reach in design pixels (fldata EngineeringData).
	/// </summary>
	public static float ChaseDistanceMargin = 30f;
	public static float ChasePathUpdateRate = 0.5f;

	// ---------------------------------------------------------------- interior (fixed)

	/// <summary>
	/// Task id of the repair item table, outside the range of station ids.
	/// </summary>
	public const int ITEMTABLE_TASK = 1000;
	/// <summary>
	/// Heroine frame time.
	/// </summary>
	public static float AnimationSpeed = 0.033f;
	public static float MessyCleanTime = 2f;
	public static float DelayAfterProcessing = 2f;
	public static float SeatDelay = 1f;
	public static int _ChainBonus1 = 5;
	public static int _ChainBonus2 = 10;
	public static float hypnoticTimer = 10f;
	public static float AnvilFallSpeed = 800f;
	public static float AnvilRiseSpeed = 400f;
	public static float HookSpeed = 400f;
	/// <summary>
	/// Animal catches that complete the collectibles quest.
	/// </summary>
	public static int AnimalMaxHit = 5;

	// ---------------------------------------------------------------- graveyard minigames

	public static float GraveyardGameTime = 60f;
	/// <summary>
	/// Level bonus when no zombie has finished or run away.
	/// </summary>
	public static float GraveyardBonus = 500f;
	public static float GraveyardWhackWalkingPoints = 10f;
	public static float GraveyardWhackPopupPoints = 20f;
	public static float GraveyardPatienceRateMultiplier = 1f;
	/// <summary>
	/// Factor on the zombies' walk speed.
	/// </summary>
	public static float whackZombieWalkSpeed = 1f;
	/// <summary>
	/// Boots power-up: factor on the heroine's walk speed.
	/// </summary>
	public static float whackAwalkSpeed = 1.5f;
	/// <summary>
	/// Shovel power-up: the heroine's damage.
	/// </summary>
	public static int whackAPowDmg = 2;
	public static float HitWhackAScore = 10f;
	public static float PatternWhackAScore = 100f;
	/// <summary>
	/// Zombies in the pattern to repeat, kept within PatternWhackBMin to PatternWhackBMax.
	/// </summary>
	public static int PatternWhackBCount = 3;
	public static int PatternWhackBMin = 3;
	public static int PatternWhackBMax = 5;
	/// <summary>
	/// Highest customer index used for pattern heads; never below PatternWhackBCount.
	/// </summary>
	public static int whackBZombieTypes = 3;
	public static float Arrangement_GameTime = 60f;
	public static float GraveDigging_DigTime = 3f;
	public static float GraveDigging_ScarabSpeed = 150f;
	public static float Person_Idletime = 2f;
	public static float Person_Dazzletime = 1.5f;

	// ---------------------------------------------------------------- stone deflection

	public static float StoneDef_GameTime = 60f;
	public static int StoneDef_MaxPowerShots = 5;
	/// <summary>
	/// Percent chances, rolled over 1 to 100; dual and triple stack, the rest is scatter.
	/// </summary>
	public static float StoneDef_PowerupChance = 20f;
	public static float StoneDef_DualChance = 30f;
	public static float StoneDef_TripleChance = 30f;
	/// <summary>
	/// Angle in radians between the centre and side shots of a scatter.
	/// </summary>
	public static float StoneDef_ScatterSpread = 0.2f;
	/// <summary>
	/// Zombies woken at the start and at 50% and 80% of the game time.
	/// </summary>
	public static int StoneDef_ZombiesTime0 = 3;
	public static int StoneDef_ZombiesTime50 = 3;
	public static int StoneDef_ZombiesTime80 = 4;
	public static float StoneDef_MinRandomTime = 2f;
	public static float StoneDef_MaxRandomTime = 5f;
	public static float StoneDef_HitScore = 10f;
	public static float StoneDef_WalkSpeedAdjust = 1f;
	/// <summary>
	/// Flight time of a stone to the screen edge.
	/// </summary>
	public static float StoneDef_BulletSpeed = 0.6f;
	public static float StoneDef_StunDelay = 3f;
	/// <summary>
	/// Hits the protected person can take.
	/// </summary>
	public static int StoneDef_BonnieTolerance = 3;
	/// <summary>
	/// Throw origin (bottom-up pixels); StoneDef moves it to the heroine once she has entered.
	/// </summary>
	public static float StoneDef_StartX = 512f;
	public static float StoneDef_StartY = 150f;
	/// <summary>
	/// Delay between the stones of a dual or triple shot.
	/// </summary>
	public static float StoneDef_FireRate = 0.15f;
	public static float StoneDef_PowerBulletDelay = 5f;
	public static float StoneDef_BulletTrailInterval = 0.02f;
	public static float StoneDef_BulletTrailLife = 0.2f;
}
