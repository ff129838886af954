using UnityEngine;

//Layer control States
public enum LayerControl
{
    PROCESS_THIS_LAYER_ONLY = 0, // Only this layer will receive input, and all others will be blocked
    PROCESS_THIS_LAYER_IF_HIT = 1, // Non-popups (normal scenes).
    PROCESS_BELOW_LAYERS = 2, // Used by pop-ups as well as by tutorial so that other layers are accessible
};
