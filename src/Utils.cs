using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;

class Utils
{
	//reserved for reseting tex2d pixels.. a little hardcoded
	public static Color TransparentClear = new Color(0.0F, 0.0F, 0.0F, 0.0F);
	public static Color[] TransparentColorArray = new Color[1048576];

	public static void ResetPixels(Texture2D tex, Color reset)
	{
		tex.SetPixels(TransparentColorArray);
	}

	public static float GetSlope(float x1, float y1, float x2, float y2)
	{
		// Equal x values give an infinite slope, and GetMovementX then returns 0. Identical points
		// give NaN.
		return (y2 - y1)/(x2 - x1);
	}

	public static float GetMovementX(float speed, float slope)
	{
		// Splits speed along the slope so that x*x + y*y == speed*speed. For speed 5 and slope
		// 4/3: 25 / (1 + 16/9) = 9, so x = 3 and GetMovementY gives 4. Both results are never
		// negative, so the caller must apply direction.
		return (float)Math.Sqrt((double) ((speed * speed) / (1 + slope*slope)));
	}

	public static float GetMovementY(float speed,float movementX)
	{
		// If movementX exceeds speed, the square root of a negative number is NaN.
		return (float)Math.Sqrt(speed*speed - movementX*movementX);
	}



	//changes the color from  implicitly to the rgb RGB value in the 0 to 1 range
	public static Color changeColor(Color from, float r, float g, float b, float a = .5F)
	{
		// Color is a struct, so from is not modified. All four channels are overwritten.
		Color c = from;
		
		c.r = r;
		c.g = g;
		c.b = b;
		c.a = a;

		return c;
	}

	public static int roundUpToNextPowerOfTwo(int x)
	{
		// Decrementing first keeps exact powers unchanged: 8 becomes 7, is filled to 7, then gives
		// 8. For 5: 4 fills to 7, giving 8. Zero gives 0. Inputs above 2^30 do not give a positive
		// result.
		x--;
		x |= x >> 1;
		x |= x >> 2;
		x |= x >> 4;
		x |= x >> 8;
		x |= x >> 16;
		x++;
		return x;
	}

	/// <summary>
	/// A group starts only when the node name contains name and no list exists yet. Later sprites
	/// join whatever their node name is, hidden and parented under _grouper, until limit is
	/// reached. Returns true only when spr was added.
	/// </summary>
	public static bool ProcessGroup(ref List<Sprite> list,ref GameObject _grouper, XMLNodeDetails det, Sprite spr,string name, int limit)
	{
		bool found = false;
		
		//there was a list created and it's too small. add a new sprite
		if(det._name.Contains(name) && list == null)
		{
			list = new List<Sprite>();
			_grouper = new GameObject();
			_grouper.name = name + " " + det._name;
		}
		if(list != null && list.Count < limit)
		{
			spr.SetVisible(false);
			spr.GetGameObject().transform.parent = _grouper.transform;
			list.Add(spr);
			found = true;
			
			if(list != null && list.Count == limit)
			{
				// Once the list is full, further calls add nothing.
				_grouper = null;
			}
		}

		return found;
	}


	public static bool ProcessGroup(ref List<Sprite2D> list,ref GameObject _grouper, XMLNodeDetails det, Sprite2D spr,string name, int limit)
	{
		bool found = false;
		
		//there was a list created and it's too small. add a new sprite
		if(det._name.Contains(name) && list == null)
		{
			list = new List<Sprite2D>();
			_grouper = new GameObject();
			_grouper.name = name + " " + det._name;
		}
		if(list != null && list.Count < limit)
		{
			spr.SetVisible(false);
			spr.GetGameObject().transform.parent = _grouper.transform;
			list.Add(spr);
			found = true;
			
			if(list != null && list.Count == limit)
			{
				_grouper = null;
			}
		}
		
		return found;
	}

	/// <summary>
	/// Points.. the ordered set of points to reference
	/// point.. the point to reference
	/// </summary>
	/// <returns><c>true</c>, if point lies within bounds of another one, <c>false</c> otherwise.</returns>
	/// <param name="coordinateList">Coordinate list.</param>
	/// <param name="point">Point.</param>
	public static bool PointInclussion(List<Vector2> coordinateList, Vector2 point )
	{
		
		int number    = coordinateList.Count;
		int i         = 0;
		int j         = 0; 
		bool _inclusiveFlag = false;
		
		// j starts at the last vertex so the first edge closes the polygon. An empty list skips
		// the loop and returns false.
		for (i = 0, j = number-1; i < number; j = i++) 
		{
			Vector2 ival = coordinateList[i];
			Vector2 jval = coordinateList[j];
			
			// The first test keeps only edges that straddle the point's horizontal line, so the
			// divisor jval.y - ival.y is never zero. The second test counts a crossing only when
			// the edge lies to the right of the point; an odd count of crossings means inside.
			if (((ival.y > point.y) != (jval.y > point.y)) && (point.x < (jval.x - ival.x) * (point.y - ival.y) / (jval.y - ival.y) + ival.x))
			{
				_inclusiveFlag = !_inclusiveFlag;
			}
		}
		
		return _inclusiveFlag;
	}

	/// <summary>
	/// Vectors the interpolate.
	/// </summary>
	/// <returns>The interpolate.</returns>
	/// <param name="ratio">Ratio.</param>
	/// <param name="p1">P1.</param>
	/// <param name="p2">P2.</param>
	public static Vector2 VectorInterpolate(float ratio, Vector2 p1, Vector2 p2)
	{
		return new Vector2() 
		{ 
			x = p1.x + ratio*(p2.x - p1.x),
			y = p1.y + ratio*(p2.y - p1.y)
		};
	}

	/// <summary>
	/// Interpolate the specified ratio, start and end.
	/// </summary>
	/// <param name="ratio">Ratio.</param>
	/// <param name="start">Start.</param>
	/// <param name="end">End.</param>
	public static float Interpolate(float ratio, float start, float end)
	{
		return start + ratio*(end - start);
	}

	/// <summary>
	/// Gets the pascal triangle.
	/// </summary>
	/// <returns>The pascal triangle.</returns>
	/// <param name="n">N.</param>
	public static List<int> GetPascalTriangle(int n)
	{
		List<int> ptriangle = new List<int>();
		
		int i;
		int line = 1;
		ptriangle.Add (1);
		List<int> _temp = new List<int>();
		for (i = 1; i <= n/2; i++)
		{
			// Multiplying before dividing keeps the value an exact integer at every step. Large n
			// overflows int.
			line *= n - i + 1;
			line /= i;
			_temp.Add(line);
			ptriangle.Add (line);
		}
		
		//if odd, we want to repeat the middle value twice
		if((n + 1) % 2 == 0)
		{
			for (int j = _temp.Count - 1; j >= 0; j--)
			{
				ptriangle.Add(_temp[j]);
			}
		}
		else //it's even, repeat only the second to middle value twice
		{
			for (int j = _temp.Count - 2; j >= 0; j--)
			{
				ptriangle.Add(_temp[j]);
			}
		}
		
		//The last value..
		ptriangle.Add (1);
		
		return ptriangle;
	}

	/// <summary>
	/// Applies the bezier given a list of (n+1) control points
	/// already consideirng the pascal triangle values given the valid n
	/// </summary>
	/// <returns>The bezier.</returns>
	/// <param name="ratio">Ratio.</param>
	/// <param name="ptriangle">Ptriangle.</param>
	/// <param name="vectors">Control points.</param>
	public static Vector2 ApplyBezier(float ratio, List<int> ptriangle, List<Vector2> vectors)
	{
		Vector2 vTemp = new Vector2(0.0F,0.0F);
		float xAxis = 0.0F;
		
		for (int i = 0; i < ptriangle.Count; i++)
		{
			int piInverse = ptriangle.Count - 1 - i;
			xAxis += (ptriangle[i] * Mathf.Pow(1 - ratio, piInverse) * Mathf.Pow(ratio, i) * (vectors[i].x));
		}
		
		vTemp.x = xAxis;
		
		xAxis = 0.0F;
		for (int i = 0; i < ptriangle.Count; i++)
		{
			int piInverse = ptriangle.Count - 1 - i;
			xAxis += (ptriangle[i] * Mathf.Pow(1 - ratio, piInverse) * Mathf.Pow(ratio, i) * (vectors[i].y));
		}
		
		vTemp.y = xAxis;
		return vTemp;
	}

	/// <summary>
	/// Gets the rise bounce conversion.
	/// Based off of http://stackoverflow.com/questions/24416024/an-algorithm-for-producing-a-bouncing-efect-when-manual-scrolling-in-a-direction
	/// </summary>
	/// <returns>The rise bounce conversion.</returns>
	/// <param name="ratio">Ratio.</param>
	public static float GetRiseBounceConversion(float ratio)
	{
		// Quadratic Bezier from 0 to 1 with its control point at 1.69, so it overshoots. At ratio
		// 0.5 it gives 0.845 + 0.25 = 1.095, and it settles back to 1 at ratio 1.
		return (2* (1-ratio) *ratio*  1.69F + (ratio*ratio));
	}

	public static Color[] ConvertTextureToGrayScale(Texture2D texture)
	{
		Color[] normalMapColors;
		float redCoefficient		= 0.30F;
		float greenCoefficient = 0.59F;
		float blueCoefficient = 0.11F;
		Color[] startingPixels = texture.GetPixels();
		normalMapColors = new Color[startingPixels.Length];

		float grayScaleValue = 0.0F;

		for(int i = 0; i < startingPixels.Length; i++)
		{
			Color currentPixel = startingPixels[i];
			// The weights sum to 1, so white (256 per channel) maps back to 1.0. Alpha is kept.
			// Only the returned array changes; the texture itself is not touched.
			int r = (int)(currentPixel.r * 256F);
			int g = (int)(currentPixel.g * 256F);
			int b = (int)(currentPixel.b * 256F);
			int gray = (int)(r * redCoefficient + g * greenCoefficient + b * blueCoefficient);

			grayScaleValue = gray / 256.0F;

			currentPixel.r = grayScaleValue;
			currentPixel.g = grayScaleValue;
			currentPixel.b = grayScaleValue;

			normalMapColors[i] = currentPixel;
		}
		return normalMapColors;
	}

	/// <summary>
	/// Swap_refs the specified param1 and param2.
	/// </summary>
	/// <param name="param1">Param1.</param>
	/// <param name="param2">Param2.</param>
	public static void swap_ref(ref System.Object param1, ref System.Object param2)
	{
		System.Object temp;
		temp = param1;
		param1 = param2;
		param2 = temp;
	}

	#region TextSplit
	/// <summary>
	/// Each line is measured by writing it into gText and reading its screen width. The word that
	/// crosses width stays on the current line. The result always ends with "\n".
	/// </summary>
	public static string TextWrapper(string s, GUIText gText, int width)
	{
		//clear the text if there is anything within it
		gText.text = string.Empty;
		string _newText = string.Empty;
		string[] words = s.Split(' ');

		List<string> wordsList = new List<string>();
		bool newList = false;
		for (int i = 0; i < words.Length; i++)
		{
			string temp = words[i].Trim();
			
			if (i == 0 || newList == true)
			{
				_newText = temp;
				newList = false;
			}
			else if (i > 0)
			{
				_newText += " " + temp;
				gText.text = _newText;	
			}
			
			// The i + 1 check stops an empty final line from being stored after the last word.
			if (gText.GetScreenRect().width > width && i + 1 < words.Length)
			{
				//store the current listing
				newList = true;
				wordsList.Add(_newText);
				_newText = string.Empty;
				gText.text = string.Empty;
			}
		}
		
		wordsList.Add(_newText);
		
		if (wordsList.Count != 0)
		{
			_newText = string.Empty;
			
			for (int i = 0; i < wordsList.Count; i++)
			{
				_newText += wordsList[i] + "\n";
			}
		}
		return _newText;
	}
	#endregion


	public static float GetDistance(Vector2 startpt, Vector2 endpt)
	{
		float fDistance = 0.0f;
		
		float fBaseSide = (endpt.x - startpt.x) * (endpt.x - startpt.x);
		float fAltitude = (endpt.y - startpt.y) * (endpt.y - startpt.y);
		
		fDistance = Mathf.Sqrt(fBaseSide + fAltitude);
		
		return fDistance;
		
	}


	//faster, but gives us the sqrd value of the distance...
	public static float GetSquaredDistance(Vector2 startpt, Vector2 endpt)
	{
		float fDistance = 0.0f;
		
		float fBaseSide = (endpt.x - startpt.x) * (endpt.x - startpt.x);
		float fAltitude = (endpt.y - startpt.y) * (endpt.y - startpt.y);
		
		fDistance = fBaseSide + fAltitude;
		
		return fDistance;
		
	}

	//simple indicator of whether or not we should evaluate the details inside
	public static bool AllowTextCreate(XMLNodeDetails det)
	{
		if(det== null)
			return false;
		
		if(!det._name.Contains("text_"))
			return false;
		
		string[] pieces = det._name.Split(new char[]{'_'});
		
		if(pieces.Length < 2)
			return false;
		
		return true;
	}

	/// <summary>
	/// Creates a curved path with two additional control points.
	/// </summary>
	/// <returns>The curved path.</returns>
	/// <param name="start">Start.</param>
	/// <param name="end">End.</param>
	public static List<Vector2> CreateCurvedPath(Vector2 start,Vector2 end)
	{
		List<Vector2> _path = new List<Vector2>();
		_path.Add(start);
		
		// The midpoint is pushed 150 down on y and the side points 50 down. The five points fit
		// ApplyBezier with GetPascalTriangle(4).
		Vector2 newEnd = new Vector2((start.x + end.x)/2, ((start.y + end.y)/2) - 150F);
		
		Vector2 firstRand = new Vector2((start.x + newEnd.x)/2, ((start.y + newEnd.y)/2) - 50F);
		
		Vector2 secondRand = new Vector2((newEnd.x + end.x)/2, ((newEnd.y + end.y)/2) - 50F);
		
		_path.Add(firstRand);
		_path.Add(newEnd);
		
		
		_path.Add(secondRand);
		
		_path.Add(end);
		
		return _path;
	}

	/// <summary>
	/// Clamp the specified value, min and max.
	/// </summary>
	/// <param name="value">Value.</param>
	/// <param name="min">Minimum.</param>
	/// <param name="max">Max.</param>
	public static float Clamp(float value, float min, float max)
	{
		if(value < min)
			return min;
		if(value > max)
			return max;
		return value;
	}

	/// <summary>
	/// Clamp the specified value, min and max.
	/// </summary>
	/// <param name="value">Value.</param>
	/// <param name="min">Minimum.</param>
	/// <param name="max">Max.</param>
	public static int Clamp(int value, int min, int max)
	{
		if(value < min)
			return min;
		if(value > max)
			return max;
		return value;
	}

	//creates a list of numbers with length count.
	public static List<int> CreateRandomList(int length = 0)
	{
		List<int> randomList = new List<int>();
		if(length == 0)
			return randomList;
		
		List<int> tempList = new List<int>();
		for(int i = 0; i < length; i++)
		{
			tempList.Add(i);
		}
		
		for(int i = 0; i < length; i++)
		{
			// Range with int arguments excludes its maximum, so pick is always a valid index.
			// Removing each pick makes the result a permutation of 0 to length - 1.
			int pick = UnityEngine.Random.Range(0, tempList.Count);
			randomList.Add(tempList[pick]);
			tempList.RemoveAt(pick);
		} 
		return randomList;
	}

	//given the max, use length of the temp generator
	//from http://stackoverflow.com/questions/5725157/non-repeating-random-numbers
	//make a list of length steps, then create a random int list of the other ints.
	public static List<int> CreateRandomListFromRange(int max, int length)
	{
		List<int> randomList = new List<int>();
		if(length == 0 || max == 0)
			return randomList;
		
		List<int> tempList = new List<int>();
		for(int i = 0; i < max; i++)
		{
			tempList.Add(i);
		}
		
		// Capping length at max keeps the picks from exhausting tempList. All values are distinct
		// and lie in 0 to max - 1.
		if(max < length)
			length = max;
		
		for(int i = 0; i < length; i++)
		{
			int pick = UnityEngine.Random.Range(0, tempList.Count);
			randomList.Add(tempList[pick]);
			tempList.RemoveAt(pick);
		} 
		return randomList;
	}

	/// <summary>
	/// Checks if 2 coordinates intersect
	/// </summary>
	/// <returns><c>true</c>, if intersection was checked, <c>false</c> otherwise.</returns>
	/// <param name="x1">The x coordinate.</param>
	/// <param name="w1">The width of the first coordinate.</param>
	/// <param name="x2">Second 'x' coordinate.</param>
	/// <param name="w2">Second width coordinate.</param>
	public static bool CheckIntersection(float x1, float w1, float x2, float w2)
	{
		bool intersect = false;

		// Inclusive 1D overlap. The else branch catches the case where the second span lies inside
		// the first: x1 = 0, w1 = 10 with x2 = 2, w2 = 3 gives true. Spans that only touch count
		// as overlapping.
		if ((x1 >= x2 && x1 <= x2 + w2) || (x1 + w1 >= x2 && x1 + w1 <= x2 + w2))
		{
			intersect = true;
		}
		else
		{
			intersect =	((x2 >= x1 && x2 <= x1 + w1) || (x2 + w2 >= x1 && x2 + w2 <= x1 + w1));
		}

		return intersect;
	}

	public static bool CheckRectIntersection(Rect rec1, Rect rec2)
	{
		bool intersect = false;

		//top left position

		if((rec1.x >= rec2.x && rec1.x <= (rec2.x + rec2.width) )
		   || ( (rec1.x + rec1.width) >= rec2.x) && (rec1.x + rec1.width) <= (rec2.x + rec2.width) ) 
		{
			if((rec1.y >= rec2.y && rec1.y <= (rec2.y + rec2.height) )
			   || ( (rec1.y + rec1.height) >= rec2.y) && (rec1.y + rec1.height) <= (rec2.y + rec2.height) ) 
			{
				intersect = true;
			}
			else
			{
				intersect = false;
			}
		}

		if(!intersect)
		{
			intersect =  CheckIntersection(rec1.x, rec1.width, rec2.x, rec2.width);

			if(intersect)
			{
				intersect = CheckIntersection(rec1.y, rec1.height, rec2.y, rec2.height);
			}
		}

		return intersect;
	}

}
