/*
 * Plays entrance items one after another with overlap. The Add methods append items with fixed
 * tweens and timings, and Play primes every item. Each Update advances the active items and admits
 * the next one once the newest item's queue time has passed. When nothing is active and the last
 * item has been admitted, an optional callback is looked up by name on a parent object through
 * reflection.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Linq;

public class FadeEntranceQueue {
    private List<FadeEntranceItem> _queueList;
    private List<FadeEntranceItem> _playList;
    /// <summary>
    /// Ended items are collected here and removed after the update loop, not while it iterates.
    /// </summary>
    private List<FadeEntranceItem> _destroyList;
    private bool _playing;

    private int _currentQueue;

    private string _callbackFunction;
    private object _parent;
    private object[] _parameters;
    private bool _hasCallback;

    
    public FadeEntranceQueue()
    {
        _queueList = new List<FadeEntranceItem>();
        _playList = new List<FadeEntranceItem>();
        _destroyList = new List<FadeEntranceItem>();
        _playing = false;
    }
    
    public bool IsPlaying()
    {
        return _playing;
    }
    
    public void AddTownImage(Sprite spr){
        // Each town image fades for 0.2 s, and the next item is admitted 0.2 s after it starts.
        _queueList.Add(new FadeEntranceItem(spr, FadeEntranceTweenType.FADE_DOWNWARD_BOUNCE, 0.2f, 0.2f));
    }
    
    public void AddFingerPuppets(AnimatedSprite aspr){
        _queueList.Add(new FadeEntranceItem(aspr, FadeEntranceTweenType.FADE_UPWARD, 0.2f, 0.0f));
    }
    
    public void AddFingerPuppets(AnimatedSprite3D aspr){
        _queueList.Add(new FadeEntranceItem(aspr, FadeEntranceTweenType.FADE_UPWARD, 0.3f, 0.0f));
    }
    
    public void AddLevelButton(Sprite spr){
        _queueList.Add(new FadeEntranceItem(spr, FadeEntranceTweenType.SHOW, 0.0f, 0.05f));
    }

    public void Play()
    {
        if (_queueList.Count == 0)
        {
            Debug.LogWarning("[FadeEntranceQueue] Queue list is empty.");
            return;
        }

        _playing = true;
        _currentQueue = 0;

        _playList.Add(_queueList[0]);

        for (int i = 0; i < _queueList.Count; i++)
        {
            // Every item is played here, so later ones already sit in their hidden or transparent
            // start state. Their timers only run once they are admitted to _playList.
            _queueList[i].Play();
        }
    }

    public void Update()
    {
        if (!_playing)
        {
            return;
        }

        for (int i = 0; i < _playList.Count; i++)
        {
            _playList[i].Update();

            if (_playList[i].HasEnded())
            {
                _destroyList.Add(_playList[i]);
            }
        }

        for (int i = 0; i < _destroyList.Count; i++)
        {
            _playList.Remove(_destroyList[i]);
        }

        _destroyList.Clear();

        //If the current project isn't queued anymore, add the next project...
        if (!_queueList[_currentQueue].IsQueued() && _queueList.Count - 1 > _currentQueue)
        {
            _currentQueue++;
            _playList.Add(_queueList[_currentQueue]);
        }

        if (_playList.Count == 0 && (_queueList.Count <= _currentQueue + 1))
        {
            if (_hasCallback)
            {
                // Type.GetMethod(string) finds only public methods; if the name is not found, the
                // call is skipped silently.
                var cback = _parent.GetType().GetMethod(_callbackFunction);

                if (cback != null)
                {
                    cback.Invoke(_parent, _parameters);
                }
            }
            _playing = false;
        }
    }

    public void Stop()
    {
        if (!_playing)
        {
            return;
        }

        _playing = false;
        Clear();
    }

    public void SetCallBack(string cback, object parent, object[] param = null)
    {
        _hasCallback = true;
        _parameters = param;
        _callbackFunction = cback;
        _parent = parent;
    }

    /// <summary>
    /// The stored parent and parameters remain until they are replaced.
    /// </summary>
    public void RemoveCallBack()
    {
        _hasCallback = false;
        _callbackFunction = string.Empty;
    }

    /// <summary>
    /// Empties every list, so new Add calls are needed before Play can run again.
    /// </summary>
    public void Clear()
    {
        _playing = false;
        _playList.Clear();
        _destroyList.Clear();

        for (int i = 0; i < _queueList.Count; i++)
        {
            _queueList[i].Clear();
        }

        _queueList.Clear();
    }
}
