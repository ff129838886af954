/*
 * Runs a cutscene's UI. It shows one or more string-table texts in turn, with skip, continue and
 * OK buttons, and leads to a next scene or a skip scene. Awake builds the buttons, shows the first
 * text and starts cinematic music. Update polls the mouse against the buttons, counts optional
 * per-text auto-continue times, and advances the delay timer that gates clicks on empty space.
 * StartFadeToNextScene either moves to the next text, replaying child animation steps, or after
 * the last text loads nextScene, with a screen and sound fade when fadeOutOnContinue is set.
 * StartFadeToSkipScene fades straight to skipScene. The fadeStarted flag lets each fade start only
 * once.
 */
using UnityEngine;
using System;

public class CutSceneUi : MonoBehaviour
{
	#region Fields
	
	public string skipScene;
	public string nextScene;
	public string textId;
	/// <summary>
	/// Text ids shown one per continue. When the list is empty, textId is shown on its own.
	/// </summary>
	public System.Collections.Generic.List<string> textList;
	//For Skippable Cutscene Mechanism
	public bool useSkipContinueButton = true;
	//For Continuation of Cutscene
	public System.Collections.Generic.List<Vector2> positions;
	public bool fadeOutOnContinue = true;
	public float continueTime = 1;
	public int textXPosition = 500;
	public int textYPosition = 90;
	public bool hideSkipButton;
	public bool loadAnimationSteps;
	/// <summary>
	/// Seconds per text index after which that text continues by itself. A value of 0 or a missing
	/// entry turns this off for that text.
	/// </summary>
	public System.Collections.Generic.List<float> autoContinueTimer;
		
	private Button skipButton;
	//For Skip Mechanic Cutscenes
	private Button continueButton;
	private Button okButton;
	private FadeTransition fadeTransition;
	private Text text;

	//For Tracking State of Cutscene if Skippable
	private int textIndex = 0;
	//For Timer until Cutscene Transitions to Next
	private NumericProcess transitionTimer;
	/// <summary>
	/// Seconds accumulated toward the current text's auto-continue time; it is reset to 0 each time
	/// it triggers a continue.
	/// </summary>
	private float polledTime = 0;
	private bool fadeStarted = false;

	#endregion
	
	#region Methods
	
	private void Awake()
	{
		PrepareButtons();
		fadeTransition = GetComponent<FadeTransition>();
		text = new Text();
		string textToLoad;
		if (textList.Count == 0)
			textToLoad = textId;
		else
			textToLoad = textList[textIndex];
		LoadText(textToLoad);

		//Load CutScene BGM, except for the longer-named Town3End cutscenes
		if (Application.loadedLevelName.Contains("Town3End")) {
			// Names containing Town3End that are longer than 8 characters keep the current music.
			// A name of exactly "Town3End" still starts the cinematic track.
			if (Application.loadedLevelName.Length <= 8)
				Singleton.GetInstance()._soundManagerGameobject.PlayBGM ("audio/music/cinematic",true);
		}
		else{
			Singleton.GetInstance()._soundManagerGameobject.PlayBGM ("audio/music/cinematic",true);
		}
		
	}
	
	private void PrepareButtons()
	{
		GameObject skipButtonObject = new GameObject();
		skipButtonObject.name = "skipButton";
		skipButton = new Button("cutscene_skip_", string.Empty, new Vector2(-5, 617), new Vector2(68, 138),
		                           (float)ConsVariable.UILayerNumer, skipButtonObject, "FontChizz38");
		skipButton.SetActionUponClick("StartFadeToSkipScene", this);

		//For Continuation of Cutscene
		GameObject continueButtonObject = new GameObject();
		continueButtonObject.name = "continueButton";

		continueButton = new Button("cutscene_next_", string.Empty, new Vector2(956, 617), new Vector2(68, 124),
		                           (float)ConsVariable.UILayerNumer, continueButtonObject, "FontChizz38");
		continueButton.SetActionUponClick("StartFadeToNextScene", this);

		//For Transition Delay
		transitionTimer = new NumericProcess(0, 1, continueTime);

		GameObject okButtonObject = new GameObject();
		okButtonObject.name = "okButton";

		okButton = new Button("OK", "OK", new Vector2(435, 710), new Vector2(160, 52),
		                           (float)ConsVariable.UILayerNumer, okButtonObject, "FontChizz38");
		okButton.SetActionUponClick("OkButtonAction", this);


		// Skip/continue mode shows the continue button and the skip button unless hideSkipButton
		// is set; otherwise only OK is shown.
		if(useSkipContinueButton){
			skipButton.SetVisible(!hideSkipButton);
			continueButton.SetVisible(true);
			okButton.SetVisible(false);
		}
		else{
			skipButton.SetVisible(false);
			continueButton.SetVisible(false);
			okButton.SetVisible(true);
		}

		// Starts the first step of the child animations along with the first text.
		playAnimations();
	}
	
	public void StartFadeToSkipScene()
	{
		// Prevents a second fade and a second scene load from repeated clicks, or from a skip
		// after a continue.
		if (fadeStarted) { return; }
		fadeStarted = true;
		//Disable Buttons once pressed
		skipButton.SetDisabled(true);
		continueButton.SetDisabled(true);

		fadeTransition.SetAfterFadeCallback(LoadSkipScene);
		fadeTransition.Activate();
		
		SoundFader t = gameObject.AddComponent <SoundFader> ( );
		t.Initialize (0.5f, Singleton.GetInstance()._BGMvolume, Singleton.GetInstance()._SFXvolume);
	}
	
	public void LoadSkipScene()
	{
		DestroyCutScene();

		Application.LoadLevel(skipScene);
	}
	
	public void StartFadeToNextScene()
	{
		// Once a fade has begun, the release of the click that began it and later clicks change
		// nothing.
		if (fadeStarted) { return; }
		//Advance index to get next text
		if(textIndex < textList.Count - 1){
			textIndex++;

			string textToLoad = textList[textIndex];
			LoadText(textToLoad);
			playAnimations();
			// Each new text restarts the empty-space click delay.
			transitionTimer.Reset(continueTime);
			return;
		}

		//If end of Cutscene enable fade out
		if(fadeOutOnContinue){
			fadeStarted = true;
			
			//Disable Buttons once pressed
			skipButton.SetDisabled(true);
			continueButton.SetDisabled(true);
			
			fadeTransition.SetAfterFadeCallback(LoadNextScene);
			fadeTransition.Activate();
			
			SoundFader t = gameObject.AddComponent <SoundFader> ( );
			t.Initialize (0.5f, Singleton.GetInstance()._BGMvolume, Singleton.GetInstance()._SFXvolume);
		}
		else
		{
			// Without a fade, the buttons are hidden and the level loads at once.
			skipButton.SetVisible(false);
			continueButton.SetVisible(false);
			LoadNextScene();
		}
	}

	private void playAnimations(){
		if(!loadAnimationSteps){
			return;
		}

		// Expects a child named AnimatedObjects under the parent. Each handler found beneath it
		// issues its next step.
		CutSceneAnimationHandler[] animatedItemsList = transform.parent.FindChild("AnimatedObjects").gameObject.GetComponentsInChildren<CutSceneAnimationHandler>();
		//starts the animation
		foreach (CutSceneAnimationHandler obj in animatedItemsList)
		{
			obj.PlayAnimation();
		}
	}

	//For Ok Button
	public void OkButtonAction(){
		// Runs the normal continue path first, then ends the survey and quits the application.
		StartFadeToNextScene();
		skipButton.SetVisible(false);
		continueButton.SetVisible(false);
		Singleton.GetInstance().EndSurvey();
		Application.Quit();
	}
	
	private void LoadNextScene()
	{
		// CreditsAnimated reads this flag: when it is set, every animation batch joins the
		// rotation, not only START.
		Singleton.GetInstance()._isEndCredits = true;
		DestroyCutScene();

		Application.LoadLevel(nextScene);		
	}

	//Loading Text for Continuation ( Allows Multiple Text )
	private void LoadText(string textID)
	{
		string convertedText = Singleton.GetInstance()._stringManager.GetStringFromTable(textID);
		float x = textXPosition;
		float y = textYPosition;

		if (positions.Count > textIndex) //only when a position was set for this text
		{
			Vector2 current = positions[textIndex];

			// A (0,0) entry counts as unset.
			if (current.x != 0 || current.y != 0)
			{
				x = positions[textIndex].x;
				y = positions[textIndex].y;
			}
		}
		text.NormalText(convertedText, gameObject,"FontChizz26",TextWrapMode.NEWLINE, 874);
		text.SetTextWithResize(convertedText);
		
		// The text is drawn offset by +10, -15 from the chosen point at z 200. For example, the
		// defaults 500, 90 place it at 510, 75.
		text.SetPosition(x + 10, y - 15, 200);
		text.SetVisible(true);
		text.SetColor(Color.white);
	}

	void Update(){
		this.UpdateButtons();

		//For autoContinueTimer
		if(textIndex < autoContinueTimer.Count && autoContinueTimer[textIndex] > 0){
			polledTime+= Time.deltaTime;

			if(polledTime >= autoContinueTimer[textIndex]){
				StartFadeToNextScene();
				polledTime = 0;
			}

		}
		
		//For Continuation ( Allows Intervals form Click)
		if (!useSkipContinueButton){
			return;
		}
		if (transitionTimer.IsFinished()) { return; }
		
		transitionTimer.Update();
	}

	private void UpdateButtons(){
		Vector2 mousePosition = Input.mousePosition;
		bool noButtonHovered = true;

		// Each button's MouseMove result marks hovering; a release with no button hovered counts
		// as a click on empty space.
		if (skipButton.MouseMove(mousePosition.x, mousePosition.y))
		{
			noButtonHovered = false;
		}
		
		if (continueButton.MouseMove(mousePosition.x, mousePosition.y))
		{
			noButtonHovered = false;
		}
		
		if (okButton.MouseMove(mousePosition.x, mousePosition.y))
		{
			noButtonHovered = false;
		}
		
		// Release is checked before press, so a frame that reports both sends only MouseUp.
		if(Input.GetButtonUp("Fire1"))
		{
			skipButton.MouseUp(mousePosition.x, mousePosition.y);
			continueButton.MouseUp(mousePosition.x, mousePosition.y);
			okButton.MouseUp(mousePosition.x, mousePosition.y);
		}
		else if(Input.GetButtonDown("Fire1"))
		{
			skipButton.MouseDown(mousePosition.x, mousePosition.y);
			continueButton.MouseDown(mousePosition.x, mousePosition.y);
			okButton.MouseDown(mousePosition.x, mousePosition.y);
		}

		//Clicking anywhere else continues once the delay is over
		if (noButtonHovered && Input.GetMouseButtonUp(0) && useSkipContinueButton && transitionTimer.IsFinished())
		{
			StartFadeToNextScene();
		}
	}
	
	private void DestroyCutScene()
	{
		if (textList != null)
			textList.Clear();
		if (positions != null)
			positions.Clear();
		if (autoContinueTimer != null)
			autoContinueTimer.Clear();
		if (skipButton != null)
			skipButton.DestroySprites();
		if (continueButton != null)
			continueButton.DestroySprites();
		if (okButton != null)
			okButton.DestroySprites();
		if (text != null)
			text.DestroyText();

		// Forces a collection and unloads assets that are no longer referenced, after the lists
		// and sprites have been dropped and before the level load.
		GC.Collect();
		Resources.UnloadUnusedAssets();
	}
	
	#endregion
}
