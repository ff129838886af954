/*
 * Five makeup kinds with explicit values 0 to 4.
 */
using UnityEngine;

public enum MakeupType
{
    POWDER = 0,
    COTTONBALL = 1,
    MUZZLE = 2,
    EARING = 3,
    eye = 4,
};
