using UnityEngine;

/// <summary>
/// These values match the first four members of windowState.
/// </summary>
public enum TransitionState {
	ENTER=0,	// We are entering the screen
	NORMAL=1,	// We are in normal state
	LEAVE=2,	// We are leaving the screen
	HIDDEN=3	// We are hidden (when hidden we shouldn't be blitted and all)
};
