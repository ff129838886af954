/*
 * Four grave states with explicit values 0 to 3, set independently of their order.
 */
using UnityEngine;

public enum GRAVE_states{
	OPENED=0,
	CLOSED=1,
	WITHSAND=2,
	WITHSAND_MID=3
}
