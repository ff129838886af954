/*
 * Mutable pair of float coordinates that defaults to the origin.
 */
using UnityEngine;

public class Point
{
	public float x;

	public float y;

	public Point()
	{
		this.x = 0f;
		this.y = 0f;
	}

	public Point(float ix, float iy)
	{
		this.x = ix;
		this.y = iy;
	}
}
