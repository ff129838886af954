/*
 * Three power-ups with explicit values 0 to 2.
 */
using UnityEngine;

public enum POWERUPS{
	HYPNOTIC=0,
	GARLIC=1,
	HOLYWATER=2
}
