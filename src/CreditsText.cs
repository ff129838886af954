/*
 * Shows credits entries read from the "Credits/credits" XML, one header with up to four names at a
 * time. Start builds the entry list and two Text objects and fills the first page. Update then
 * runs a state machine. When the display timer expires, the next page is chosen and a fade-out
 * starts. When the fade-out ends, the new text is loaded and fades in. When the fade-in ends, the
 * display timer restarts. After the last page of the last entry, the texts are destroyed and End
 * is called on the CreditsAnimated callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;


enum CreditsEntryState
{
	INITIALIZE,
	FADE_IN,
	DISPLAY,
	FADE_OUT,
	END
}

struct CreditsEntry
{
	public string header;
	public List<string> names;
}

public class CreditsText : MonoBehaviour 
{
	#region Static Consts
	const float TEXT_CENTERX = 500;
	const float TEXT_CENTERY = 450;
	const int MAX_ITEMS = 4;
	const float FADE_DURATION = 0.5f;
	const float ENTRY_DURATION = 4;
	const float HEADER_YPOS = 600;
	const float HEADER_YPOS_OFFSET = 25;
	const string FONT = "FontChizz50";
	#endregion

	#region Color

	Color fadeColor1 = ConsVariable.darkbrown;
	Color fadeColor2 = ConsVariable.darkyellow;

	#endregion
	// visuals
	Text _header;
	Text _text;

	// NumericProcess
	NumericProcess _textFadeOutTimer;
	NumericProcess _textFadeInTimer;
	CountdownTimerUtil _textDurationTimer;

	// Entries
	List<CreditsEntry> _entryList;
	int _currentEntryIndex;
	int _currentNameIndex;
	/// <summary>
	/// Starting in DISPLAY means the first page appears without a fade-in and waits one full
	/// display duration.
	/// </summary>
	CreditsEntryState _currentState = CreditsEntryState.DISPLAY;

	// Callback
	CreditsAnimated _callBackSource;

	// Use this for initialization
	void Start () 
	{
		_entryList = new List<CreditsEntry>();
		
		List<XmlNode> entryHeaderList = XMLParser.ParseXMLByElementName("Credits/credits", "Entry", "Header");
		
		foreach (XmlNode entryheader in entryHeaderList)
		{
			CreditsEntry entry = new CreditsEntry();
			// Each Header element supplies a title attribute, and each of its child nodes supplies
			// a name attribute.
			entry.header = entryheader.Attributes.GetNamedItem("title").Value;
			
			List<string> nameList = new List<string>();
			foreach (XmlNode nameNode in entryheader.ChildNodes)
			{
				nameList.Add(nameNode.Attributes.GetNamedItem("name").Value);
			}
			entry.names = nameList;
			
			_entryList.Add(entry);
		}

		_textFadeOutTimer = new NumericProcess(1, 0, FADE_DURATION);
		_textFadeInTimer = new NumericProcess(0, 1, FADE_DURATION);
		_textDurationTimer = new CountdownTimerUtil(ENTRY_DURATION);

		_header = new Text();
		_header.TextWithOutline(string.Empty, gameObject, FONT, TextWrapMode.NONE, 100, 1);
		_header.SetColor(fadeColor2, fadeColor1);
		_header.SetPosition(TEXT_CENTERX, HEADER_YPOS);

		_text = new Text();
		_text.NormalText(string.Empty, gameObject, FONT, TextWrapMode.NONE, 100);
		_text.SetColor(fadeColor1);
		_text.SetPosition(TEXT_CENTERX, TEXT_CENTERY);

		SetText();
	}

	// Update is called once per frame
	void Update () 
	{
		switch(_currentState)
		{
		case CreditsEntryState.DISPLAY:
			_textDurationTimer.Update();
			if (_textDurationTimer.HasElapsed()) { OnDisplayEnd(); }
			break;
		case CreditsEntryState.FADE_IN:
			_textFadeInTimer.Update();
			// Both colours take the same alpha so the header and the names fade together.
			fadeColor1.a = _textFadeInTimer.GetCurrentValue();
			fadeColor2.a = _textFadeInTimer.GetCurrentValue();
			_text.SetColor(fadeColor1);
			_header.SetColor(fadeColor2, fadeColor1);
			if (_textFadeInTimer.IsFinished()) { OnFadeInEnd(); }
			break;
		case CreditsEntryState.FADE_OUT:
			_textFadeOutTimer.Update();
			fadeColor1.a = _textFadeOutTimer.GetCurrentValue();
			fadeColor2.a = _textFadeOutTimer.GetCurrentValue();
			_text.SetColor(fadeColor1);
			_header.SetColor(fadeColor2, fadeColor1);
			if (_textFadeOutTimer.IsFinished()) { OnFadeOutEnd(); }
			break;
		}
	}

	void SetText()
	{
		CreditsEntry entry = _entryList[_currentEntryIndex];
		_header.SetText(entry.header);

		float yPos = TEXT_CENTERX;
		string names = string.Empty;

		// Takes a page of at most MAX_ITEMS names starting at _currentNameIndex. For example, with
		// 6 names, index 0 shows names 0 to 3 and index 4 shows names 4 and 5.
		for (int i = _currentNameIndex; i < _currentNameIndex + MAX_ITEMS; i ++)
		{
			if (entry.names.Count <= i){break;}
			names += entry.names[i] + "\n";
			yPos += HEADER_YPOS_OFFSET;
		}

		// The header y grows by HEADER_YPOS_OFFSET for each name on the page.
		_header.SetPosition(TEXT_CENTERX, yPos);
		_text.SetText(names);
	}

	void OnDisplayEnd()
	{
		_currentState = CreditsEntryState.FADE_OUT;
		_textFadeOutTimer.Reset(FADE_DURATION);

		// If more names remain in this entry, the next page of it is shown. For example, with 6
		// names: 0+4 < 6, so the index becomes 4; then 4+4 is not < 6, so the next entry follows,
		// or the end after the last entry.
		if (_currentNameIndex + MAX_ITEMS < _entryList[_currentEntryIndex].names.Count)
		{
			_currentNameIndex += MAX_ITEMS;
		}
		else if (_currentEntryIndex == _entryList.Count - 1)
		{
			// On the last page of the last entry, the state leaves FADE_OUT at once and the text
			// is removed without fading.
			_currentState = CreditsEntryState.END;
			End();
		}
		else
		{
			_currentEntryIndex ++;
			_currentNameIndex = 0;
		}
	}

	private void OnFadeInEnd()
	{
		_currentState = CreditsEntryState.DISPLAY;
		_textDurationTimer.Reset();
	}

	void OnFadeOutEnd()
	{
		// The new text is applied while fully faded out, and then it fades in.
		SetText();

		_currentState = CreditsEntryState.FADE_IN;
		_textFadeInTimer.Reset(FADE_DURATION);
	}

	void End()
	{
		// Disabling stops Update before it can touch the fields that are set to null below.
		enabled = false;
		_header.DestroyText();
		_text.DestroyText();
		_entryList.Clear();
		
		_header = null;
		_text = null;
		_textFadeOutTimer = null;
		_textFadeInTimer = null;
		_textDurationTimer = null;
		_entryList = null;
		// Sends the scene back to the main menu through CreditsAnimated.End.
		_callBackSource.End();
	}

	public void SetCallBack(CreditsAnimated parent){
		_callBackSource = parent;
	}
}
