/*
 * Shows a popup image that scales in, then hides itself when a countdown timer ends, and can
 * optionally open a level recap. The image's position and size come from the first XML rectangle
 * whose name contains the popup name; without one, the image sits at screen centre. Initialize
 * must run before ShowPopUp, because it builds the sprite, the scale component and the timer.
 * ChangeSprite swaps the texture and resets the scale and the timer, leaving the popup hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class Popup  {
	
	private Sprite _image;
	private InterpolatedScale _iscale;
	private GameObject _timer;
	
	private int _endZombieCount;
	private int _endResult;
	private bool _showRecap;
	public bool _active = false;
	
	public void Initialize(string name){
		//Load from xml
		List<XmlNode> rectlist = XMLParser.ParseXMLByElementName("Images/Popups/popups","Canvas","Rectangle");
		
		XMLNodeDetails det = null;
		foreach(XmlNode node in rectlist){
			XMLNodeDetails detail = XMLParser.GetNodeDetails(node);
			// The match is a substring test, so the first rectangle whose name contains the given
			// text wins.
			if (detail._name.Contains(name)){
				det = detail;
				break;
			}
		}
		
		GameObject obj = new GameObject();
		obj.name = "PopupObj";
		
		_image = new Sprite();
		_image.InitSprite("popup-"+name, "Images/Popups/"+name, null);
		
		if (det == null){
			Debug.Log("det is NULL");
			_image.SetPosition(ConsVariable.SCREEN_WIDTH /2, ConsVariable.SCREEN_HEIGHT/2, true,true);
		}
		else{
			//Set position
			_image.SetPosition(det._x,det._y,det._width,det._height);
		}
		
		//Z position so it draws front
		_image.SetZPosition(ConsVariable.UILayerNumer);
		//Set parent so that it fades/translates nicely
		_image.SetParentTransform(obj);
		
		
		
		//Configure scale
		_iscale = null;
		// The scale component sits on the sprite's parent object, so the scale applies to the
		// whole popup.
		_iscale = obj.AddComponent<InterpolatedScale>();
	
		ResetInterpolatedScale();
		
		//Set false
		_image.SetVisible(false);
		
		CreateTimer();
	}
	
	private void ResetInterpolatedScale(){

		Vector2 s1 = new Vector2(0.5f,0.5f);
		Vector2 s2 = new Vector2(1f,1f);
		// Scales from half size to full size over half a second.
		_iscale.Initialize(s1,s2,.5f,_image);
		
	}
	
	private void CreateTimer(){
		if (_timer == null){
			
			_timer = new GameObject();
			_timer.name = "timerPopup";
		}
		
		// Each call reuses the existing timer object but adds another Countdowntimer to it. That
		// timer is set to call HidePopup by name on this popup after ConsVariable.PopupTime.
		Countdowntimer _ctimer=_timer.AddComponent<Countdowntimer>();
		_ctimer.Initialize(ConsVariable.PopupTime, "HidePopup",_timer,this,null);
	}
	
	public void ShowPopUp(){
		_iscale.WillPlay(true);
		_image.SetVisible(true);
		
		if (_timer == null){
			CreateTimer();
		}
		//Timer
		
		Countdowntimer _ctimer=_timer.GetComponent<Countdowntimer>();
		_ctimer.StartTimer();
		
		_active = true;
	}
	
	//Callback
	public void HidePopup(){
		_image.SetVisible(false);
		_active = false;
		
		// SetEndData must run before the timer ends for the recap to open with the final count and
		// result.
		if (_showRecap){
			Singleton.GetInstance()._uiManager.CreateLevelRecap(_endZombieCount,_endResult);
		}
	}
	
	public void SetEndData (int zombieCount, int endresult,bool needrecap=false){
		_showRecap = needrecap;
		_endZombieCount = zombieCount;
		_endResult = endresult;
	}
	
	
	public void ChangeSprite( string name){
		//Load from xml
		List<XmlNode> rectlist = XMLParser.ParseXMLByElementName("Images/Popups/popups","Canvas","Rectangle");
		
		XMLNodeDetails det = null;
		foreach(XmlNode node in rectlist){
			XMLNodeDetails detail = XMLParser.GetNodeDetails(node);
			if (detail._name.Contains(name)){
				det = detail;
				break;
			}
		}
		
		// If no rectangle matches, the method returns with nothing changed.
		if (det == null){return;}
		
		// The texture path uses the file name from the XML entry, not the name passed in.
		_image.ChangeTexture( Singleton.GetInstance()._textureManager.GetTexture("Images/Popups/"+det._filename));
		_image.SetPosition(det._x,det._y,det._width,det._height);
		
		ResetInterpolatedScale();
		CreateTimer();
		_image.SetVisible(false);
		
	}
}
