using UnityEngine;

/// <summary>
/// One filler image of a level layout: the image name and its rectangle in layout pixels, top-left
/// corner and size, with y growing downward.
/// </summary>
public class FillerData
{
	public string _file;
	public float _x;
	public float _y;
	public float _w;
	public float _h;

	public FillerData(string name, int x, int y, int w, int h)
	{
		_file = name;
		_x = x;
		_y = y;
		_w = w;
		_h = h;
	}
}
