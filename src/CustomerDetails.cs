using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

/// <summary>
/// One zombie type from fldata: its identity from a CustomerData/Customer node and its tuning
/// values from the CustomerData/Attributes node whose custIdx matches _index.
/// </summary>
public class CustomerDetails
{
	public int _index;					// number other data refers to (custIdx, level lists, rivals)
	public string _name;				// type name; lowercased it keys text and icon names
	public string _filepath;			// folder under Images/Zombies/ holding the animations
	public string _soundEscape;			// sound played when the zombie gets out of the door

	private Dictionary<string, float> _attributes = new Dictionary<string, float>();

	/// <summary>
	/// Reads &lt;Customer index="0" name="Zombie" filepath="zombie1" soundEscape="zombielaugh"/&gt;;
	/// all four attributes are required.
	/// </summary>
	public CustomerDetails(XmlNode node)
	{
		XmlAttributeCollection attribs = node.Attributes;
		_index = int.Parse(attribs.GetNamedItem("index").Value);
		_name = attribs.GetNamedItem("name").Value;
		_filepath = attribs.GetNamedItem("filepath").Value;
		_soundEscape = attribs.GetNamedItem("soundEscape").Value;
	}

	/// <summary>
	/// Takes every &lt;Attribute name="Starting Patience" value="5"/&gt; child of an Attributes
	/// node. A name given twice keeps its last value, and a later Attributes node for the same
	/// customer adds to or replaces the earlier values.
	/// </summary>
	public void SetAttributes(XmlNode node)
	{
		foreach (XmlNode child in node.ChildNodes)
		{
			if (child.Name != "Attribute")
			{
				continue;
			}

			XmlAttributeCollection attribs = child.Attributes;
			string name = attribs.GetNamedItem("name").Value;
			_attributes[name] = float.Parse(attribs.GetNamedItem("value").Value, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// The value of the named attribute, or 0 when the data never set it.
	/// </summary>
	public float GetAttributes(string name)
	{
		float value;
		if (_attributes.TryGetValue(name, out value))
		{
			return value;
		}

		return 0f;
	}
}
