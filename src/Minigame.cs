/*
 * Minigame contract: a DefaultBG parent, Initialize with layer, object, customer details and
 * difficulty, pointer events, two updates and DestroyMe.
 */
using UnityEngine;

public interface Minigame
{
    void SetParent(DefaultBG pointer);

    void MouseDown(float x, float y);
    void MouseUp(float x, float y);
    void Initialize(int layer, GameObject mg, CustomerDetails zombiedetails, int difficulty);
    void MouseMove(float x, float y);
    void Update();
    void AlwaysUpdate();
    void DestroyMe();
}
