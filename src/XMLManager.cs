/*
 * Loads each character's and each zombie's animation XML into dictionaries keyed by animation
 * name, then hands out the parsed node lists. Every folder holds an xmllist file naming its
 * animations; each named file is parsed once for frame nodes and once for timeline nodes.
 * LoadCharacterAnimations or LoadZombieAnimations must run before the matching getters, because
 * the dictionaries stay null until then. The getters index straight into the dictionaries, so a
 * missing animation name or zombie id throws rather than returning null.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class XMLManager
{

    Dictionary<string, List<XmlNode>> _bonnieAnimations;
    Dictionary<string, List<XmlNode>> _bonnieUpgradeAnimations;
    Dictionary<string, List<XmlNode>> _johnnyAnimations;
    Dictionary<string, List<XmlNode>> _bonnieTimelines;
    Dictionary<string, List<XmlNode>> _bonnieUpgradeTimelines;
    Dictionary<string, List<XmlNode>> _johnnyTimelines;

    Dictionary<string, Dictionary<string, List<XmlNode>>> _zombieAnimations;
    Dictionary<string, Dictionary<string, List<XmlNode>>> _zombieTimelines;

    public XMLManager()
    {

    }
    public void LoadCharacterAnimations()
    {
        _bonnieAnimations = LoadAnimationSprite("Images/Characters/bonnie/xml");
        _bonnieUpgradeAnimations = LoadAnimationSprite("Images/Characters/bonnieupgrade/xml");
        _johnnyAnimations = LoadAnimationSprite("Images/Characters/johnny/xml");

        _bonnieTimelines = LoadAnimationTimeline("Images/Characters/bonnie/xml");
        _bonnieUpgradeTimelines = LoadAnimationTimeline("Images/Characters/bonnieupgrade/xml");
        _johnnyTimelines = LoadAnimationTimeline("Images/Characters/johnny/xml");
    }

    public void LoadZombieAnimations()
    {
        _zombieAnimations = new Dictionary<string, Dictionary<string, List<XmlNode>>>();
        _zombieTimelines = new Dictionary<string, Dictionary<string, List<XmlNode>>>();

        // Builds keys "zombie1" through "zombie10", so the zombieID passed to GetZombieAnimation
        // and GetZombieTimelines must use that exact form.
        for (int i = 1; i <= 10; i++)
        {
            string zombiename = "zombie" + i;
            string xmlpath = "Images/Zombies/" + zombiename + "/xml";

            _zombieAnimations.Add(zombiename, LoadAnimationSprite(xmlpath));
            _zombieTimelines.Add(zombiename, LoadAnimationTimeline(xmlpath));
        }
    }

    Dictionary<string, List<XmlNode>> LoadAnimationSprite(string masterListPath)
    {
        return LoadXMLInfo(masterListPath, "framelist", "frame");
    }

    Dictionary<string, List<XmlNode>> LoadAnimationTimeline(string masterListPath)
    {
        return LoadXMLInfo(masterListPath, "sequence", "timeline");
    }

    /// <summary>
    /// Reads masterListPath + "/xmllist" for item names, then parses each listed file with the
    /// given tag and elementName, so frames and timelines share this one loader.
    /// </summary>
    Dictionary<string, List<XmlNode>> LoadXMLInfo(string masterListPath, string tag, string elementName)
    {
        Dictionary<string, List<XmlNode>> animations = new Dictionary<string, List<XmlNode>>();
        List<XmlNode> xmlNodes = XMLParser.ParseXMLByElementName(masterListPath + "/xmllist", "XMLList", "item");

        foreach (XmlNode node in xmlNodes)
        {
            string name = node.Attributes.GetNamedItem("name").Value;
            // The warning is only logged; the Add below still throws ArgumentException on the same
            // key, so a duplicate name ends the whole load.
            if (animations.ContainsKey(name))
            {
                UnityEngine.Debug.LogWarning(masterListPath + " ALREADY CONTAINS KEY " + name);
            }

            // Each item's file sits in the same folder, at masterListPath + "/" + name.
            animations.Add(name, XMLParser.ParseXMLByElementName(masterListPath + "/" + name, tag, elementName));
        }
        return animations;
    }

    /// <summary>
    /// An unrecognised characterName returns null, but a known character with an unknown
    /// animationName throws KeyNotFoundException.
    /// </summary>
    public List<XmlNode> GetCharacterAnimation(string animationName, string characterName)
    {
        switch (characterName)
        {
            case "bonnie":
                return _bonnieAnimations[animationName];
            case "bonnieupgrade":
                return _bonnieUpgradeAnimations[animationName];
            case "johnny":
                return _johnnyAnimations[animationName];
        }
        return null;
    }

    public List<XmlNode> GetCharacterTimelines(string animationName, string characterName)
    {
        switch (characterName)
        {
            case "bonnie":
                return _bonnieTimelines[animationName];
            case "bonnieupgrade":
                return _bonnieUpgradeTimelines[animationName];
            case "johnny":
                return _johnnyTimelines[animationName];
        }
        return null;
    }

    /// <summary>
    /// Throws NullReferenceException if LoadZombieAnimations has not run, and KeyNotFoundException
    /// for an unknown zombie or animation.
    /// </summary>
    public List<XmlNode> GetZombieAnimation(string animationName, string zombieID)
    {
        return _zombieAnimations[zombieID][animationName];
    }

    public List<XmlNode> GetZombieTimelines(string animationName, string zombieID)
    {
        return _zombieTimelines[zombieID][animationName];
    }
}
