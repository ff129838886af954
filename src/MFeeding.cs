/*
 * Runs a feeding minigame in which the player cycles left and right through food plates, one shown
 * at a time, while the parent's face shows the mood assigned to that plate. Initialize loads the
 * scene from XML, keeping only the zombie that matches the customer's name and as many plates as
 * the difficulty allows. It then randomly assigns SAD, NORMAL and HAPPY moods to the plates and
 * starts on a SAD one. LeftAction and RightAction move _currentFood with wraparound and call
 * DisplayFace, which updates visibility and the face. When a HAPPY plate is shown, Update fades in
 * the correct frame; SetParent must be called before Initialize.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Xml;
using UnityEngine;

class MFeeding : Minigame
{
	private static float FADEIN_TIME  = 0.5f; 

    DefaultBG _parent;
    /// <summary>
    /// Food plate sprites in XML order; _currentFood indexes this list, and _dishesHappiness holds
    /// the mood for the same index.
    /// </summary>
    List<Sprite> _foods = new List<Sprite>();
    /// <summary>
    /// Every sprite Initialize creates, food plates included.
    /// </summary>
    List<Sprite> _sprites = new List<Sprite>();
    int _currentFood = 0;
    List<eFaceStates> _dishesHappiness = new List<eFaceStates>();

	private Sprite _correctFrameSprite;

	private bool _correctFadingIn;
	private float _fadeInPolledTime;

    //VFX
    private AnimatedSprite _leftFlash;
    private AnimatedSprite _rightFlash;


    /// <summary>
    /// Difficulty 1 to 3; it indexes both the plate-count list and the mood table in Initialize, so
    /// other values fail there.
    /// </summary>
    int _difficulty = 1;


    public MFeeding()
    {

    }

/// <summary>
/// Initialize the minigame.
/// </summary>
/// <param name='layer'>
/// Layer to be drawn on.
/// </param>
/// <param name='mggroup'>
/// Mggroup to be set as the parent transform of all sprites.
/// </param>
   public void Initialize(int layer, GameObject mggroup, CustomerDetails zombiedetails, int difficulty)  //This difficulty determines how many corresponds to the amount of dish plate in the map
    {

        // The customer's name selects the zombie: nodes whose name contains "zombie" but not this
        // name in lowercase are skipped.
        string request = zombiedetails._name;



        _difficulty = difficulty;

        List<int> _dishCount = new List<int>();
        List<int> dishIndex = new List<int>();

        // Maximum plates per difficulty, read at difficulty - 1: 4, 6 or 8; food nodes beyond that
        // count are skipped.
        _dishCount.Add(4);
        _dishCount.Add(6);
        _dishCount.Add(8);


		List<Sprite> moodSprites = new List<Sprite> ();
		List<Rect> moodRect = new List<Rect> ();

		float rightarrowX = 0;
		float tablenodeY = 0;

        List<XmlNode> imgNodeList = XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/Micro/Feeding/feeding", "Canvas", "Rectangle");

        foreach (XmlNode node in imgNodeList)
        {

            XMLNodeDetails xmlnodedetails = XMLParser.GetNodeDetails(node);
            if (xmlnodedetails._name.Contains("zombie") && !xmlnodedetails._name.Contains(request.ToLower()))
                continue;

			if(xmlnodedetails._name.Contains("food") && _dishCount[_difficulty-1]<=_foods.Count)
				continue;

            if (xmlnodedetails._name.Contains("header_bubble"))
            {

                _parent.GetInstruction(eMinigamesType.FEEDING, new Rect(xmlnodedetails._x, xmlnodedetails._y, xmlnodedetails._width, xmlnodedetails._height));


            }
            else
            {



                Sprite sprite = new Sprite();
                sprite.InitSprite(xmlnodedetails._name, "Images/LevelDetails/Interior/Micro/Feeding/" + xmlnodedetails._filename, null);
                sprite.SetPosition(xmlnodedetails._x, xmlnodedetails._y, xmlnodedetails._width, xmlnodedetails._height);
                sprite.SetZPosition(layer * 0.001f);
                sprite.GetGameObject().transform.parent = mggroup.transform;

                layer++;
                _sprites.Add(sprite);

					// Plates start hidden with a NORMAL mood; dishIndex collects their indices 0,
					// 1, 2 and so on as the pool for the random mood draw.
					if (xmlnodedetails._name.Contains ("food")) {
						dishIndex.Add (dishIndex.Count);
						_dishesHappiness.Add (eFaceStates.NORMAL);
						_foods.Add (sprite);
						sprite.SetVisible (false);
					}


				// Mood sprites are hidden and handed, with their rectangles, to the parent's
				// CreateFaces.
				if (xmlnodedetails._name.Contains ("mood")) {

					moodSprites.Add (sprite);
					sprite.SetVisible (false);
					moodRect.Add (new Rect(xmlnodedetails._x,xmlnodedetails._y,xmlnodedetails._width,xmlnodedetails._height));
										
				}

				if (xmlnodedetails._name.Contains ("correct_frame")) {

					sprite.SetVisible (false);
					_correctFrameSprite = sprite;
					// The correct frame's x is the anchor for both flash effects.
					rightarrowX = xmlnodedetails._x;

				}


                if (xmlnodedetails._name.Contains("mg_table"))
                {

                    // The flashes are placed at the table's y minus 55.
                    tablenodeY = xmlnodedetails._y-55;
                }

                _parent._movement.AddSpriteToWindow(sprite);
            }
        }


        ////add flash effect

        _leftFlash = new AnimatedSprite("micro_left_flash", "Images/Effects/micro_left_flash", mggroup);
        // The left flash sits 30 to the right of the correct frame's x, and the right flash 30 to
        // its left.
        _leftFlash.SetPosition(rightarrowX + 30, tablenodeY, false);
        _leftFlash.SetVisible(false);
        _leftFlash._animatedSprite3D._allowPause = false; //<-- Made to play despite being paused by pause menu
        _leftFlash.SetCallBack("HideLeftFlash", this,null);

		_rightFlash  = new AnimatedSprite("micro_right_flash", "Images/Effects/micro_right_flash", mggroup);
		_rightFlash.SetPosition(rightarrowX - 30, tablenodeY, false);
        _rightFlash.SetVisible(false);
        _rightFlash._animatedSprite3D._allowPause = false; //<-- Made to play despite being paused by pause menu
        _rightFlash.SetCallBack("HideRightFlash", this, null);


        //Index <-- Difficulty level

        Dictionary<int, List<int>> _foodRandoMap = new Dictionary<int, List<int>>();
        _foodRandoMap.Add(1, new List<int>());
        _foodRandoMap.Add(2, new List<int>());
        _foodRandoMap.Add(3, new List<int>());
        _foodRandoMap[1].Add(1);
        _foodRandoMap[1].Add(2);
        _foodRandoMap[1].Add(1);


        _foodRandoMap[2].Add(2);
        _foodRandoMap[2].Add(3);
        _foodRandoMap[2].Add(1);


        _foodRandoMap[3].Add(3);
        _foodRandoMap[3].Add(4);
        _foodRandoMap[3].Add(1);

        List<eFaceStates> _statePriority = new List<eFaceStates>();
        _statePriority.Add(eFaceStates.SAD);
        _statePriority.Add(eFaceStates.NORMAL);
        _statePriority.Add(eFaceStates.HAPPY);

        // Draws plates from dishIndex without replacement, so no plate gets two moods, and plates
        // not drawn keep NORMAL. There must be at least as many plates as the row's sum, or a draw
        // from the emptied list fails.
        for (int i = 0; i < _foodRandoMap[_difficulty].Count; i++)
        {

            for (int j = 0; j < _foodRandoMap[_difficulty][i]; j++)
            {
                int random = UnityEngine.Random.Range(0, dishIndex.Count);
                _dishesHappiness[dishIndex[random]] = _statePriority[i];
                dishIndex.RemoveAt(random);
            }

        }

        // Starts on the last SAD plate found; every mood row assigns at least one SAD, so a start
        // plate is found.
        for(int i=0;i < _dishesHappiness.Count ; i++ ){

            if(_dishesHappiness[i] == eFaceStates.SAD ){

                _currentFood = i;
            }
        }

        _leftFlash.SetZPosition(layer * 0.001f);
        _rightFlash.SetZPosition(layer * 0.001f);
		_parent.CreateFaces (moodSprites, moodRect);
		DisplayFace();
    }

    /// <summary>
    /// Destroys the plates, every created sprite and the correct frame, then clears the lists.
    /// </summary>
    public void DestroyMe()
    {
        foreach (Sprite s in _foods)
        {

            s.DestroySprite();

        }

        foreach (Sprite s in _sprites)
        {

            s.DestroySprite();

        }

		if (_correctFrameSprite != null) {
			_correctFrameSprite.DestroySprite ();
		}

        _foods.Clear();
        _sprites.Clear();
        _dishesHappiness.Clear();

    }

	/// <summary>
	/// Shows only the plate at _currentFood and sets the face to that plate's mood.
	/// </summary>
	public void DisplayFace(){

		for (int i = 0; i < _foods.Count; i++) {
			
			
			bool state = (_currentFood == i) ? true : false;
			_foods [i].SetVisible (state);
		}
		
		_parent.SetFaceState(_dishesHappiness[_currentFood], true);

		// A HAPPY plate restarts the correct-frame fade from alpha 0; any other mood hides the
		// frame and stops the fade.
		if (_dishesHappiness [_currentFood] == eFaceStates.HAPPY) {


			_correctFadingIn = true;

			_fadeInPolledTime = 0;

			_correctFrameSprite.SetAlpha (0);

			_correctFrameSprite.SetVisible(true);

		} else {

			_correctFadingIn = false;

			_correctFrameSprite.SetVisible(false);

		}


	}

    /// <summary>
    /// Advances the correct-frame fade: alpha is elapsed time over FADEIN_TIME, so 0.25 s in gives
    /// 0.5, and the fade stops after 0.5 s.
    /// </summary>
    public void Update()
    {

		if (_correctFadingIn) {


			_fadeInPolledTime += Time.deltaTime;

			_correctFrameSprite.SetAlpha (_fadeInPolledTime / FADEIN_TIME);

			if(_fadeInPolledTime >=FADEIN_TIME ){

				_correctFadingIn = false;

			}

		}
			
    }


	public void AlwaysUpdate(){



	}

    /// <summary>
    /// Steps to the next plate; with 4 plates, index 3 wraps to 0. The move also shows the done
    /// button and advances the tutorial when tutorials are on.
    /// </summary>
    public void RightAction()
    {

        _rightFlash.SetVisible(true);
        _rightFlash.Play(false, 0.005f, "main", 0, false);


        _parent._doneButton.SetVisible(true);
        _parent._doneButtonBG.SetVisible(true);

        _currentFood++;

        if (_currentFood == _foods.Count)
        {

            _currentFood = 0;

        }

        DisplayFace();

        if(_parent._withTutorials)
            Singleton.GetInstance()._tutorialManager.SetNode(1, true);
		
		  Singleton.GetInstance().PlaySFX ("microgames/feeding/feeding_changeplate", false);
    }



    /// <summary>
    /// Steps to the previous plate; with 4 plates, index 0 wraps to 3.
    /// </summary>
    public void LeftAction()
    {

        _leftFlash.SetVisible(true);
        _leftFlash.Play(false, 0.005f, "main", 0, false);


        _parent._doneButton.SetVisible(true);
        _parent._doneButtonBG.SetVisible(true);

        _currentFood--;

        if (_currentFood < 0)
        {

            _currentFood = _foods.Count - 1;

        }

        DisplayFace();

        if(_parent._withTutorials)
            Singleton.GetInstance()._tutorialManager.SetNode(1, true);

		  Singleton.GetInstance().PlaySFX ("microgames/feeding/feeding_changeplate", false);
    }

    public void SetParent(DefaultBG pointer){

        this._parent = pointer;
    }


    public void MouseDown(float x, float y)
    {
        

    }


    //Unused
    public void MouseUp(float x, float y)
    {

    }


    //Unused
    public void MouseMove(float x, float y)
    {

    }


    /// <summary>
    /// Callback registered on the left flash in Initialize; hides it until the next LeftAction.
    /// </summary>
    public void HideLeftFlash()
    {

        _leftFlash.SetVisible(false);
    }


    /// <summary>
    /// Callback registered on the right flash in Initialize; hides it until the next RightAction.
    /// </summary>
    public void HideRightFlash()
    {

        _rightFlash.SetVisible(false);
    }

}
