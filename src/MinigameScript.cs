/*
 * Attaches the selected minigame component on start and resets the current level on disable.
 */
using UnityEngine;

class MinigameScript : MonoBehaviour  {

	void Start () 
	{
        gameObject.AddComponent(Singleton.GetInstance()._minigame);
	}

    void OnDisable()
    {
        Singleton.GetInstance()._currentLevel.Reset();
    }
}
