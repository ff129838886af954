/*
 * Holds one frame's four corner UV coordinates together with its center and size.
 */
using UnityEngine;

public struct Frame
{
	public Vector2 _topLeftUv;
	public Vector2 _topRightUv;
	public Vector2 _bottomRightUv;
	public Vector2 _bottomLeftUv;
	public Vector2 _center;
	public Vector2 _size;
}
