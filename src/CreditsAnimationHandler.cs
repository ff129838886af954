/*
 * Plays a group of child animations as one credits segment and reports when they have all
 * finished. Initialize disables the component and stops every child animation. Play enables the
 * component and starts each child once. Update runs only while the component is enabled: it polls
 * the children, and on the first frame none is playing it disables itself and calls
 * OnAnimationEnded on the CreditsAnimated given to SetCallBack. CutSceneAnimationHandler steps
 * through named clips on its own Animation. When a clip's style is a queue style it issues the
 * next clip in the same call, and it fades its renderer's alpha when a fade was requested.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public enum CreditsAnimationBatchType
{
	START,
	A,
	B,
	C,
	D,
	ALWAYS_SHOW,
	NONE
}

public class CreditsAnimationHandler : MonoBehaviour 
{
	public CreditsAnimationBatchType animationBatchType;
	/// <summary>
	/// When this is set, the group never plays: Initialize only disables the component, and Play
	/// returns at once.
	/// </summary>
	public bool alwaysShow;

	private CreditsAnimated _callBackSource;

	public void Initialize()
	{
		if (alwaysShow) { enabled = false; return; }

		enabled = false;

		for (int i = 0; i < transform.GetChildCount(); i ++)
		{
			transform.GetChild(i).animation.Stop();
		}
	}

	private void Update()
	{
		for (int i = 0; i < transform.GetChildCount(); i ++)
		{
			// If any child is still playing, the segment keeps running for another frame.
			if (transform.GetChild(i).animation.isPlaying) {return;}
		}

		enabled = false;
		_callBackSource.OnAnimationEnded();
	}

	public void Play()
	{
		if (alwaysShow) { return; }

		enabled = true;

		for (int i = 0; i < transform.GetChildCount(); i ++)
		{
			transform.GetChild(i).animation.Play();
			// WrapMode.Once lets each clip end, so isPlaying eventually turns false, which Update
			// depends on.
			transform.GetChild(i).animation.wrapMode = WrapMode.Once;
		}
	}

	public void SetCallBack(CreditsAnimated parent){
		_callBackSource = parent;
	}
}


// need to have renderer in this game object
public class CutSceneAnimationHandler : MonoBehaviour
{
	public CutSceneEndStyle endStyle;
	public float fadeDuration = 0.5f;
	public List<string> animationList;
	public List<CutSceneAnimationStyle> animationTypes;
	public List<bool> useFade;
	
	/// <summary>
	/// Index of the next entry to issue. It only grows, so once it passes the end, every call goes
	/// to EndAnimation.
	/// </summary>
	int currentAnimationIdx;
	NumericProcess numericProcess;
	bool fade;

	public void PlayAnimation()
	{
		// Both lists must exist and have equal length, or the call is ignored.
		if (animationList == null || animationTypes == null || 
		    animationList.Count != animationTypes.Count) { return; }

		if (animationList.Count <= currentAnimationIdx)
		{
			EndAnimation();
			return;
		}

		// If the previous entry named a clip, that clip may be stopped with a fade-out before the
		// next one starts.
		if (currentAnimationIdx > 0 && animationList[currentAnimationIdx - 1] != string.Empty)
			StopAnimation();

		// An empty name issues no clip and stops every animation on this object.
		if (animationList[currentAnimationIdx] != string.Empty)
			StartAnimation();
		else
			animation.Stop();
		
		currentAnimationIdx ++;

		// The style of the entry just issued decides whether to chain. Queue styles issue the
		// following entry immediately so that it plays after this one. Other styles wait for the
		// next outside call.
		switch(animationTypes[currentAnimationIdx - 1])
		{
		case CutSceneAnimationStyle.QUEUE:
		case CutSceneAnimationStyle.QUEUE_START:
		case CutSceneAnimationStyle.QUEUE_START_INSTANT:
			PlayAnimation();
			break;
		}
	}

	void EndAnimation()
	{
		switch(endStyle)
		{
		case CutSceneEndStyle.STOP:
			animation.Stop();
			break;
		// FINISH leaves the last clip to run to its end.
		case CutSceneEndStyle.FINISH:
			break;
		case CutSceneEndStyle.HIDE:
			if (renderer != null) { renderer.enabled = false; }
			break;
		}
	}

	void StopAnimation()
	{
		if (!animation.isPlaying)
			return;

		if (!useFade[currentAnimationIdx])
			return;

		if (!animation.isPlaying)
			return;

		animation.Stop(animationList[currentAnimationIdx - 1]);
		// Fades alpha from 1 to 0 over fadeDuration and marks that the next started clip should
		// fade back in.
		numericProcess = new NumericProcess(1, 0, fadeDuration);
		fade = true;
	}

	void StartAnimation()
	{
		switch(animationTypes[currentAnimationIdx])
		{
		case CutSceneAnimationStyle.QUEUE_START_INSTANT:
			animation.PlayQueued(animationList[currentAnimationIdx], QueueMode.PlayNow, PlayMode.StopAll);
			break;
		case CutSceneAnimationStyle.QUEUE_START:
			if (currentAnimationIdx > 0 && animationList[currentAnimationIdx - 1] != string.Empty)
				animation.Stop(animationList[currentAnimationIdx - 1]);
			animation.PlayQueued(animationList[currentAnimationIdx], QueueMode.CompleteOthers, PlayMode.StopAll);
			break;
		case CutSceneAnimationStyle.QUEUE:
		case CutSceneAnimationStyle.QUEUE_END:
			animation.PlayQueued(animationList[currentAnimationIdx], QueueMode.CompleteOthers, PlayMode.StopAll);
			break;
		case CutSceneAnimationStyle.STOP_OTHERS:
			animation.Play(animationList[currentAnimationIdx], AnimationPlayMode.Stop);
			break;
		case CutSceneAnimationStyle.WAIT:
			animation.Play(animationList[currentAnimationIdx], AnimationPlayMode.Queue);
			break;
		}

		if (fade)
		{
			numericProcess = new NumericProcess(0, 1, fadeDuration);
			fade = false;
		}
	}

	void Awake()
	{
		// The process is created already ended, so Update does nothing until a fade is requested.
		numericProcess = new NumericProcess(1, 0, fadeDuration);
		numericProcess.ForceEnd();
	}

	void Update()
	{
		if (numericProcess.IsFinished()) { return; }

		numericProcess.Update();

		// Alpha follows the process value; this needs a renderer on the same object.
		Color newcolor = renderer.material.color;
		newcolor.a = numericProcess.GetCurrentValue();

		renderer.material.color = newcolor;
	}
}
