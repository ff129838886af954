/*
 * Puts a hand sprite on screen when the component wakes and attaches an animation clip loaded from
 * Resources to it, then plays that clip each time W is released.
 */
using UnityEngine;

public class AnimationTest : MonoBehaviour
{
    Sprite hand;
    
    void Awake()
    {
        hand = new Sprite();
        hand.InitSprite( "background", "Images/Popups/Animated/levelstart/hand_normal");
        hand.SetZPosition(0);
        hand.SetParentTransform(gameObject);
        hand.SetPosition(500, 100, false, true);
        hand.SetVisible(true);
        
        // The clip is registered under the name Shopping_Hand, which Update must pass to Play to
        // start it.
        AnimationClip clip = (AnimationClip)Resources.Load("Animation/Popups/Shopping_Hand", typeof(AnimationClip));
        hand.GetGameObject ().AddComponent<Animation> ();
        hand.GetGameObject ().animation.AddClip (clip, "Shopping_Hand");
    }
    
    void Update()
    {
        if (Input.GetKeyUp (KeyCode.W)) {
            hand.GetGameObject().animation.Play("Shopping_Hand");
        }
    }
}
