/*
 * Three hook states; ENTERING is 0, so default(HookState) is ENTERING, not IDLE.
 */
using UnityEngine;

public enum HookState{
	ENTERING=0,
	LEAVING=1,
	IDLE=2
};
