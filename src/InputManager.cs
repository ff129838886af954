/*
 * Routes mouse events to handlers registered per input layer. Every eInputLayers value goes into
 * _inputPriorities in Enum.GetValues order, which is ascending by underlying value, and gets a
 * LayerControl defaulting to PROCESS_BELOW_LAYERS. PushLayer attaches a handler and sets that
 * control. MouseDown, MouseUp and MouseMove walk the priority list, call each pushed handler and
 * stop early according to its control. Dispatch order thus follows the enum, not the push order,
 * which only GetTopLayer and PrintLayers use.
 */
using UnityEngine;
using System.Collections.Generic;

/*
 * Monitoring of input layers 
 */
class InputManager
{
    /// <summary>
    /// Control for every layer, pushed or not; it survives PopLayer and ClearLayer and is
    /// overwritten on the next push.
    /// </summary>
    Dictionary<eInputLayers, LayerControl> _inputDictionary;
    List<eInputLayers> _inputPriorities;

    /// <summary>
    /// Push order, used only by GetTopLayer and PrintLayers.
    /// </summary>
    List<eInputLayers> _pushedLayers;
    Dictionary<eInputLayers, InputHandler> _pushedHandlers;

    public InputManager()
    {
        _inputPriorities = new List<eInputLayers>();
        _inputDictionary = new Dictionary<eInputLayers, LayerControl>();
        foreach (eInputLayers temp in System.Enum.GetValues(typeof(eInputLayers)))
        {
            _inputDictionary.Add(temp, LayerControl.PROCESS_BELOW_LAYERS);
            _inputPriorities.Add(temp);
        }

        _pushedLayers = new List<eInputLayers>();
        _pushedHandlers = new Dictionary<eInputLayers, InputHandler>();
    }

    /// <summary>
    /// Drops all handlers but keeps each layer's control value.
    /// </summary>
    public void ClearLayer()
    {
        _pushedHandlers.Clear();
        _pushedLayers.Clear();
    }

    public bool LayerExist(eInputLayers layer)
    {
        return _pushedHandlers.ContainsKey(layer);
    }

    /// <summary>
    /// A layer already pushed is ignored entirely, including the new handler and control; pop it
    /// first to replace them.
    /// </summary>
    public void PushLayer(eInputLayers layer, InputHandler handler, LayerControl acceptInput)
    {
        if (_pushedLayers.Contains(layer))
            return;
        _inputDictionary[layer] = acceptInput;
        _pushedHandlers.Add(layer, handler);
        _pushedLayers.Add(layer);
    }

    public void PopLayer(eInputLayers layer)
    {
        if (_pushedHandlers.ContainsKey(layer))
        {
            _pushedHandlers.Remove(layer);
            _pushedLayers.Remove(layer);
        }
    }

    /// <summary>
    /// For a layer not yet pushed, this value is overwritten by the next PushLayer.
    /// </summary>
    public void UpdateLayer(eInputLayers layer, LayerControl acceptInput)
    {
        _inputDictionary[layer] = acceptInput;
    }

    public LayerControl GetLayerControl(eInputLayers layer)
    {
        if (_inputDictionary.ContainsKey(layer))
            return _inputDictionary[layer];
        return LayerControl.PROCESS_BELOW_LAYERS;
    }

    /// <summary>
    /// Acts only on the frame Fire1 goes down and passes the raw, unscaled mouse position;
    /// PROCESS_BELOW_LAYERS never stops the pass.
    /// </summary>
    public void MouseDown()
    {
        bool hit = false;
        if (Input.GetButtonDown("Fire1"))
        {
            for (int i = 0; i < _inputPriorities.Count; i++)
            {
                if (_pushedHandlers.ContainsKey(_inputPriorities[i]))
                {
                    hit = _pushedHandlers[_inputPriorities[i]].MouseDown(Input.mousePosition.x, Input.mousePosition.y);
                    // PROCESS_THIS_LAYER_ONLY stops the pass after this handler.
                    // PROCESS_THIS_LAYER_IF_HIT stops it only on a hit; otherwise later layers are
                    // tried.
                    if (_inputDictionary[_inputPriorities[i]] == LayerControl.PROCESS_THIS_LAYER_ONLY ||
                        (_inputDictionary[_inputPriorities[i]] == LayerControl.PROCESS_THIS_LAYER_IF_HIT && hit == true))
                        return;
                }
            }
        }
    }

    public void MouseUp()
    {
        if (Input.GetButtonUp("Fire1"))
        {
            for (int i = 0; i < _inputPriorities.Count; i++)
            {
                if (_pushedHandlers.ContainsKey(_inputPriorities[i]))
                {
                    _pushedHandlers[_inputPriorities[i]].MouseUp(Input.mousePosition.x, Input.mousePosition.y);
                    // Up and move ignore hits; only PROCESS_THIS_LAYER_ONLY stops them.
                    if (_inputDictionary[_inputPriorities[i]] == LayerControl.PROCESS_THIS_LAYER_ONLY)
                        return;
                }
            }
        }
    }

    /// <summary>
    /// Unlike the other two, it has no Fire1 check and forwards on every call.
    /// </summary>
    public void MouseMove()
    {
        for (int i = 0; i < _inputPriorities.Count; i++)
        {
            if (_pushedHandlers.ContainsKey(_inputPriorities[i]))
            {
                _pushedHandlers[_inputPriorities[i]].MouseMove(Input.mousePosition.x, Input.mousePosition.y);
                if (_inputDictionary[_inputPriorities[i]] == LayerControl.PROCESS_THIS_LAYER_ONLY)
                    return;
            }
        }
    }

    /// <summary>
    /// Most recently pushed layer still present, or MAINGAME when none are pushed.
    /// </summary>
    public eInputLayers GetTopLayer()
    {
        if (_pushedLayers.Count > 0)
            return _pushedLayers[_pushedLayers.Count - 1];
        return eInputLayers.MAINGAME;
    }

    /// <summary>
    /// Logs the pushed layers in push order, then each one with its control.
    /// </summary>
    public void PrintLayers()
    {
        string print = "INPUT LAYERS: ";
        foreach (eInputLayers layer in _pushedLayers)
        {
            print = print + layer.ToString() + ", ";
        }
        Debug.Log(print);
        string total = print;
        print = "";
        foreach (eInputLayers layer in _pushedLayers)
        {
            print = layer.ToString() + ": " + GetLayerControl(layer).ToString();
            Debug.Log(print);
            total += print;
        }

        Singleton.GetInstance().SetDebugText(print);
    }

    public int GetLayerCount()
    {
        return _pushedLayers.Count;
    }
}
