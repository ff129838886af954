using UnityEngine;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The table of every text shown to the player, read from one XML resource of the form
/// &lt;TextBank&gt;&lt;String id="PLAY"&gt;PLAY&lt;/String&gt;...&lt;/TextBank&gt;. The element
/// text is kept exactly as written; a later String with the same id replaces an earlier one.
/// </summary>
class StringManager
{
	private Dictionary<string, string> _strings = new Dictionary<string, string>();

	public StringManager(string resourceName)
	{
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml(Resources.Load(resourceName).ToString());

		foreach (XmlNode node in doc.DocumentElement)
		{
			if (node.Name == "String")
			{
				_strings[node.Attributes.GetNamedItem("id").Value] = node.InnerText;
			}
		}
	}

	/// <summary>
	/// A key missing from the table gives null, which callers such as TutorialNode test for.
	/// </summary>
	public string GetStringFromTable(string key)
	{
		string text;
		if (_strings.TryGetValue(key, out text))
		{
			return text;
		}
		return null;
	}
}
