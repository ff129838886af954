/*
 * Keeps one level's score, bonus, served and escaped counts, and saves them to the active town's
 * records when the total ties or beats the stored score. UpdateSingleton reads _tscore, which only
 * GetTotal refreshes, so GetTotal must run first.
 */
using UnityEngine;

public class CurrentLevelManager 
{
    public float _score;
    public float _bonus;
    public int _escaped;
    public int _tscore;
    public int _served;

    public CurrentLevelManager()
    { Reset(); }

    /// <summary>
    /// Leaves _tscore as it is.
    /// </summary>
    public void Reset()
    {
        this._score = 0;
        this._bonus = 0;
        this._served = 0;
        this._escaped = 0;
    }

    public int GetTotal()
    {
        this._tscore = (int)(this._score + this._bonus);
        return this._tscore;
    }

    public void UpdateSingleton()
    {
        // Level number 3 maps to index 2.
        int i = Singleton.GetInstance()._currentLevelInTown - 1;

        _served = Singleton.GetInstance()._customerManager.CountProcessedZombies();
        // Escaped counts every customer not processed.
        _escaped = Singleton.GetInstance()._customerManager.GetAllCustomers().Count - _served;

        // The <= means a tie also overwrites the stored served and escaped counts.
        if (Singleton.GetInstance()._playerData.GetScoreAtLevel(Singleton.GetInstance()._activeTown, i) <= this._tscore)
        {
            Singleton.GetInstance()._playerData.UpdateScoreAtLevel(Singleton.GetInstance()._activeTown, i, this._tscore);
            Singleton.GetInstance()._playerData.UpdateServedAtLevel(Singleton.GetInstance()._activeTown, i, _served);
            Singleton.GetInstance()._playerData.UpdateEscapeAtLevel(Singleton.GetInstance()._activeTown, i, _escaped);
        }
    }
}
