/*
 * Runs a casket-cleaning minigame. Initialize builds fixed scenery from a base XML layout, then
 * loads a randomly chosen dirt layout for the difficulty. Each MouseDown softens or removes the
 * first dirt sprite under the cursor. Dirt sprites are tracked in _sprites and in per-sprite maps
 * for stubbornness, movement and bugs. SetFace turns the share of dirt cleared into the parent's
 * face state. SetParent must be called before Initialize, because the offset, face layout,
 * instruction and window registration all go through _parent, and AlwaysUpdate drives the
 * correct-frame fade that SetFace starts once every dirt sprite is gone.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Xml;
using UnityEngine;
using GOAnimation;
using System.Globalization;

class MCasket : Minigame
{

    /// <summary>
    /// Dirt sprites still on the casket; one leaves this list when brushed away, so its count falls
    /// from maxSprite toward zero.
    /// </summary>
    List<Sprite> _sprites = new List<Sprite>();
    /// <summary>
    /// True while a dirt sprite still shows its "a" texture and needs one more hit; MouseDown sets
    /// it false on the first hit.
    /// </summary>
    Dictionary<Sprite, bool> _stubbornMap = new Dictionary<Sprite, bool>();
    /// <summary>
    /// Records whether ProcessNode gave the sprite a looping PointInterpolate.
    /// </summary>
    Dictionary<Sprite, bool> _movingMap = new Dictionary<Sprite, bool>();
    Dictionary<Sprite, bool> _squishyBugMap = new Dictionary<Sprite, bool>();  //Marks the dirt spots that are bugs inside the casket
    /// <summary>
    /// Copy of the parent's offset taken in Initialize and added to every layout position.
    /// </summary>
    UnityEngine.Vector2 _offset;
    private static float FADEIN_TIME = 0.5f;
    /// <summary>
    /// Running depth counter: each created sprite takes z = _layerNumber * 0.001, then the counter
    /// is incremented.
    /// </summary>
    int _layerNumber;
    /// <summary>
    /// Fixed at the end of ProcessNode and used as the denominator in SetFace.
    /// </summary>
    private int maxSprite; //Set according to how many visible sprites
    int _difficulty = 2;




    DefaultBG _parent;
    private Sprite zombiespr;
    private Sprite _correctFrameSprite;

    /// <summary>
    /// Set by SetFace on reaching HAPPY and cleared by AlwaysUpdate once _fadeInPolledTime reaches
    /// FADEIN_TIME.
    /// </summary>
    private bool _correctFadingIn;
    private float _fadeInPolledTime;

    //VFX
    private AnimatedSprite _brsuhEffect;
    private AnimatedSprite _squishEffect;

	public MCasket ()
	{
	}

    public void Initialize(int layer, GameObject mggroup, CustomerDetails zombiedetails, int difficulty)  //This difficulty selects the dirt layout
    {
       
        _difficulty = difficulty;
        

        // Reads _parent, so SetParent must have run first or this throws NullReferenceException.
        _offset.x = 0 + _parent.offset.x;
        _offset.y = 0 + _parent.offset.y;
        _layerNumber = layer;

        // Layout buckets per difficulty; only keys 1, 2 and 3 exist, so any other difficulty makes
        // the lookup below throw KeyNotFoundException.
        Dictionary<int, List<string>> diffmap = new Dictionary<int, List<string>>();
        diffmap.Add(1, new List<string>());
        diffmap.Add(2, new List<string>());
        diffmap.Add(3, new List<string>());

        diffmap[1].Add("layout1");
        diffmap[1].Add("layout2");
        diffmap[1].Add("layout3");

        diffmap[2].Add("layout4");
        diffmap[2].Add("layout5");

        diffmap[3].Add("layout6");
        diffmap[3].Add("layout7");




        // Random.Range with int bounds excludes the upper bound, so each layout in the bucket is
        // equally likely; difficulty 2 picks layout4 or layout5.
        string xml = diffmap[_difficulty][UnityEngine.Random.Range(0, diffmap[_difficulty].Count)];

        List<XmlNode> imgNodeList = XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/Micro/Casket/base", "Canvas", "Rectangle");

        // Base nodes are either rectangles handed to the parent or fixed scenery; none enter
        // _sprites, so they are never hit-tested and don't count toward cleaning.
        foreach (XmlNode node in imgNodeList)
        {

            XMLNodeDetails xmlnodedetails = XMLParser.GetNodeDetails(node);

            if (xmlnodedetails._name.Contains("moodframe"))
            {

                _parent.SetFaceLayout(new Rect(xmlnodedetails._x, xmlnodedetails._y, xmlnodedetails._width, xmlnodedetails._height), zombiedetails._index);
            }

            else if (xmlnodedetails._name.Contains("header_bubble"))
            {

                _parent.GetInstruction(eMinigamesType.CASKET, new Rect(xmlnodedetails._x, xmlnodedetails._y, xmlnodedetails._width, xmlnodedetails._height));


            }

            else
            {

                Sprite sprite = new Sprite();
                sprite.InitSprite(xmlnodedetails._name, "Images/LevelDetails/Interior/Micro/Casket/" + xmlnodedetails._filename, null);
                sprite.SetPosition(xmlnodedetails._x + _offset.x, (xmlnodedetails._y + _offset.y), false,true);
                sprite.SetZPosition(_layerNumber * 0.001f);
                sprite.SetParentTransform(mggroup);

                _layerNumber++;

				// The correct frame starts hidden and is kept for SetFace and AlwaysUpdate to fade
				// in.
				if(xmlnodedetails._name.Contains("correct_frame")){

					sprite.SetVisible(false);
					_correctFrameSprite = sprite;



				}

                _parent._movement.AddSpriteToWindow(sprite);

            }




        }

        // Dirt is loaded after the scenery, so its sprites continue the layer counter from where
        // the base layout stopped.
        ProcessNode(xml, mggroup);

        //VFX
        _brsuhEffect = new AnimatedSprite("clean_dust", "Images/Effects/casketdirt_vfx", mggroup);
        // Both effects take the z reached after all dirt and the zombie sprite, and are hidden
        // again by the named callbacks HideSmokeEffect and HideSquishEffect.
        _brsuhEffect.SetZPosition(_layerNumber * 0.001f);
        _brsuhEffect.SetVisible(false);
        _brsuhEffect._animatedSprite3D._allowPause = false;  //<-- Made to play despite being paused by pause menu
        _brsuhEffect.SetCallBack("HideSmokeEffect", this, null);

        _squishEffect = new AnimatedSprite("clean_splat", "Images/Effects/casksplat_vfx", mggroup);
        _squishEffect.SetZPosition(_layerNumber * 0.001f);
        _squishEffect.SetVisible(false);
        _squishEffect._animatedSprite3D._allowPause = false;  //<-- Made to play despite being paused by pause menu
        _squishEffect.SetCallBack("HideSquishEffect", this, null);


        Singleton.GetInstance()._cursorManager.SetCursor(CursorType.BRUSH);
    }

    /// <summary>
    /// Destroys the dirt sprites still in _sprites, the correct frame and the zombie sprite, then
    /// clears the tracking collections; sprites removed in MouseDown are not reached by this loop.
    /// </summary>
    public void DestroyMe()
    {

        foreach (Sprite s in _sprites)
        {

            s.DestroySprite();

        }

		if (_correctFrameSprite != null) {
			_correctFrameSprite.DestroySprite ();
		}
		
        _sprites.Clear();
        _stubbornMap.Clear();
        _movingMap.Clear();

		if(zombiespr!=null)
			zombiespr.DestroySprite ();

    }


    /// <summary>
    /// Turns each Element of the chosen layout into a dirt sprite from its posX, posY and stubborn
    /// attributes, plus optional toX, toY and interptime for motion.
    /// </summary>
    public void ProcessNode(string xml, GameObject mggroup)
    {


        List<XmlNode> imgNodeList = XMLParser.ParseXMLByElementName("Images/LevelDetails/Interior/Micro/Casket/"+xml, "Location", "Element");

        foreach (XmlNode location in imgNodeList)
        {


            XmlAttributeCollection attributes = location.Attributes;
            string name = attributes.GetNamedItem("name").Value;
            // Elements with an empty name are skipped entirely.
            if (name == string.Empty)
                continue;

            // Every layout y, including toY, is increased by 70 before use.
            float heightoffset = 70;

            float xcoord = float.Parse(attributes.GetNamedItem("posX").Value, CultureInfo.InvariantCulture);
            float ycoord = float.Parse(attributes.GetNamedItem("posY").Value, CultureInfo.InvariantCulture) + heightoffset;
            bool stubborn = bool.Parse(attributes.GetNamedItem("stubborn").Value);
            // Stubborn dirt loads the texture ending in "a" and ordinary dirt the one ending in
            // "b"; MouseDown relies on this one-character suffix when swapping textures.
            string file = (stubborn) ? "a" : "b";

            Sprite sprite = new Sprite();
            sprite.InitSprite(name, "Images/LevelDetails/Interior/Micro/Casket/" + name + file, null);
            sprite.SetPosition(xcoord + _offset.x , ycoord + _offset.y, false, true);
            sprite.SetZPosition(_layerNumber * 0.001f);
            _layerNumber++;

            bool isMovingSprite = false;
            if (attributes.GetNamedItem("toX") != null)
            {

                float toX = float.Parse(attributes.GetNamedItem("toX").Value, CultureInfo.InvariantCulture);
                float toY = float.Parse(attributes.GetNamedItem("toY").Value, CultureInfo.InvariantCulture) + heightoffset;
                float _interpTime = 0.75f;

                if (attributes.GetNamedItem("interptime") != null)
                {

                    _interpTime = float.Parse(attributes.GetNamedItem("interptime").Value, CultureInfo.InvariantCulture);
                }

                PointInterpolate pointinterp = sprite.GetGameObject().AddComponent<PointInterpolate>();
                // Endpoints use layout coordinates without _offset, with y taken as 768 minus the
                // texture height minus the layout y. _loop and _reverseAfterLoop send the sprite
                // back and forth, and a trip takes 0.75 when interptime is absent.
                pointinterp.Initialize(new UnityEngine.Vector2(xcoord, 768 - sprite.GetTexture().height - ycoord), new UnityEngine.Vector2(toX, 768 - sprite.GetTexture().height - toY), _interpTime, sprite);
                pointinterp._loop = true;
                pointinterp._reverseAfterLoop = true;
                isMovingSprite = true;
            }


            sprite.AddBoundingBoxBasedTexture();
            sprite.GetGameObject().transform.parent = mggroup.transform;
            _parent._movement.AddSpriteToWindow(sprite);

            // A sprite named bg, in any letter case, is shown but not tracked, so it can't be
            // brushed and doesn't count toward maxSprite.
            if(name.ToLower()!="bg")
            {

                _stubbornMap.Add(sprite, stubborn);
                _sprites.Add(sprite);
                _movingMap.Add(sprite, isMovingSprite);


                //squish bugs

                bool squishySpirit = name.Contains("dirt02") || name.Contains("dirt04") || (name.Contains("dirt05") && stubborn);
                // Bugs are every dirt02 and dirt04 sprite, plus dirt05 only when it is stubborn;
                // MouseDown gives them the squish sound and splat effect instead of the brush.
                _squishyBugMap.Add(sprite, squishySpirit);

            }

        }


        // The zombie image is created fully transparent, taking the next layer number after the
        // dirt.
        zombiespr = new Sprite();
        zombiespr.InitSprite("zombie display", "Images/LevelDetails/Interior/Micro/Casket/zombie-casket", null);
        zombiespr.SetPosition(284 + _offset.x, 298 + _offset.y, false, true);
        zombiespr.SetZPosition(_layerNumber * 0.001f);
        zombiespr.GetGameObject().transform.parent = mggroup.transform;
        zombiespr.SetAlpha(0);

        _layerNumber++;

        // Set once here as the number of tracked dirt sprites; later removals don't change it.
        maxSprite = _sprites.Count;



    }


    public void Update()
    {
		
    }



    /// <summary>
    /// Advances the correct-frame fade: alpha is elapsed time over FADEIN_TIME, so 0.25 s in gives
    /// 0.5, and the fade stops once 0.5 s have passed.
    /// </summary>
    public void AlwaysUpdate(){

		if (_correctFadingIn) {


			_fadeInPolledTime += Time.deltaTime;

			_correctFrameSprite.SetAlpha (_fadeInPolledTime / FADEIN_TIME);

			if(_fadeInPolledTime >=FADEIN_TIME ){

				_correctFadingIn = false;

			}

		}





    }
 
    public void SetParent(DefaultBG pointer)
    {

        this._parent = pointer;
    }


    /// <summary>
    /// Maps the cleared share to a face. With maxSprite 8, clearing 4 gives 0.5 and SAD, 5 gives
    /// 0.625 and NORMAL, and only all 8 give 1.0 and HAPPY. With maxSprite 0 the float division
    /// yields NaN, both comparisons fail, and the face is HAPPY.
    /// </summary>
    void SetFace()
    {


        eFaceStates _newState = eFaceStates.SAD;

        float diff = (maxSprite - _sprites.Count);
        float ratio = diff / maxSprite;

        if (ratio <= 0.5f)
        {

            _newState = eFaceStates.SAD;


        }
        else if (ratio <= 0.99f)
        {
            _newState = eFaceStates.NORMAL;
        }
        else
        {

            _newState = eFaceStates.HAPPY;
        }

        _parent.SetFaceState(_newState, true);


		// Each call while HAPPY restarts the fade from alpha 0; any other state hides the frame
		// and stops the fade.
		if (_newState == eFaceStates.HAPPY) {
			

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
    /// Acts on at most one dirt sprite per click, the first in _sprites whose HitTest passes;
    /// SetFace runs afterward whether or not anything was hit.
    /// </summary>
    public void MouseDown(float x, float y)
    {

        foreach (Sprite spr in _sprites)
        {
            Rect spritePosition = spr.GetRect();


            if (spr.HitTest(x, y))
            {




                // Bugs get the squish sound and splat, other dirt the brush sound and dust, each
                // centred on the hit sprite's rectangle.
                if (_squishyBugMap[spr])
                {

                    Singleton.GetInstance().PlaySFX("microgames/casket/bug_squish", false);

                    _squishEffect.SetVisible(true);
                    _squishEffect.Play(false, 0.033f, "main", 0, false);
                    _squishEffect.SetPosition(spritePosition.x + spritePosition.width / 2, spritePosition.y + spritePosition.height / 2, true);
                }
                else
                {

                    Singleton.GetInstance().PlaySFX("microgames/casket/casket_brush", false);

                    _brsuhEffect.SetVisible(true);
                    _brsuhEffect.Play(false, 0.033f, "main", 0, false);
                    _brsuhEffect.SetPosition(spritePosition.x + spritePosition.width/2, spritePosition.y + spritePosition.height/2, true);
                }


                // A stubborn hit only swaps the sprite to its "b" texture: dropping the last
                // character of the path and appending "b" turns the "a" file into its pair. The
                // size lookup uses backslash separators, while GetTexture uses the path as stored.
                // The position is read before ChangeTexture and restored after it, and the next
                // hit removes the sprite.
                if (_stubbornMap[spr])
                {

                    string _texture = spr._file;
                    _texture = _texture.Remove(_texture.Length - 1, 1);

                    string dimensions = _texture.Replace("/","\\");

                    UnityEngine.Vector2 size = Singleton.GetInstance()._textureManager.GetImageSizeUnPowerOf2(dimensions + "b");

                    UnityEngine.Vector2 pos = spr.GetPosition(true);

                    spr.ChangeTexture(Singleton.GetInstance()._textureManager.GetTexture(_texture + "b"), size.x, size.y);
                    spr.SetPosition(pos.x, pos.y, true,true);

                    _stubbornMap[spr] = false;
                    break;
                }

                // Ordinary dirt fades out over 0.5, is dropped from _sprites and from the movement
                // window, and the done button appears once anything has been cleared.
                Fadeout fadeout = spr.GetGameObject().AddComponent<Fadeout>();
                fadeout._maxtimer = 0.5f;
                fadeout.Initialize(spr, 0.0f);



                _sprites.Remove(spr);
                _parent._doneButton.SetVisible(true);
                _parent._doneButtonBG.SetVisible(true);


				_parent._movement.RemoveFromSprites(spr);


                // Breaking right after Remove is required, since continuing a foreach over a list
                // changed inside it throws InvalidOperationException.
                break;
            }
        }

        SetFace();
    }





    public void MouseUp(float x, float y)
    {

    }


    public void MouseMove(float x, float y)
    {

    }

    /// <summary>
    /// Callback registered on the brush effect in Initialize; hides it until the next hit shows it
    /// again.
    /// </summary>
    public void HideSmokeEffect()
    {

        _brsuhEffect.SetVisible(false);
    }



    /// <summary>
    /// Callback registered on the splat effect in Initialize; hides it until the next bug hit.
    /// </summary>
    public void HideSquishEffect()
    {

        _squishEffect.SetVisible(false);
    }

}
