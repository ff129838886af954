/*
 * Pointer-input contract taking x, y positions; down and up return a bool, move returns nothing.
 */
using UnityEngine;

public interface InputHandler
{
    bool MouseDown(float x, float y);
    bool MouseUp(float x, float y);
    void MouseMove(float x, float y);
}
