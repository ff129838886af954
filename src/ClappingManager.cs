/*
 * Spawns crowds of animated clapping hands that slide up from below the screen to resting
 * positions, then slide back down and are destroyed. GoalReach and ExpertReach each run at most
 * once per instance and do nothing while effects are disabled. Both create a new parent object,
 * reset the z counter and call Initialize, which creates random clap sprites and, when timed, a
 * ten-second timer that calls HideMe. HideMe sends every sprite down with Destroy as the finishing
 * callback. _clappings and _clappingsEndPosition are kept parallel, with one end position per
 * sprite.
 */
using System.Collections.Generic;
using UnityEngine;

class ClappingManager
{
    List<AnimatedSprite> _clappings = new List<AnimatedSprite>();
    /// <summary>
    /// Entry i here is the resting point of sprite i in _clappings; HideMe indexes both lists
    /// together.
    /// </summary>
    List<Vector2> _clappingsEndPosition = new List<Vector2>();

    GameObject _parent;

    /// <summary>
    /// Z position for the next sprite. It is reset to clappingLayer at the start of each show and
    /// incremented after each sprite, so later sprites get higher values.
    /// </summary>
    int layer;

    /// <summary>
    /// These flags limit GoalReach and ExpertReach to one showing each; PreloadClap sets neither.
    /// </summary>
    bool playedGoal;
    bool playedExpert;
    public ClappingManager()
    {
        layer = ConsVariable.clappingLayer;
    }

    /// <summary>
    /// Expert show: ten claps spread across the screen, plus three raised hands at x 700, 900 and
    /// 50, placed lower at around y -150 to -160. The timed flag controls only the timer created
    /// inside Initialize.
    /// </summary>
    public void ExpertReach(bool timed = true)
    {
        if (playedExpert)
        {
            return;
        }
        if (!Singleton.GetInstance()._useEffects)
        {
            return;
        }
        layer = ConsVariable.clappingLayer;
        playedExpert = true;
        _parent = new GameObject();
        _parent.name = "clappings";
        List<string> pathsxml = new List<string>();
        pathsxml.Add("hands clap1/xml/anim_hands clap");
        pathsxml.Add("hands clap2/xml/anim_hands clap");
        pathsxml.Add("feet clap2/xml/anim_feet clap");


        List<string> pathimg = new List<string>();
        pathimg.Add("hands clap1/anim_hands clap");
        pathimg.Add("hands clap2/anim_hands clap");
        pathimg.Add("feet clap2/anim_feet clap");
        // Passing goal as false selects the wide layout starting at x 100 for the ten claps.
        Initialize(10, pathsxml, pathimg, false, timed);

        AddAnimation("hand up1/xml/anim_hand up", "hand up1/anim_hand up");
        AnimatedSprite sprite = _clappings[_clappings.Count - 1];
        Vector2 endPos = new Vector2(700, UnityEngine.Random.Range(-150, -160));
        // Each sprite rises from y -350 to its end point over a random 0.8 to 1 second.
        PointInterpolate pi = sprite.GetAnimationGroup().AddComponent<PointInterpolate>();
        pi._loop = false;
        pi.Initialize(new Vector2(endPos.x, -350), new Vector2(endPos.x, endPos.y), UnityEngine.Random.Range(0.8f, 1.0f), sprite);
        sprite.SetPosition(endPos.x, endPos.y);
        sprite.GetAnimationController().Play(true, UnityEngine.Random.Range(0.025f, 0.030f), "main", 0, true);
        layer++;
        _clappingsEndPosition.Add(endPos);

        AddAnimation("hand up1/xml/anim_hand up", "hand up1/anim_hand up");
        sprite = _clappings[_clappings.Count - 1];
        endPos = new Vector2(900, UnityEngine.Random.Range(-150, -160));
        pi = sprite.GetAnimationGroup().AddComponent<PointInterpolate>();
        pi._loop = false;
        pi.Initialize(new Vector2(endPos.x, -350), new Vector2(endPos.x, endPos.y), UnityEngine.Random.Range(0.8f, 1.0f), sprite);
        sprite.SetPosition(endPos.x, endPos.y);
        sprite.GetAnimationController().Play(true, UnityEngine.Random.Range(0.025f, 0.030f), "main", 0, true);
        layer++;
        _clappingsEndPosition.Add(endPos);

        AddAnimation("hand up2/xml/anim_hand up", "hand up2/anim_hand up");
        sprite = _clappings[_clappings.Count - 1];
        endPos = new Vector2(50, UnityEngine.Random.Range(-150, -160));
        pi = sprite.GetAnimationGroup().AddComponent<PointInterpolate>();
        pi._loop = false;
        pi.Initialize(new Vector2(endPos.x, -350), new Vector2(endPos.x, endPos.y), UnityEngine.Random.Range(0.8f, 1.0f), sprite);
        sprite.SetPosition(endPos.x, endPos.y);
        sprite.GetAnimationController().Play(true, UnityEngine.Random.Range(0.025f, 0.030f), "main", 0, true);
        layer++;
        _clappingsEndPosition.Add(endPos);
    }

    /// <summary>
    /// Slides every sprite from its stored end point down to y -450 over 2 seconds. Each
    /// interpolator gets Destroy as its callback, so Destroy can run once per sprite, and the first
    /// run empties both lists. Every creation path in this class adds a PointInterpolate to each
    /// sprite, which this lookup depends on.
    /// </summary>
    public void HideMe()
    {
        Debug.Log("HIDE Clap manager");
        for (int i = 0; i < _clappings.Count; i++)
        {
            PointInterpolate pi = _clappings[i].GetAnimationGroup().GetComponent<PointInterpolate>();
            pi.Initialize(_clappingsEndPosition[i], new Vector2(_clappingsEndPosition[i].x, -450), 2f, _clappings[i]);
            pi.SetCallback(this, "Destroy");
        }
    }

    /// <summary>
    /// Destroys all sprites and the parent object they were created under, then empties both lists.
    /// </summary>
    public void Destroy()
    {
        for (int i = 0; i < _clappings.Count; i++)
        {
            _clappings[i].DestroyAnimation();
        }
        _clappings.Clear();
        _clappingsEndPosition.Clear();
        GameObject.Destroy(_parent);
        _parent = null;
    }

    /// <summary>
    /// Goal show: five claps in Initialize's default goal layout, followed by the hide timer.
    /// </summary>
    public void GoalReach()
    {
        if (playedGoal)
        {
            return;
        }
        if (!Singleton.GetInstance()._useEffects)
        {
            return;
        }
        layer = ConsVariable.clappingLayer;
        playedGoal = true;
        _parent = new GameObject();
        _parent.name = "clappings";
        List<string> pathsxml = new List<string>();
        pathsxml.Add("hands clap1/xml/anim_hands clap");
        pathsxml.Add("hands clap2/xml/anim_hands clap");
        pathsxml.Add("hands clap3/xml/anim_hands clap");

        List<string> pathimg = new List<string>();
        pathimg.Add("hands clap1/anim_hands clap");
        pathimg.Add("hands clap2/anim_hands clap");
        pathimg.Add("hands clap3/anim_hands clap");

        Initialize(5, pathsxml, pathimg);
    }

    /// <summary>
    /// Adds count sprites, each using a randomly chosen pair of xml and image paths, so the two
    /// path lists must match index for index. Integer division sets the spacing. In the wide
    /// layout, count 10 gives a step of 850/10 = 85, so x runs 100, 185 up to 865. In the goal
    /// layout, count 5 gives 150/5 = 30, so x runs 700, 730 up to 820. Goal rows sit higher, at
    /// about y -30 to -45, than wide rows at about -60 to -75.
    /// </summary>
    public void Initialize(int count, List<string> pathsxml, List<string> pathimg, bool goal = true, bool timed = true, bool playnow = true )
    {
        if (!Singleton.GetInstance()._useEffects)
        {
            return;
        }

        for (int i = 0; i < count; i++)
        {
            int rand = UnityEngine.Random.Range(0, pathsxml.Count);
            string pathxml = pathsxml[rand];
            string pathImg = pathimg[rand];            

            AddAnimation(pathxml, pathImg);

            AnimatedSprite sprite = _clappings[_clappings.Count - 1];

            int initVal = 100;
            int lvlVal = 850;

            int initValE = 700;
            int lvlValE = 150;

            int val = (int)(initVal + (lvlVal / count) * i);
            int valE = (int)(initValE + (lvlValE / count) * i);

            int x = !goal ? val : valE;
            int y = !goal ? UnityEngine.Random.Range(-60, -75) : UnityEngine.Random.Range(-30, -45);

            Vector2 endPos = new Vector2(x, y);

            PointInterpolate pi = sprite.GetAnimationGroup().AddComponent<PointInterpolate>();
            pi._loop = false;
            pi.Initialize(new Vector2(endPos.x, -350), new Vector2(endPos.x, endPos.y), UnityEngine.Random.Range(0.8f, 1.0f), sprite);
            sprite.SetPosition(endPos.x, endPos.y);
            // With playnow false the sprites are positioned but left for PlayClaps to start.
            if (playnow)
            {
                sprite.GetAnimationController().Play(true, UnityEngine.Random.Range(0.025f, 0.030f), "main", 0, true);
            }
            layer++;
            _clappingsEndPosition.Add(endPos);
        }

        if(timed)
        {
            // Ten seconds later the timer calls HideMe by name on this instance.
            GameObject timerObj = new GameObject();
            timerObj.name = "timer still image";
            Countdowntimer timer = timerObj.AddComponent<Countdowntimer>();
            timer.Initialize(10.0f, "HideMe", timerObj, this);
            timer.StartTimer();
        }
    }

    public void AddAnimation(string filepath, string filepathimage)
    {
        // Image paths are looked up under goals/. The sprite takes the current z value and ignores
        // pause.
        AnimatedSprite sprite = new AnimatedSprite(filepath, "goals/"+ filepathimage, _parent);
        sprite.SetZPosition(layer);
        _clappings.Add(sprite);
        sprite._animatedSprite3D._allowPause = false;
    }

    /// <summary>
    /// Builds six unstarted claps and three raised hands with no timer, then starts them all
    /// through PlayClaps. No played flag is set here.
    /// </summary>
    public void PreloadClap()
    {
        if (!Singleton.GetInstance()._useEffects)
        {
            return;
        }
        layer = ConsVariable.clappingLayer;
        _parent = new GameObject();
        _parent.name = "clappings";
        List<string> pathsxml = new List<string>();
        pathsxml.Add("hands clap1/xml/anim_hands clap");
        pathsxml.Add("hands clap2/xml/anim_hands clap");


        List<string> pathimg = new List<string>();
        pathimg.Add("hands clap1/anim_hands clap");
        pathimg.Add("hands clap2/anim_hands clap");


		Initialize(6, pathsxml, pathimg, false, false, false);


        AddAnimation("hand up1/xml/anim_hand up", "hand up1/anim_hand up");
        AnimatedSprite sprite = _clappings[_clappings.Count - 1];
        Vector2 endPos = new Vector2(600, UnityEngine.Random.Range(-160, -145));
        PointInterpolate pi = sprite.GetAnimationGroup().AddComponent<PointInterpolate>();
        pi._loop = false;
        pi.Initialize(new Vector2(endPos.x, -350), new Vector2(endPos.x, endPos.y), UnityEngine.Random.Range(0.8f, 1.0f), sprite);
        sprite.SetPosition(endPos.x, endPos.y);
        layer++;
        _clappingsEndPosition.Add(endPos);

        AddAnimation("hand up1/xml/anim_hand up", "hand up1/anim_hand up");
        sprite = _clappings[_clappings.Count - 1];
        endPos = new Vector2(800, UnityEngine.Random.Range(-160, -145));
        pi = sprite.GetAnimationGroup().AddComponent<PointInterpolate>();
        pi._loop = false;
        pi.Initialize(new Vector2(endPos.x, -350), new Vector2(endPos.x, endPos.y), UnityEngine.Random.Range(0.8f, 1.0f), sprite);
        sprite.SetPosition(endPos.x, endPos.y);
        layer++;
        _clappingsEndPosition.Add(endPos);

        AddAnimation("hand up2/xml/anim_hand up", "hand up2/anim_hand up");
        sprite = _clappings[_clappings.Count - 1];
        // This hand sits at x -50, past the left edge, and higher than the other two.
        endPos = new Vector2(-50, UnityEngine.Random.Range(-50, -60));
        pi = sprite.GetAnimationGroup().AddComponent<PointInterpolate>();
        pi._loop = false;
        pi.Initialize(new Vector2(endPos.x, -350), new Vector2(endPos.x, endPos.y), UnityEngine.Random.Range(0.8f, 1.0f), sprite);
        sprite.SetPosition(endPos.x, endPos.y);
        layer++;
        _clappingsEndPosition.Add(endPos);

        PlayClaps();
    }

    /// <summary>
    /// Only hides the sprites; they and both lists remain, so PlayClaps can show them again.
    /// </summary>
    public void HideClaps()
    {
        Debug.Log("HIDE HideClaps()");
        foreach (AnimatedSprite sprite in _clappings)
        {
            sprite.SetVisible(false);
        }
    }

    public void PlayClaps()
    {
		foreach (AnimatedSprite sprite in _clappings)
		{
			sprite.SetVisible(true);
			sprite.Play(true, 0.04f, "main", 0, false);
		}
    }
}
