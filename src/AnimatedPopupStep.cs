/*
 * Holds one step of an animated popup read from an XML element. SetValues resets every field
 * except batch to defaults, then fills the fields named by the element's attributes. Clear drops
 * the strings and the batch list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public struct AnimatedPopupStep
{
    public AnimatedPopupType type;
    public string name;
    public string clip;
    public bool queue;
    public float duration;
    public float x;
    public float y;
    public float fromX;
    public float fromY;
    public float alphaFrom;
    public float alphaTo;
    /// <summary>
    /// Filled only for play_batch and hide_batch steps, with the names of the element's child
    /// nodes.
    /// </summary>
    public List<string> batch;

    /// <summary>
    /// This is a struct, so Clear changes only the copy it is called on.
    /// </summary>
    public void Clear()
    {
        name = null;
        clip = null;

        if (batch != null)
        {
            batch.Clear();
            batch = null;
        }
    }

    public void SetValues(System.Xml.XmlNode node)
    {
        // batch is not reset here. A reused value keeps its old list unless the parsed type is a
        // batch type.
        type = AnimatedPopupType.show;
	    name = string.Empty;
	    clip = string.Empty;
	    queue = false;
	    duration = 0f;
	    x = 0f;
	    y = 0f;
	    fromX = 0f;
	    fromY = 0f;
	    alphaFrom = 0f;
	    alphaTo = 0f;

	    foreach (System.Xml.XmlAttribute att in node.Attributes)
        {
            switch (att.Name)
            {
                // Enum.Parse, bool.Parse and float.Parse throw on unknown or malformed values, and
                // float.Parse uses the invariant culture's decimal separator. Unrecognised
                // attribute names are ignored.
                case "type": type = (AnimatedPopupType)Enum.Parse(typeof(AnimatedPopupType), att.Value); break;
                case "name": name = att.Value; break;
                case "clip": clip = att.Value; break;
                case "queue": queue = bool.Parse(att.Value); break;
                case "duration": duration = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                case "x": x = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                case "y": y = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                case "fromX": fromX = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                case "fromY": fromY = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                case "alphaFrom": alphaFrom = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                case "alphaTo": alphaTo = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
            }

            // This check runs inside the attribute loop, so the list is rebuilt after every
            // attribute once the type is a batch type. Attributes listed before "type" are still
            // checked against the default show type.
            if (type == AnimatedPopupType.play_batch || type == AnimatedPopupType.hide_batch)
            {
                batch = new List<string>();

                // Enumerating an XmlNode visits all of its child nodes, so text or comment
                // children add names such as "#text" too.
                foreach (System.Xml.XmlNode n in node)
                {
                    batch.Add(n.Name);
                }
            }
        }
        
    }
}
