using System.Collections.Generic;

/// <summary>
/// A named sequence of a filmstrip: the frames it shows, in order, as 0-based indices into the
/// animation's frame list (the XML keyframes count from 1).
/// </summary>
public class Filmstriptimelines
{
	public string name;
	public List<int> _frames = new List<int>();

	public Filmstriptimelines(string name)
	{
		this.name = name;
	}
}
