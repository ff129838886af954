/*
 * Holds one minigame chosen by type and forwards setup, mouse input, per-frame updates and
 * teardown to it. Initialize must run before any other call, because every forwarding method
 * dereferences _currentObject.
 */
using UnityEngine;

internal class MicrogameBaseClass
{
	private Minigame _currentObject;

	public MicrogameBaseClass()
	{
	}

	/// <summary>
	/// Creates the minigame, then sets its parent before initializing it, because setup code such
	/// as MVoodoo's reads the parent.
	/// </summary>
	public void Initialize(int layer, GameObject mgLayer, DefaultBG parent, eMinigamesType type, CustomerDetails zombiedetails, int difficulty)
	{
		GetClass(type);
		_currentObject.SetParent(parent);
		_currentObject.Initialize(layer, mgLayer, zombiedetails, difficulty);
	}

	/// <summary>
	/// Maps each listed type to its minigame class; any other type leaves _currentObject as it was,
	/// which is null on a new instance.
	/// </summary>
	public void GetClass(eMinigamesType type)
	{
		switch (type)
		{
		case eMinigamesType.CASKET:
			_currentObject = new MCasket();
			break;
		case eMinigamesType.FORMALIN:
			_currentObject = new MFormalin();
			break;
		case eMinigamesType.SUITUP:
			_currentObject = new MSuitUp();
			break;
		case eMinigamesType.ZOMBIFIX:
			_currentObject = new MFixBody();
			break;
		case eMinigamesType.FACEFIX:
			_currentObject = new MRetouch();
			break;
		case eMinigamesType.MAKEUP2:
			_currentObject = new MMakeUp();
			break;
		case eMinigamesType.FEEDING:
			_currentObject = new MFeeding();
			break;
		case eMinigamesType.VOODOO:
			_currentObject = new MVoodoo();
			break;
		case eMinigamesType.PHOTO:
			_currentObject = new MPhoto();
			break;
		}
	}

	public Minigame GetCurrentObject()
	{
		return _currentObject;
	}

	public void MouseDown(float x, float y)
	{
		_currentObject.MouseDown(x, y);
	}

	public void MouseMove(float x, float y)
	{
		_currentObject.MouseMove(x, y);
	}

	public void MouseUp(float x, float y)
	{
		_currentObject.MouseUp(x, y);
	}

	public void Update()
	{
		_currentObject.Update();
	}

	public void AlwaysUpdate()
	{
		_currentObject.AlwaysUpdate();
	}

	public void DestroyMe()
	{
		_currentObject.DestroyMe();
	}
}
