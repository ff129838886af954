/*
 * Holds audio, display, cursor and effects settings, persists them through PlayerData, and copies
 * them to and from the Singleton. LoadData reads saved values and then calls SyncSingletonValues,
 * which applies the fullscreen choice through HandleFullScreen. UpdateValues pulls the values back
 * from the Singleton and saves them. SetScreenSize records the display size, picks the windowed
 * resolution and sprite scale, and may lock the game to windowed-only or fullscreen-only. Those
 * lock flags gate the fullscreen handling in SyncSingletonValues and UpdateFullscreen, which
 * undoes forbidden mode switches and shows a prompt.
 */
using UnityEngine;

public class OptionsData
{
	public float _BGMvolume;

	public float _SFXvolume;

	public bool _fullscreen;

	public bool _customCursor;

	public bool _useVFX;

	/// <summary>
	/// Size passed to SetScreenSize; used as the fullscreen resolution when reverting to
	/// fullscreen.
	/// </summary>
	public float _originalScreenWidth;

	public float _originalScreenHeight;

	/// <summary>
	/// Windowed resolution that SetScreenSize chose, either 800x600 or 1024x768.
	/// </summary>
	public float _windowedWidth;

	public float _windowedHeight;

	public bool _fullscreenOnly;

	public bool _windowOnly;

	/// <summary>
	/// Set by LoadData so that the first HandleFullScreen call applies the saved mode even when
	/// Screen.fullScreen already matches it; HandleFullScreen clears it.
	/// </summary>
	private bool _justloaded;

	public OptionsData()
	{
		this._BGMvolume = 33f / 100f;
		this._SFXvolume = 33f / 100f;
		this._fullscreen = true;
		this._justloaded = false;
		this._useVFX = true;
		this._originalScreenWidth = 1024f;
		this._originalScreenHeight = 768f;
		this._windowedWidth = 1024f;
		this._windowedHeight = 768f;
	}

	public void LoadData()
	{
		// Saved values are read only if a bgm key exists; otherwise the constructor defaults
		// remain. Booleans are stored as 1 or 0.
		if (PlayerData.GetInstance().HasKey("bgm"))
		{
			this._BGMvolume = PlayerData.GetInstance().GetFloat("bgm", 0.5f);
			this._SFXvolume = PlayerData.GetInstance().GetFloat("sfx", 0.5f);
			this._fullscreen = (PlayerData.GetInstance().GetInt("fullscreen", 0) == 1);
			this._customCursor = (PlayerData.GetInstance().GetInt("customcursor", 0) == 1);
			this._useVFX = (PlayerData.GetInstance().GetInt("usevfx", 1) == 1);
		}
		this._justloaded = true;
		this.SyncSingletonValues();
	}

	public void SetScreenSize(float w, float h)
	{
		this._originalScreenWidth = w;
		this._originalScreenHeight = h;
		this._windowedWidth = w;
		this._windowedHeight = h;
		// A portrait display, taller than it is wide, is limited to windowed mode.
		this._windowOnly = (Screen.currentResolution.height > Screen.currentResolution.width);
		// Example: 800x600 takes this branch; 1280x800 takes the next one and gets an 800x600
		// window; 1920x1080 gets 1024x768. Only this branch changes the sprite scale.
		if (w <= 800f || h <= 600f)
		{
			Singleton.GetInstance()._ScaleX = 0.78125f;
			Singleton.GetInstance()._ScaleY = 0.78125f;
			if (this._windowOnly)
			{
				Screen.SetResolution(800, 600, false);
				this._windowedWidth = 800f;
				this._windowedHeight = 600f;
			}
			else
			{
				this._fullscreenOnly = true;
				Screen.SetResolution(800, 600, true);
			}
		}
		else if (w <= 1024f || h <= 800f)
		{
			this._windowedWidth = 800f;
			this._windowedHeight = 600f;
		}
		else
		{
			this._windowedWidth = 1024f;
			this._windowedHeight = 768f;
		}
		// Mirror the Singleton scale into ConsVariable.
		ConsVariable._ScaleX = Singleton.GetInstance()._ScaleX;
		ConsVariable._ScaleY = Singleton.GetInstance()._ScaleY;
		Debug.Log(string.Concat(new object[]
		{
			"Screen size: ",
			w,
			", ",
			h,
			"    winSize: ",
			this._windowedWidth,
			", ",
			this._windowedHeight
		}));
	}

	public void SaveData()
	{
		PlayerData.GetInstance().SetFloat("bgm", this._BGMvolume);
		PlayerData.GetInstance().SetFloat("sfx", this._SFXvolume);
		PlayerData.GetInstance().SetInt("fullscreen", (!this._fullscreen) ? 0 : 1);
		PlayerData.GetInstance().SetInt("customcursor", (!this._customCursor) ? 0 : 1);
		PlayerData.GetInstance().SetInt("usevfx", (!this._useVFX) ? 0 : 1);
		// Set calls alone do not persist; WriteToFile commits them.
		PlayerData.GetInstance().WriteToFile();
	}

	public void SyncSingletonValues()
	{
		Singleton.GetInstance()._BGMvolume = this._BGMvolume;
		Singleton.GetInstance()._SFXvolume = this._SFXvolume;
		// The lock flags override the stored choice and also overwrite _fullscreen, so a later
		// SaveData stores the forced mode.
		if (this._windowOnly)
		{
			this._fullscreen = false;
			Singleton.GetInstance()._fullscreen = false;
		}
		else if (this._fullscreenOnly)
		{
			this._fullscreen = true;
			Singleton.GetInstance()._fullscreen = true;
		}
		else
		{
			bool flag = this.HandleFullScreen(this._fullscreen);
			Singleton.GetInstance()._fullscreen = this._fullscreen;
			// If HandleFullScreen did not set a resolution itself, only toggle the mode.
			if (!flag)
			{
				Screen.fullScreen = this._fullscreen;
			}
		}
		Singleton.GetInstance()._customcursor = this._customCursor;
		if (Singleton.GetInstance()._cursorManager != null)
		{
			Singleton.GetInstance()._cursorManager.UseCustomCursor(this._customCursor);
		}
		Singleton.GetInstance()._useEffects = this._useVFX;
	}

	public bool HandleFullScreen(bool fullscreen)
	{
		bool result = false;
		// Switching to windowed with a small window: scale sprites down, flag them for rescaling
		// and set the windowed resolution.
		if ((Screen.fullScreen || this._justloaded) && !fullscreen)
		{
			if (this._windowedWidth <= 800f || this._windowedHeight <= 600f)
			{
				Singleton.GetInstance()._ScaleX = 0.78125f;
				Singleton.GetInstance()._ScaleY = 0.78125f;
				Singleton.GetInstance()._ReScaleAllSprites = true;
				Screen.SetResolution((int)this._windowedWidth, (int)this._windowedHeight, false);
				result = true;
				Debug.Log("Setting screen to windowed 800x600");
			}
		}
		else if ((!Screen.fullScreen || this._justloaded) && fullscreen && (this._windowedWidth <= 800f || this._windowedHeight <= 600f) && this._originalScreenWidth >= 1024f && this._originalScreenHeight >= 768f)
		{
			Singleton.GetInstance()._ScaleX = 1f;
			Singleton.GetInstance()._ScaleY = 1f;
			Singleton.GetInstance()._ReScaleAllSprites = true;
			Screen.SetResolution(1024, 768, true);
			result = true;
			Debug.Log("Setting screen to fullscreen 1024x768");
		}
		ConsVariable._ScaleX = Singleton.GetInstance()._ScaleX;
		ConsVariable._ScaleY = Singleton.GetInstance()._ScaleY;
		// Only the first call after LoadData treats the current mode as unknown.
		this._justloaded = false;
		return result;
	}

	public void UpdateValues()
	{
		this._BGMvolume = Singleton.GetInstance()._BGMvolume;
		this._SFXvolume = Singleton.GetInstance()._SFXvolume;
		this._fullscreen = Singleton.GetInstance()._fullscreen;
		this._customCursor = Singleton.GetInstance()._customcursor;
		this._useVFX = Singleton.GetInstance()._useEffects;
		Singleton.GetInstance()._cursorManager.UseCustomCursor(this._customCursor);
		this.SaveData();
	}

	/// <summary>
	/// Runs after the fullscreen state has been toggled from outside these settings. It reverts
	/// modes the lock flags forbid, and also reverts a small window on a large display in either
	/// direction. Otherwise it accepts the new mode and saves it.
	/// </summary>
	public void UpdateFullscreen()
	{
		if (this._windowOnly && Screen.fullScreen)
		{
			Debug.Log("[ALT ENTER] Cannot enter fullscreen mode. Reverting back to windowed.");
			Screen.SetResolution((int)this._windowedWidth, (int)this._windowedHeight, false);
			Screen.fullScreen = false;
			this.PromptMessage("NotSupportFScreen");
		}
		else if (this._fullscreenOnly && !Screen.fullScreen)
		{
			Debug.Log("[ALT ENTER] Cannot enter windowed mode. Reverting back to fullscreen.");
			Screen.SetResolution((int)this._originalScreenWidth, (int)this._originalScreenHeight, true);
			Screen.fullScreen = true;
			this.PromptMessage("NotSupportWindow");
		}
		else if ((this._windowedWidth <= 800f || this._windowedHeight <= 600f) && this._originalScreenWidth >= 1024f && this._originalScreenHeight >= 768f)
		{
			Debug.Log("ALT ENTER CANCLED 1024x768");
			if (Screen.fullScreen)
			{
				Screen.SetResolution((int)this._windowedWidth, (int)this._windowedHeight, false);
				Screen.fullScreen = false;
				this.PromptMessage("CantUseFullScreen");
			}
			else
			{
				Screen.SetResolution((int)this._originalScreenWidth, (int)this._originalScreenHeight, true);
				Screen.fullScreen = true;
				this.PromptMessage("CantUseWindowed");
			}
		}
		else
		{
			Debug.Log(string.Concat(new object[]
			{
				"ALT ENTER SUCCESS Windowed res : ",
				this._windowedWidth,
				"x",
				this._windowedHeight,
				" Fullscreen res : ",
				this._originalScreenWidth,
				"x",
				this._originalScreenHeight
			}));
			this._fullscreen = Screen.fullScreen;
			Singleton.GetInstance()._fullscreen = this._fullscreen;
			this.SaveData();
		}
	}

	private void PromptMessage(string msgID)
	{
		// Shows the prompt only once the Singleton exists and an input layer is active. The window
		// is created once and then reused.
		if (Singleton.IsInitialized() && Singleton.GetInstance()._inputManager != null && Singleton.GetInstance()._inputManager.GetLayerCount() > 0)
		{
			if (Singleton.GetInstance()._promptWindow == null)
			{
				PromptWindow promptWindow = new PromptWindow();
				promptWindow.Initialize();
				Singleton.GetInstance()._promptWindow = promptWindow;
			}
			Singleton.GetInstance()._promptWindow.SetString(string.Empty, msgID, "OK", true);
			Singleton.GetInstance()._promptWindow._repeatName = true;
		}
	}
}
