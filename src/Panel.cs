/*
 * A two-state selectable panel made of two stacked sprites, textures panel for OFF and panel2 for
 * ON, at one position, with a text label and a hover scale tween for each sprite. SetState shows
 * the OFF or ON sprite and selects its tween; HOVER keeps the current sprite and plays that tween.
 * The mouse handlers hit-test the visible sprite. Pressing an unselected panel turns it on and
 * calls a method on a parent object, found by name through reflection; pressing a panel that is
 * already on leaves it on. When the pointer leaves, the panel returns to ON or OFF according to
 * its stored value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class Panel
{
	private List<Sprite2D> _buttonSprites;

	private string _callbackFunction;

	private object _parent;

	private Sprite2D _activeSprite;

	private checkButtonState _currentState;

	public Text _buttonText;

	public string _textString;

	private List<InterpolatedScale> _isScaleList;

	private InterpolatedScale iscale;

	public int _index = -1;

	private object[] _parameters;

	private bool _hasCallback;

	private bool _value;

	public Panel(string name, string text, Vector2 pos, Vector2 size, float layerNumber, GameObject buttonGroup)
	{
		this._buttonSprites = new List<Sprite2D>();
		this._buttonText = new Text();
		// Example: name "panel_3" gives index 3. int.Parse throws if the second part is not a
		// number.
		string[] array = name.Split(new char[]
		{
			'_'
		});
		if (array.Length >= 2)
		{
			this._index = int.Parse(array[1]);
		}
		for (int i = 0; i < 2; i++)
		{
			string text2 = "Images/LevelDetails/ProfileWindow/panel";
			if (i == 1)
			{
				text2 += "2";
			}
			Sprite2D sprite2D = new Sprite2D();
			sprite2D.InitSprite(name + "-" + i, text2);
			sprite2D.SetPosition(pos.x, pos.y, false, true);
			sprite2D.SetZPosition(layerNumber);
			sprite2D.AddBoundingBoxBasedTexture();
			sprite2D.GetGameObject().transform.parent = buttonGroup.transform;
			this._buttonSprites.Add(sprite2D);
		}
		// Order matters: SetState indexes _isScaleList, and SetText takes its position from the
		// sprites.
		this.AddInterPolatedScale(buttonGroup);
		this.SetState(checkButtonState.OFF);
		this.SetText(text, buttonGroup);
	}

	public void AddInterPolatedScale(GameObject obj)
	{
		// Each sprite gets its own tween, growing from 1 to ButtonGrowth over 0.2.
		Vector2 initScale = new Vector2(1f, 1f);
		Vector2 finalScale = new Vector2(ConsVariable.ButtonGrowthX, ConsVariable.ButtonGrowthY);
		this.iscale = null;
		this._isScaleList = new List<InterpolatedScale>();
		for (int i = 0; i < this._buttonSprites.Count; i++)
		{
			InterpolatedScale interpolatedScale = obj.AddComponent<InterpolatedScale>();
			interpolatedScale.Initialize(initScale, finalScale, 0.2f, this._buttonSprites[i]);
			this._isScaleList.Add(interpolatedScale);
		}
	}

	public void SetText(string ID, GameObject parentObject)
	{
		if (this._buttonSprites.Count > 0)
		{
			// Text comes from the string table and is placed at the last sprite's centre, with y
			// flipped by SCREEN_HEIGHT and a 0.01 z offset.
			this._buttonText.TextWithOutline(Singleton.GetInstance()._stringManager.GetStringFromTable(ID), parentObject, "FontChizz28", TextWrapMode.NONE, 100, 1f);
			this._buttonText.SetColor(ConsVariable.darkbrown, ConsVariable.darkyellow);
			Vector2 position = this._buttonSprites[this._buttonSprites.Count - 1].GetPosition(true);
			Vector3 localPosition = this._buttonSprites[this._buttonSprites.Count - 1].GetGameObject().transform.localPosition;
			this._buttonText.SetPosition(position.x, ConsVariable.SCREEN_HEIGHT - position.y, localPosition.z + 0.01f);
			this._textString = Singleton.GetInstance()._stringManager.GetStringFromTable(ID);
		}
	}

	/// <summary>
	/// Sets literal text with no table lookup, and keeps the current position.
	/// </summary>
	public void SetText(string text)
	{
		this._buttonText.SetText(text);
		this._textString = text;
	}

	public void SetState(checkButtonState state)
	{
		this._currentState = state;
		// Relies on OFF and ON being 0 and 1 and coming before HOVER, because the state indexes
		// the two-item sprite and tween lists.
		if (this._currentState < checkButtonState.HOVER)
		{
			foreach (Sprite2D sprite2D in this._buttonSprites)
			{
				sprite2D.SetVisible(false);
			}
			this._buttonSprites[(int)state].SetVisible(true);
			this._activeSprite = this._buttonSprites[(int)state];
			this._value = (this._currentState == checkButtonState.ON);
			this.iscale = this._isScaleList[(int)state];
		}
		if (this.iscale != null)
		{
			// HOVER plays the selected tween; OFF or ON stops it.
			this.iscale.WillPlay(state == checkButtonState.HOVER);
		}
	}

	/// <summary>
	/// cback must name a public method on parent. A null param means the method is called with no
	/// arguments.
	/// </summary>
	public void SetActionUponClick(string cback, object parent, object[] param = null)
	{
		this._callbackFunction = cback;
		this._parent = parent;
		this._parameters = param;
		this._hasCallback = true;
	}

	public bool MouseDown(float x, float y)
	{
		bool flag = this._activeSprite.HitTest(x, y);
		if (flag)
		{
			// Only an OFF panel toggles, so clicking an ON panel never turns it off.
			if (!this._value)
			{
				this.Toggle();
			}
			this.SetState(checkButtonState.HOVER);
		}
		return flag;
	}

	public bool MouseMove(float x, float y)
	{
		bool flag = this._activeSprite.HitTest(x, y);
		if (flag)
		{
			this.SetState(checkButtonState.HOVER);
		}
		// Leaving while hovered restores the visual state from _value.
		if (!flag && this._currentState == checkButtonState.HOVER)
		{
			if (this._value)
			{
				this.SetState(checkButtonState.ON);
			}
			else
			{
				this.SetState(checkButtonState.OFF);
			}
		}
		return flag;
	}

	public bool MouseUp(float x, float y)
	{
		bool flag = this._activeSprite.HitTest(x, y);
		if (!flag && this._currentState == checkButtonState.HOVER)
		{
			if (this._value)
			{
				this.SetState(checkButtonState.ON);
			}
			else
			{
				this.SetState(checkButtonState.OFF);
			}
		}
		else if (flag)
		{
			this.SetState(checkButtonState.HOVER);
		}
		return flag;
	}

	public void Toggle()
	{
		// Turning off does not invoke the callback; only turning on does.
		if (this._value)
		{
			this.SetState(checkButtonState.OFF);
		}
		else
		{
			this.SetState(checkButtonState.ON);
			this.InvokeCallback();
		}
	}

	public void InvokeCallback()
	{
		if (!this._hasCallback)
		{
			return;
		}
		Singleton.GetInstance().PlaySFX("click", false);
		// A name that matches no public method is ignored, although the click sound has already
		// played.
		MethodInfo method = this._parent.GetType().GetMethod(this._callbackFunction);
		if (method != null)
		{
			method.Invoke(this._parent, this._parameters);
		}
	}

	public void SetTextColor(Color color)
	{
		this._buttonText.SetColor(color);
	}

	public bool GetValue()
	{
		return this._value;
	}

	public void SetPosition(float x, float y, bool center = false)
	{
		foreach (Sprite2D sprite2D in this._buttonSprites)
		{
			sprite2D.SetPosition(x, y, center, true);
		}
		Vector2 initScale = new Vector2(1f, 1f);
		Vector2 finalScale = new Vector2(ConsVariable.ButtonGrowthX, ConsVariable.ButtonGrowthY);
		// After the sprites move, their tweens are initialized again with the same scale range.
		for (int i = 0; i < this._isScaleList.Count; i++)
		{
			this._isScaleList[i].Initialize(initScale, finalScale, 0.2f, this._buttonSprites[i]);
		}
		if (this._buttonText != null)
		{
			Vector2 position = this._buttonSprites[this._buttonSprites.Count - 1].GetPosition(true);
			this._buttonText.SetPosition(position.x, ConsVariable.SCREEN_HEIGHT - position.y);
		}
	}

	public void MoveSetPosition(float x, float y, bool center = false)
	{
		// Unlike SetPosition, this passes false to Sprite2D.SetPosition and leaves the tweens as
		// they are.
		foreach (Sprite2D sprite2D in this._buttonSprites)
		{
			sprite2D.SetPosition(x, y, center, false);
		}
		if (this._buttonText != null)
		{
			Vector2 position = this._buttonSprites[this._buttonSprites.Count - 1].GetPosition(true);
			this._buttonText.SetPosition(position.x, ConsVariable.SCREEN_HEIGHT - position.y);
		}
	}

	public Vector2 GetBottomPosition()
	{
		// Gives a zero vector if there are no sprites.
		Vector2 result = new Vector2(0f, 0f);
		if (this._buttonSprites.Count > 0)
		{
			result = this._buttonSprites[0].GetBottomPosition(false);
		}
		return result;
	}

	public Vector2 GetPosition()
	{
		Vector2 result = new Vector2(0f, 0f);
		if (this._buttonSprites.Count > 0)
		{
			result = this._buttonSprites[0].GetPosition(true);
		}
		return result;
	}

	public void StopIScale()
	{
		if (this.iscale != null)
		{
			this.iscale.WillPlay(false);
		}
		// Stops every tween, not only the selected one.
		foreach (InterpolatedScale interpolatedScale in this._isScaleList)
		{
			interpolatedScale.WillPlay(false);
		}
	}
}
