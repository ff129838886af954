/*
 * Scrolls one fixed block of credits text upward over a static background, then returns to the
 * main menu. Start adds an entering Transition, starts looping music, builds the background and
 * places the text below the screen. Each Update steps a NumericProcess and moves the text to its
 * current value as y. End adds a leaving Transition to "mainmenu" and is reached either by a skip
 * key or by the process finishing. Updates do nothing while the shared singleton reports a
 * transition.
 */
using UnityEngine;

class Credits : MonoBehaviour {

	GameObject _backgroundGroup;
	Text _credits;
	NumericProcess _numericProcess;

	// Use this for initialization
	void Start () {
		Transition t = gameObject.AddComponent <Transition> ( );
		t.Initialize (true);

		Singleton.GetInstance()._soundManagerGameobject.PlayBGM("audio/music/cinematic", true);

		_backgroundGroup = new GameObject();
		_backgroundGroup.name = "CREDITS";

		CreateBackground();

		_credits = new Text();
		_credits.NormalText("credits",gameObject, "FontChizz28", TextWrapMode.NONE, 100);
		_credits.SetText(GetCreditsText(), Color.white);
		// The text starts at y -750 on the layer just above the background, so the first scroll
		// step moves it up from there.
		_credits.SetPosition(512,-750, ConsVariable.UILayerNumer + 1);

		// The scroll runs from y -720 to 1500, and GetCurrentValue supplies the text's y on every
		// frame.
		_numericProcess = new NumericProcess(-720, 1500, 60);

	}

	string GetCreditsText( )
	{
		return "CREDITS" +

		"\n\nCREATIVE LEAD\n" + "Sam Tolliver" +

		"\n\nDESIGN LEAD\n" + "Nora Kell Whitby" +

		"\n\nDESIGN\n" + "Owen Marsh" + "\n" + "Sam Tolliver" + 

		"\n\nART LEAD\n" + "Iris Calder" + 

		"\n\nART\n" + "Lena Foster" + "\n" + "Mira Holt" + "\n" + "Tess Amber Lin" + "\n" + "Paul Renner " +  

		"\n\nENGINEERING LEAD\n" + "Greg Talbot" +

		"\n\nENGINEERING\n" + "Victor B. Hallam" + "\n" + "Ruth Ellery" + "\n" + "Dean Morrow" +

		"\n\nQA\n" + "Alice Brandt" +

		"\n\nMUSIC\n" + "Felix Norr" +

		"\n\nPRODUCER\n" + "Clara Josephine T. Wren" +

		"\n\nSPECIAL THANKS\n" + "Hugo Pellam" + "\n" + "Ada Quill" + "\n" + "Simon Ketter" + "\n" +
		"Rafe Odell" + "\n" + "Ivan Stroud" + "\n" + "Leo Fairweather" + "\n" + "Gwen Maris Ostrow";
	}

	void CreateBackground()
	{
		Sprite bg = new Sprite();
		bg.InitSprite("background", "Images/Credits/credits_bg");
		bg.SetPosition(0,0,1024, 1024);
		bg.SetZPosition(ConsVariable.UILayerNumer);
	}

	void OnDisable(){
		Singleton.GetInstance().SinglesReset();
	}

	// Update is called once per frame
	void Update () {

		if (Singleton.GetInstance()._transitioning){ return; }

		//controls ( skip )
		if (Input.GetKeyUp(KeyCode.Return) ||
		    Input.GetKeyUp(KeyCode.Escape)||
		    Input.GetKeyUp(KeyCode.Space)){

			End();
		}

		// Once the process reports finished, End runs in place of any further movement.
		if (!_numericProcess.IsFinished()){
			_numericProcess.Update();
			_credits.SetPosition(512,_numericProcess.GetCurrentValue());
		}
		else {
			End();
		}
	}

	void End(){
		Transition t = gameObject.AddComponent <Transition> ( );
		t.Initialize (false,"mainmenu");
	}

}
