/*
 * Two small helpers around System.Xml. WriterUtils writes vectors and colors as one element whose
 * components are string attributes. XMLParser reads layout files loaded from Resources: both parse
 * methods collect the direct children named elementname beneath every element named tag, returned
 * as a list or keyed by their Name attribute. GetNodeDetails turns one such child into an
 * XMLNodeDetails with its box and the bare image file name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class WriterUtils
{
	public WriterUtils()
	{
	}
	
	public static void WriteVector(XmlWriter writer, Vector3 vector, string elementName)
	{
        writer.WriteStartElement(elementName);
		writer.WriteStartAttribute("x");
		// Each component goes through float.ToString, so the text follows the current culture's
		// number format.
		writer.WriteValue(vector.x.ToString());
		writer.WriteEndAttribute();
		writer.WriteStartAttribute("y");
		writer.WriteValue(vector.y.ToString());
		writer.WriteEndAttribute();
		writer.WriteStartAttribute("z");
		writer.WriteValue(vector.z.ToString());
		writer.WriteEndAttribute();
		writer.WriteEndElement();
	}
	
	public static void WriteVector(XmlWriter writer, Vector2 vector, string elementName)
	{
        writer.WriteStartElement(elementName);
		writer.WriteStartAttribute("x");
		writer.WriteValue(vector.x.ToString());
		writer.WriteEndAttribute();
		writer.WriteStartAttribute("y");
		writer.WriteValue(vector.y.ToString());
		writer.WriteEndAttribute();
		writer.WriteEndElement();
	}
	
	public static void WriteAttribute(XmlWriter writer, string name, string value)
	{
		writer.WriteStartAttribute(name);
		writer.WriteValue(value);
		writer.WriteEndAttribute();
	}
	
	public static void WriteColor(XmlWriter writer, string elementName, Color color)
	{
		writer.WriteStartElement(elementName);
		WriteAttribute(writer, "r", color.r.ToString());
		WriteAttribute(writer, "g", color.g.ToString());
		WriteAttribute(writer, "b", color.b.ToString());
		WriteAttribute(writer, "a", color.a.ToString());
		writer.WriteEndElement();
	}
}

class XMLNodeDetails
{
	public string _name;
	public int _x;
	public int _y;
	public int _width;
	public int _height;
	public string _filename;
	
	public XMLNodeDetails()
	{
		_name = null;
		_filename = null;
		_x = 0;
		_y = 0;
		_width = 0;
		_height = 0;
	}
}

class XMLParser
{
	public XMLParser()
	{
	}
	
	public static List<XmlNode> ParseXMLByElementName(string toParse, string tag, string elementname)
	{
		// The resource path is logged when the load returns null; the load is then repeated to get
		// its text.
		if (Resources.Load(toParse) == null)
		{
			Debug.Log(toParse);
		}
		string text = Resources.Load(toParse).ToString();
		
		XmlDocument doc = new XmlDocument();
		// A null resolver keeps LoadXml from fetching external DTDs or entities.
		doc.XmlResolver = null;
		doc.LoadXml(text);
		
		List<XmlNode> ret = new List<XmlNode>();
		
		XmlNodeList list = doc.GetElementsByTagName(tag);
		// Only direct children of each matching element are examined, in document order; deeper
		// descendants with the same name are not collected.
		foreach (XmlNode node in list)
		{
			foreach (XmlNode childnode in node)
			{
				if (elementname.Equals(childnode.Name))
				{
					ret.Add(childnode);
				}
			}
		}
		return ret;
	}

    public static Dictionary<string, XmlNode> ParseXMLByElementNameMap(string toParse, string tag, string elementname)
    {
        if (Resources.Load(toParse) == null)
        {
            Debug.Log(toParse);
        }
        string text = Resources.Load(toParse).ToString();

        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(text);

        Dictionary<string, XmlNode> ret = new Dictionary<string, XmlNode>();

        XmlNodeList list = doc.GetElementsByTagName(tag);
        foreach (XmlNode node in list)
        {
            foreach (XmlNode childnode in node)
            {
                if (elementname.Equals(childnode.Name))
                {
                    // Keyed by the Name attribute; Dictionary.Add throws ArgumentException when
                    // two children share a name.
                    ret.Add(childnode.Attributes.GetNamedItem("Name").Value, childnode);
                }
            }
        }
        return ret;
    }
	
	public static XMLNodeDetails GetNodeDetails(XmlNode node)
	{
		XMLNodeDetails ret = new XMLNodeDetails();
		XmlAttributeCollection att = node.Attributes;
		ret._name = att.GetNamedItem("Name").Value;
		// int.Parse throws FormatException on a value such as "10.5", so positions and sizes must
		// be whole numbers in the file.
		ret._x = int.Parse(att.GetNamedItem("Canvas.Left").Value);
		ret._y = int.Parse(att.GetNamedItem("Canvas.Top").Value);
		ret._width = int.Parse(att.GetNamedItem("Width").Value);
		ret._height = int.Parse(att.GetNamedItem("Height").Value);
		// The image comes from the first child of the first child, so the node must have that
		// nesting with an ImageSource attribute on the inner element.
		XmlNode grid = node.FirstChild;
		XmlNode image = grid.FirstChild;
		XmlAttributeCollection tex = image.Attributes;
		string file = tex.GetNamedItem("ImageSource").Value;
		// Everything up to each backslash is cut away, then everything from the first dot:
		// "Stations\anvil.png" becomes "anvil". A name starting with a dot keeps it, since only
		// idx2 > 0 cuts.
		int idx = file.IndexOf('\\');
		while (idx != -1)
		{
			file = file.Remove(0,idx + 1);
			idx = file.IndexOf('\\');
		}
		int idx2 = file.IndexOf('.');
		if (idx2 > 0)
		{
			file = file.Substring(0, idx2);
		}
		ret._filename = file;
		return ret;
	}
}
