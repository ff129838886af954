using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Depth order of the parts drawn at one station, front-most last: entries such as "station",
/// "client" and "extra", in the order stationsOrdering lists them.
/// </summary>
public class CustomerLayering
{
	public string _name;				// station name with its spaces removed
	public List<string> _arrangment = new List<string>();

	public CustomerLayering()
	{
		_name = string.Empty;
	}
}
