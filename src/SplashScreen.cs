/*
 * Runs the splash sequence at startup. Start quits if another process with the same name is
 * running, picks a 4:3 screen size and stores it in the options, starts an opening transition,
 * then builds one sprite for each splash entry in the XML. Each sprite gets its own
 * PointInterpolate, and only one of them updates at a time. When one finishes it calls
 * UpdateIndex, which advances the shared _idx and enables the next splash, or starts a transition
 * to "IntroCinematics" after the last one. Pressing Fire1 outside a transition finishes the
 * current splash early.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using System.Xml;
using System.Globalization;
using Debug = UnityEngine.Debug;

/// <summary>
/// Splash screen - Show and transition until the game is ready
/// </summary>
class SplashScreen : MonoBehaviour
{
    /// <summary>
    /// Specific splash index.
    /// </summary>
    private int _idx;

    /// <summary>
    /// Parent object.
    /// </summary>
    private GameObject _parentObject;

    /// <summary>
    /// Splash interpolate list.
    /// </summary>
    private List<PointInterpolate> _splashesInterp = new List<PointInterpolate>();

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {
        // 0. Skip
        Process thisProc = Process.GetCurrentProcess();        
        Process[] processes = Process.GetProcesses();
        _parentObject = new GameObject();
        _parentObject.name = "Splash Scene";

        // The current process matches its own name, so a count above 1 means at least one other
        // instance is running.
        int thisProcesses = 0;
        for (int i = 0; i < processes.Length; i++)
        {
            string processName = string.Empty;
            bool processAccessible = true;

            // Reading ProcessName throws InvalidOperationException for a process that has already
            // exited, so such entries are skipped rather than counted.
            try
            {
                processName = processes[i].ProcessName;
            }
            catch (System.InvalidOperationException)
            {
                processAccessible = false;
                continue;
            }

            if (processAccessible && processName == thisProc.ProcessName)
            {
                thisProcesses++;
            }
        }

        // Another process with the same name is running, thus quit.
        if (thisProcesses > 1)
        {
            Application.Quit();
        }

        Application.targetFrameRate = 60;

        // 1. Screenpixel calculations
        float w = Screen.currentResolution.width;
        float h = Screen.currentResolution.height;

        // If the screen resolution is too small...
        Debug.Log("Current screen resolution is "+w + "x"+ h);
        // Screens smaller than 1024x768, and portrait screens whose width is 1024 or height is
        // 768, fall back to 800x600.
        if (Screen.currentResolution.width < 1024 ||
            Screen.currentResolution.height < 768)
        {
            w = 800;
            h = 600;
        }
        else if (Screen.currentResolution.height > Screen.currentResolution.width &&
                 (Screen.currentResolution.width == 1024 || Screen.currentResolution.height == 768))
        {
            w = 800;
            h = 600;
        }

        // If they're not a proper resolution, make them so
        if ((w / 4) != (h / 3))
        {
            if ((w / 4) > (h / 3))
            {
                w = (h / 3) * 4;
            }
            else
            {
                h = (w / 4) * 3;
            }
        }

        // Set sizes
        Singleton.GetInstance()._optionsData.SetScreenSize(w, h);
        // The screen size is set before LoadData runs.
        Singleton.GetInstance()._optionsData.LoadData();

        Singleton.GetInstance()._ReScaleAllSprites = false;

        // 2. Cinematic transition
        Transition t = gameObject.AddComponent<Transition>();
        t.Initialize(true, null);
        // 3. Parse Information
        List<XmlNode> listSplashes = XMLParser.ParseXMLByElementName("icons/splash", "splashes", "splash");
        Debug.Log(listSplashes.Count);

        // From data to splashes
        foreach (var item in listSplashes)
        {
            XmlAttributeCollection attributes = item.Attributes;

            // InvariantCulture makes "0.5" parse the same way in every locale. A missing attribute
            // or a malformed number throws here and stops Start.
            float time = float.Parse(attributes.GetNamedItem("time").Value, CultureInfo.InvariantCulture);
            string filename = attributes.GetNamedItem("filename").Value;
            float x = float.Parse(attributes.GetNamedItem("x").Value, CultureInfo.InvariantCulture);
            float y = float.Parse(attributes.GetNamedItem("y").Value, CultureInfo.InvariantCulture);
            float scaleX = float.Parse(attributes.GetNamedItem("w").Value, CultureInfo.InvariantCulture);
            float scaleY = float.Parse(attributes.GetNamedItem("h").Value, CultureInfo.InvariantCulture);

            Sprite splash = new Sprite();
            splash.InitSprite(filename, "icons/splash/" + filename, _parentObject);
            splash.SetPosition(x, y, scaleX, scaleY);
            splash.SetZPosition(0);

            _splashesInterp.Add(splash.GetGameObject().AddComponent<PointInterpolate>());
            // The start and end points are the same, so the interpolator only times the splash
            // without moving it. Setting _update to false keeps it idle until its turn.
            _splashesInterp[_splashesInterp.Count - 1].Initialize(new Vector2(x, y), new Vector2(x, y), time, splash);
            _splashesInterp[_splashesInterp.Count - 1]._update = false;
            _splashesInterp[_splashesInterp.Count - 1].SetCallback(this, "UpdateIndex", null);
            _splashesInterp[_splashesInterp.Count - 1].fadeInAt = 0;
            _splashesInterp[_splashesInterp.Count - 1].fadeInAtTill = 0.2f;
            _splashesInterp[_splashesInterp.Count - 1].fadeOutAt = 0.8f;
            _splashesInterp[_splashesInterp.Count - 1].fadeOutAtTill = 1f;
            // Waiting splashes start fully transparent, so none of them show before their turn.
            splash.SetAlpha(0);
        }

        // Only the first splash is enabled here; UpdateIndex enables each later one in order. If
        // the XML holds no splash entries, this index throws.
        _splashesInterp[_idx]._update = true;
    }

    /// <summary>
    /// Updates the index.
    /// </summary>
    public void UpdateIndex()
    {
        _idx++;

        // _idx reaching the count means the last splash has just ended.
        if (_idx == _splashesInterp.Count)
        {
            Transition t = gameObject.AddComponent<Transition>();
            t.Initialize(false, "IntroCinematics");
        }
        else
        {
            _splashesInterp[_idx]._update = true;
        }
    }

    /// <summary>
    /// Raises the disable event.
    /// </summary>
    private void OnDisable()
    {
        // Shared singleton state is reset when this component is disabled.
        Singleton.GetInstance().SinglesReset();
    }

    /// <summary>
    /// Update
    /// </summary>
    private void Update()
    {
        // Input is ignored while a transition is playing.
        if (Singleton.GetInstance()._transitioning)
        {
            return;
        }

        if (Input.GetButtonDown("Fire1"))
        {
            _splashesInterp[_idx].Finish();
        }
    }
}
