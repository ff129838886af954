using UnityEngine;
using System.Xml;
using System.Globalization;

/// <summary>
/// One assistant from fldata's AssistantData/Assistant nodes. _index is not in the node: the
/// QDSManager numbers assistants in file order.
/// </summary>
public class AssistantDetails
{
	public int _index;					// set by the QDSManager from the node order
	public string _name;				// profile key for the assistant's lock state
	public string _filepath;			// folder under Images/Assistant/ holding the animations
	public int _cost;					// price shown when the assistant is bought
	public int _minimumLevel;			// first level number where the locked assistant shows up
	public int _stationType;			// fldata station index of the stations it works
	public float _walkSpeed;			// walking speed in pixels per second

	/// <summary>
	/// Reads &lt;Assistant name="Igor" filepath="assistant1" cost="500" minimumLevel="3"
	/// stationType="2" walkSpeed="120"/&gt;; every attribute is required.
	/// </summary>
	public AssistantDetails(XmlNode node)
	{
		XmlAttributeCollection attribs = node.Attributes;
		_index = -1;
		_name = attribs.GetNamedItem("name").Value;
		_filepath = attribs.GetNamedItem("filepath").Value;
		_cost = int.Parse(attribs.GetNamedItem("cost").Value);
		_minimumLevel = int.Parse(attribs.GetNamedItem("minimumLevel").Value);
		_stationType = int.Parse(attribs.GetNamedItem("stationType").Value);
		_walkSpeed = float.Parse(attribs.GetNamedItem("walkSpeed").Value, CultureInfo.InvariantCulture);
	}
}
