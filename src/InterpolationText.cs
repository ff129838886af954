/*
 * Moves one or more GUIText elements from a start to an end pixel offset over a set time. It fades
 * their alpha in and out over chosen fractions of that time, and can call a named method on a
 * registered object when the move ends. A caller starts a move with Initialize or ReInitialize,
 * may add secondary and third groups with their own x offsets, and may register a callback with
 * SetCallback. Update then advances the elapsed time each frame until the fraction reaches 1.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class InterpolationText : MonoBehaviour
{
	void Start()
	{
		useGUILayout = false;
	}
	/// <summary>
	/// Pixel distance, on each axis, between a group's first element and its later elements.
	/// </summary>
	public float _textOffset = 1;
	
	private object _parent;
	private string _callback;
	private object[] _param;

	private GUIText text;
	private Vector2 startpt;
	private Vector2 endpt;
	private Vector2 currentPosition;
	
	private float totaltime = 1.0f;
	private float polled; // total time passed
	public bool _update;

	public bool toCenter = false;
	
	//Table text
	List<GUIText> textlist = new List<GUIText>();
	
	// fading property
	public float fadeInAt;		// both fadeInAt & fadeInAtTill < 1 & > 0
	public float fadeInAtTill;	// fade in haapens b/w this two values (as fraction of the total time)
	public float fadeOutAt = 1;
	public float fadeOutAtTill = 1;
	
	/// <summary>
	/// Restarts timing and path but keeps the texts, groups and callback already set.
	/// </summary>
	public void ReInitialize(Vector2 start, Vector2 end, float time)
	{
		polled = 0.0f;
		_update = true;
		totaltime = time;
		startpt = start;
		endpt = end;
	}
	
	public void Initialize(Vector2 start, Vector2 end, float time, GUIText p)
	{
		polled = 0.0f;
		_update = true;
		totaltime = time;
		startpt = start;
		endpt = end;
		text = p;
	}
	
	/// <summary>
	/// The caller's list is kept by reference, not copied, so the Clear in OnDestroy empties that
	/// same list.
	/// </summary>
	public void Initialize(Vector2 start, Vector2 end, float time, List<GUIText> p)
	{
		polled = 0.0f;
		_update = true;
		totaltime = time;
		startpt = start;
		endpt = end;
		textlist = p;
	}
	
	/// <summary>
	/// SetCallback sets this when the same parent registers again; ProcessCallBack reads it to keep
	/// that parent and then resets it.
	/// </summary>
	bool reused = false;
	float secondaryXOffset = 0;
	List<GUIText> secondaryText = new List<GUIText>();
	/// <summary>
	/// Each call adds to the group but replaces the group's x offset, so the last call's offset
	/// applies to all of its texts.
	/// </summary>
	public void AddSecondaryText(GUIText gtext, float toffset = 0)
	{
		secondaryText.Add(gtext);
		secondaryXOffset = toffset;
	}

	public void AddSecondaryText(List<GUIText> lgtext, float toffset = 0)
	{
		foreach(GUIText gtext in lgtext) 
		{
			secondaryText.Add(gtext);
		}
		
		secondaryXOffset = toffset;
	}
	
	float thirdXOffset = 0;
	List<GUIText> thirdText = new List<GUIText>();
	public void AddThirdText(GUIText gtext, float toffset = 0)
	{
		thirdText.Add(gtext);
		thirdXOffset = toffset;
	}

	public void AddThirdText(List<GUIText> lgtext, float toffset = 0)
	{
		foreach(GUIText gtext in lgtext) 
		{
			thirdText.Add(gtext);
		}

		thirdXOffset = toffset;
	}
	
	// complete the movement
	public void Skip()
	{
		// Only an active move can be skipped. Setting polled to totaltime makes the next Update
		// reach fraction 1, place the texts at the end and run the callback.
		if(!_update)
		{
			return;
		}
		
		polled = totaltime;
	}
	
	void Update()
	{
		if(!_update)
		{
			return;
		}
		
		polled = polled + Time.deltaTime;
		
		// polled keeps growing, so the fraction is capped at 1 below and the move stops there.
		float fraction = polled / totaltime;
		if(fraction>=1.0f) 
		{
			_update = false;
			fraction = 1.0f;
			
			// The callback runs before this frame's fade and positions are applied. Those steps
			// use whatever start and end points the callback leaves, for example the new end point
			// if it calls ReInitialize.
			ProcessCallBack();
		}
		
		// Alpha rises linearly from 0 to 0.5 over this window: fadeInAt 0.1, fadeInAtTill 0.3 and
		// fraction 0.2 give 0.1/0.2*0.5 = 0.25. With both left at 0 the window is empty and no
		// fade-in happens.
		if(fraction>fadeInAt && fraction<fadeInAtTill) // fading start
		{
			float timeDif = fadeInAtTill - fadeInAt;
			float polled1 = fraction - fadeInAt;
			float alpha = polled1/timeDif;
			alpha = alpha * 0.5f;
			
			if(text!=null)
				text.material.color = Utils.changeColor(text.material.color, text.material.color.r, text.material.color.g, text.material.color.b, alpha); 
			
			foreach(GUIText gtext in textlist) 
			{
				gtext.material.color = Utils.changeColor(gtext.material.color, gtext.material.color.r, gtext.material.color.g, gtext.material.color.b, alpha); 
			}
			
			foreach(GUIText gtext in secondaryText) 
			{
				gtext.material.color = Utils.changeColor(gtext.material.color, gtext.material.color.r, gtext.material.color.g, gtext.material.color.b, alpha); 
			}

			foreach(GUIText gtext in thirdText) 
			{
				gtext.material.color = Utils.changeColor(gtext.material.color, gtext.material.color.r, gtext.material.color.g, gtext.material.color.b, alpha); 
			}
		}
		
		// Alpha falls from 0.5 to 0. Because the fraction never exceeds 1, the default values of 1
		// and 1 never fade out.
		if(fraction>fadeOutAt && fraction<=fadeOutAtTill) // fading out
		{
			float timeDif = fadeOutAtTill - fadeOutAt;
			float polled1 = fraction - fadeOutAt;
			float alpha = polled1/timeDif;
			alpha = alpha * 0.5f;
			alpha = 0.5f - alpha;
			
			if(text!=null)
				text.material.color = Utils.changeColor(text.material.color, text.material.color.r, text.material.color.g, text.material.color.b, alpha); 

			foreach(GUIText gtext in textlist) 
			{
				gtext.material.color = Utils.changeColor(gtext.material.color, gtext.material.color.r, gtext.material.color.g, gtext.material.color.b, alpha); 
			}
			
			foreach(GUIText gtext in secondaryText) 
			{
				gtext.material.color = Utils.changeColor(gtext.material.color, gtext.material.color.r, gtext.material.color.g, gtext.material.color.b, alpha); 
			}
			
			foreach(GUIText gtext in thirdText) 
			{
				gtext.material.color = Utils.changeColor(gtext.material.color, gtext.material.color.r, gtext.material.color.g, gtext.material.color.b, alpha); 
			}
		}
		
		currentPosition = Vector2.Lerp(startpt, endpt, fraction);
		
		if(text!=null)
			text.pixelOffset = currentPosition;
		
		// Saved so the third group is offset from the interpolated point, not from the point
		// already shifted by secondaryXOffset.
		float orgXPos = currentPosition.x;  
		// for table text
		for (int j=0; j < textlist.Count; j++)
		{
			// With _textOffset 1, elements 1, 2 and 3 sit at (-1,-1), (+1,-1) and (-1,+1). From
			// element 4 on, y is +1 and x alternates +1, -1.
			if (j == 0)
			{
				textlist[j].pixelOffset = currentPosition;
			}
			else
			{
				float m = 1;
				if (j%2 == 1)
				{
					m = -1;
				}
				
				float n = 1;
				if (j<3)
				{
					n = -1;
				}
				
				textlist[j].pixelOffset = new Vector2(currentPosition.x+(m*_textOffset), currentPosition.y + (n*_textOffset));
			}
		}
		
		currentPosition.x = currentPosition.x + secondaryXOffset;
		
		// for secondary text
		for (int j=0; j < secondaryText.Count; j++)
		{
			if (j == 0)
			{
				secondaryText[j].pixelOffset = currentPosition;
			}
			else
			{
				float m = 1;
				if (j%2 == 1)
				{
					m = -1;
				}
				
				float n = 1;
				if (j<3)
				{
					n = -1;
				}
				
				secondaryText[j].pixelOffset = new Vector2(currentPosition.x+(m*_textOffset), currentPosition.y + (n*_textOffset));
			}
		}
		
		currentPosition.x=orgXPos+thirdXOffset;
		// for third text
		for (int j=0; j < thirdText.Count; j++)
		{
			
			if (j == 0)
			{
				thirdText[j].pixelOffset = currentPosition;
			}
			else
			{
				float m = 1;
				if (j%2 == 1)
				{
					m = -1;
				}
				
				float n = 1;
				if (j<3)
				{
					n = -1;
				}
				
				thirdText[j].pixelOffset = new Vector2(currentPosition.x+(m*_textOffset), currentPosition.y + (n*_textOffset));
			}
		}
	}
	
	//This function calls the callback function in the class that has called this interpolation text
	public void ProcessCallBack()
	{
		if(_parent==null) 
			return;
		
		// GetMethod finds only a public method with this name. If none matches, nothing is called,
		// and the parent is still dropped below unless reused is set.
		MethodInfo info = _parent.GetType().GetMethod(_callback);
		// Remembered so that a callback which registers a different parent keeps that new parent
		// instead of having it cleared.
		object invokedParent = _parent;
		
		if(info != null)
		{
			info.Invoke(_parent, _param);
		}
		
		// If the callback registers again, the registered parent is kept. Otherwise it is
		// dropped, so the callback fires only once.
		if(!reused && _parent == invokedParent)
		{
			_parent=null;
		}
		
		reused = false;
	}
	
	//Function to store the callback function and its params
	public void SetCallback(object parent, string callbackfunction, object[] param)
	{
		// A repeat registration by the current parent sets reused, so the next ProcessCallBack
		// keeps it.
		if(_parent == parent) {
			reused = true;
		}
			
		_param=param;
		_parent=parent;
		_callback=callbackfunction;
	}
	
	public void OnDestroy()
	{
		textlist.Clear();
		secondaryText.Clear();
		thirdText.Clear();
		
		textlist = null;
		secondaryText = null;
		thirdText = null;
		
		_param = null;
		text = null;
		_parent = null;
	}
}
