using UnityEngine;
using System;

/// <summary>
/// Frees unused assets and runs garbage collection before loading the next scene.
/// </summary>
public class Flush : MonoBehaviour
{
    // Use this for initialization
	void Start ()
    {
        Resources.UnloadUnusedAssets();
        GC.Collect(0);
        Application.LoadLevel(Singleton.GetInstance()._applicationToLoad);
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
