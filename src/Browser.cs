/*
 * Reads named survey links from bfdata.xml in the working directory and opens each one in the
 * system browser at most once per Browser instance. If the file is absent, both dictionaries stay
 * empty and OpenNamedURL does nothing.
 */
using System.IO;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class Browser 
{
	public Dictionary<string, string> _links = new Dictionary<string, string>();
	public Dictionary<string, bool> _linksTriggered = new Dictionary<string, bool>();
	
	public Browser()
	{
		string currentDir = Directory.GetCurrentDirectory();
		
		if(!File.Exists(currentDir + "/bfdata.xml"))
		{
			Debug.Log("FILE DOES NOT EXIST: " + currentDir + "/bfdata.xml");
			return;
		}
		
		XmlDocument doc = new XmlDocument();
		// With no resolver, external DTDs and entities named in the file are not fetched.
		doc.XmlResolver = null;
		doc.Load(currentDir + "/bfdata.xml");
		
		XmlNodeList linkNodes = doc.GetElementsByTagName("surveylink");
		foreach(XmlNode node in linkNodes)
		{
			string linkName = node.Attributes.GetNamedItem("name").Value;
			string linkUrl = node.Attributes.GetNamedItem("url").Value;
			
			// Dictionary.Add throws on a repeated name, so each surveylink name must be unique,
			// and both the name and url attributes must be present.
			_links.Add(linkName, linkUrl);
			_linksTriggered.Add(linkName, false);
		}
	}
	
	public void OpenNamedURL(string name)
	{
		if(!_links.ContainsKey(name))
		{
			return;
		}
		
		// Later calls with the same name are ignored.
		if(_linksTriggered[name] == false)
		{
			Application.OpenURL(_links[name]);
			_linksTriggered[name] = true;
		}
	}
}
