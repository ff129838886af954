/*
 * Builds lookup tables from XML in its constructor and writes tuning numbers into static
 * ConsVariable fields. The tables are station draw-order layering, station details keyed by
 * space-stripped name, customer and assistant details keyed by name, and microgames keyed by type.
 * Order matters in the constructor: PopulateCustomerPool calls GetAttributesOfCustomer only after
 * every customer is in the map, because attributes are matched to customers by index. Lookups by
 * index scan the dictionary values one by one. Dictionary.Add throws on a repeated key, so the XML
 * must not repeat a layer, station, customer or assistant name, or a defined microgame type.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;


// -------------------------------------------------------------
// -------------------------------------------------------------
internal class QDSManager
{
    /// <summary>
    /// Read from the Cashdata nodes. When there are several, the last one wins.
    /// </summary>
    public int _cleanStationBonus = 0;
    /// <summary>
    /// Raw nodes are read once in the constructor and then consumed by PopulateStationPool and
    /// PopulateCustomerPool.
    /// </summary>
    public List<XmlNode> stationNodes = new List<XmlNode>();
    public List<XmlNode> customerNodes = new List<XmlNode>();
    /// <summary>
    /// Keyed by layer name with spaces removed. Each value holds the layer's "order" attribute
    /// split on ':'.
    /// </summary>
    public Dictionary<string, CustomerLayering> _zombieStationLayering = new Dictionary<string, CustomerLayering>();
    public Dictionary<string, StationDetails> _stationsDetailsMap = new Dictionary<string, StationDetails>();
    public Dictionary<string, CustomerDetails> _customerDetailsMap = new Dictionary<string, CustomerDetails>();
    public Dictionary<string, AssistantDetails> _assistantDetailsMap = new Dictionary<string, AssistantDetails>();
    /// <summary>
    /// Microgames whose type is UNDEFINED are never added.
    /// </summary>
    public Dictionary<eMinigamesType, MicrogameData> _microgameDetailsMap = new Dictionary<eMinigamesType, MicrogameData>();

    public QDSManager()
    {
        // Get data from XML
        stationNodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/fldata", "Stations", "station");
        customerNodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/fldata", "CustomerData", "Customer");

        // Initialize Objects
        PopulateStationLayering();
        PopulateStationPool();
        PopulateCustomerPool();
        PopulateAssistantPool();
        PopulateMicrogamePool();
        LoadCashData();
        LoadDataConstants();
    }


    private void PopulateStationLayering()
    {
        List<XmlNode> layNodes = XMLParser.ParseXMLByElementName("Images/Stations/stationsOrdering", "Layering", "Layer");

        foreach (XmlNode node in layNodes)
        {
            XmlAttributeCollection attribs = node.Attributes;
            CustomerLayering layering = new CustomerLayering();
            layering._name = attribs.GetNamedItem("name").Value;
            // Spaces are removed so that the key matches names written with or without spaces,
            // e.g. "Front Desk" becomes "FrontDesk".
            layering._name = layering._name.Replace(" ", string.Empty);

            string order = attribs.GetNamedItem("order").Value;
            // "a:b:c" gives three entries in that order. Empty segments are kept, so "a::b" adds
            // an empty string between a and b.
            string[] orderAry = order.Split (':');

            foreach (string str in orderAry)
            {
                layering._arrangment.Add(str);
            }

            _zombieStationLayering.Add(layering._name, layering);
        }
    }


    void PopulateCustomerPool()
    {
        // Read customer details
        foreach (XmlNode node in customerNodes)
        {
            CustomerDetails customer = new CustomerDetails(node);
            _customerDetailsMap.Add(customer._name, customer);
        }

        GetAttributesOfCustomer();
    }

    private void LoadCashData()
    {
        // This local shadows the customerNodes field, which is left untouched.
        List<XmlNode> customerNodes = new List<XmlNode>();
        customerNodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/fldata", "QueueDataXML", "Cashdata");

        foreach (XmlNode node in customerNodes)
        {
            // Each Cashdata node overwrites the bonus, so the last node's value is kept.
            _cleanStationBonus = int.Parse(node.Attributes.GetNamedItem("cleanStationBonus").Value);
        }
    }


    private void LoadDataConstants()
    {
        // Load QueueDataXML
        List<XmlNode> queueDataNodes = new List<XmlNode>();
        queueDataNodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/fldata", "QueueDataXML", "DesignData");
        // Each DesignData node overwrites every constant. Every attribute must be present, since
        // GetNamedItem returns null for a missing one and reading .Value then throws.
        foreach (XmlNode node in queueDataNodes)
        {
            ConsVariable.MaxPatience = int.Parse(node.Attributes.GetNamedItem("MaxZombiePatience").Value);
            ConsVariable.PatienceAfterWhack = int.Parse(node.Attributes.GetNamedItem("PatienceAfterWhack").Value);
            ConsVariable.WalkTime = int.Parse(node.Attributes.GetNamedItem("ZombieWalkDuration").Value);
            ConsVariable.WakeZombieRate = int.Parse(node.Attributes.GetNamedItem("ZombieWakeningRate").Value);
            ConsVariable.MainCharacterSpeed = int.Parse(node.Attributes.GetNamedItem("CharacterSpeed").Value);
            ConsVariable.AssistantEntranceTime = int.Parse(node.Attributes.GetNamedItem("AssistantEntranceTime").Value);
            ConsVariable.AssistantZombieWalkTime = int.Parse(node.Attributes.GetNamedItem("AssistantCaptureTime").Value);
            ConsVariable.StretcherSpeed = int.Parse(node.Attributes.GetNamedItem("StretcherSpeed").Value);
            ConsVariable.MicrogameDuration = int.Parse(node.Attributes.GetNamedItem("MicrogameTime").Value);
            ConsVariable.MaxQueue = int.Parse(node.Attributes.GetNamedItem("MaxQueue").Value);
        }

        // Load Chase Constants from Engineering data
        List<XmlNode> engineeringDataNodes = new List<XmlNode>();
        engineeringDataNodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/fldata", "QueueDataXML", "EngineeringData");
        foreach (XmlNode node in engineeringDataNodes)
        {
            // InvariantCulture makes "0.5" parse with a dot decimal whatever the device locale is.
            ConsVariable.ChaseDistanceMargin = float.Parse(node.Attributes.GetNamedItem("ChaseCollision").Value, CultureInfo.InvariantCulture);
            ConsVariable.ChasePathUpdateRate = float.Parse(node.Attributes.GetNamedItem("ChaseUpdate").Value, CultureInfo.InvariantCulture);
        }

        // Load MicroGame Data
        List<XmlNode> microGameDataNodes = new List<XmlNode>();
        microGameDataNodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/fldata", "QueueDataXML", "MicroGameData");
        foreach (XmlNode node in microGameDataNodes)
        {
            // Loop through all elements inside the parent node and ignore anything we do not care about
            foreach (XmlNode child in node.ChildNodes)
            {
                XmlAttributeCollection nodeAttributes = child.Attributes;

                // handle stone deflection data
                if (child.Name == "StoneDef")
                {
                    ConsVariable.StoneDef_MaxPowerShots = int.Parse(nodeAttributes.GetNamedItem("MaxPowerShots").Value);
                    ConsVariable.StoneDef_PowerupChance = float.Parse(nodeAttributes.GetNamedItem("PowerupChance").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_DualChance = float.Parse(nodeAttributes.GetNamedItem("DualChance").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_TripleChance = float.Parse(nodeAttributes.GetNamedItem("TripleChance").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_ScatterSpread = float.Parse(nodeAttributes.GetNamedItem("ScatterSpread").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_ZombiesTime0 = int.Parse(nodeAttributes.GetNamedItem("ZombiesTime0").Value);
                    ConsVariable.StoneDef_ZombiesTime50 = int.Parse(nodeAttributes.GetNamedItem("ZombiesTime50").Value);
                    ConsVariable.StoneDef_ZombiesTime80 = int.Parse(nodeAttributes.GetNamedItem("ZombiesTime80").Value);
                    ConsVariable.StoneDef_MinRandomTime = float.Parse(nodeAttributes.GetNamedItem("MinRandomTime").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_MaxRandomTime = float.Parse(nodeAttributes.GetNamedItem("MaxRandomTime").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_GameTime = float.Parse(nodeAttributes.GetNamedItem("GameTime").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_HitScore = int.Parse(nodeAttributes.GetNamedItem("HitScore").Value);
                    ConsVariable.StoneDef_WalkSpeedAdjust = float.Parse(nodeAttributes.GetNamedItem("StoneSpeedAdjust").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_BulletSpeed = float.Parse(nodeAttributes.GetNamedItem("BulletSpeed").Value, CultureInfo.InvariantCulture);
                    ConsVariable.StoneDef_StunDelay = float.Parse(nodeAttributes.GetNamedItem("StunDelay").Value, CultureInfo.InvariantCulture);
                    // Parsed as a float and then truncated toward zero, so "2.9" becomes 2.
                    ConsVariable.StoneDef_BonnieTolerance = (int)float.Parse(nodeAttributes.GetNamedItem("BonnieTolerance").Value, CultureInfo.InvariantCulture);
                }


                // handle zombie wacking data
                if (child.Name == "ZombieWhack")
                {
                    ConsVariable.GraveyardBonus = float.Parse(nodeAttributes.GetNamedItem("GraveyardBonus").Value, CultureInfo.InvariantCulture);
                    ConsVariable.GraveyardWhackWalkingPoints = int.Parse(nodeAttributes.GetNamedItem("WhackWalkPoints").Value);
                    ConsVariable.GraveyardWhackPopupPoints = int.Parse(nodeAttributes.GetNamedItem("WhackPopPoints").Value);
                    ConsVariable.GraveyardGameTime = float.Parse(nodeAttributes.GetNamedItem("GraveyardTime").Value, CultureInfo.InvariantCulture);
                    ConsVariable.GraveyardPatienceRateMultiplier = float.Parse(nodeAttributes.GetNamedItem("GravePatienceMultiplier").Value, CultureInfo.InvariantCulture);
                    ConsVariable.whackZombieWalkSpeed = float.Parse(nodeAttributes.GetNamedItem("WhackSpeedAdjust").Value, CultureInfo.InvariantCulture);
                }
            }
        }
    }

    /// <summary>
    /// The loop does not break, so if indices repeat, the last match in dictionary order is
    /// returned. It returns null when nothing matches.
    /// </summary>
    private CustomerDetails GetCustomerViaIndex(int idx)
    {
        CustomerDetails details = null;

        foreach (CustomerDetails customer in _customerDetailsMap.Values)
        {
            if (customer._index == idx)
            {
                details = customer;
            }
        }

        return details;
    }

    private void GetAttributesOfCustomer()
    {
        List<XmlNode> attribNodes = new List<XmlNode>();
        attribNodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/fldata", "CustomerData", "Attributes");

        foreach (XmlNode node in attribNodes)
        {
            // Attribute nodes whose custIdx matches no loaded customer are skipped.
            int idx = int.Parse(node.Attributes.GetNamedItem("custIdx").Value);
            CustomerDetails details = GetCustomerViaIndex(idx);

            if(details != null)
                details.SetAttributes(node);
        }
    }


    private void PopulateStationPool()
    {
        List<XmlNode> queueDataNodes = new List<XmlNode>();
        queueDataNodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/fldata", "QueueDataXML", "Stations");

        foreach (XmlNode node in queueDataNodes)
        {
            // Because of the break, only the first Stations node's payment is read.
            ConsVariable.MoneyPerStation = int.Parse(node.Attributes.GetNamedItem("station_payment").Value);
            break;
        }

        // Read Station details
        int staionNodeIdx = 0;
        foreach (System.Xml.XmlNode node in stationNodes)
        {
            StationDetails station = new StationDetails();
            XmlAttributeCollection attribs = node.Attributes;

            //set the fields
            station._name = attribs.GetNamedItem("name").Value;
            station._name = station._name.Replace(" ", string.Empty);
            station.SetType(int.Parse(attribs.GetNamedItem("type").Value));
            station._time = float.Parse(attribs.GetNamedItem("time").Value, CultureInfo.InvariantCulture);
            station._action = attribs.GetNamedItem("action").Value;
            station._description = attribs.GetNamedItem("description").Value;
            station._cost = int.Parse(attribs.GetNamedItem("cost").Value);

            //set position and look
            Vector2 pos = station._look;
            pos.x = float.Parse(attribs.GetNamedItem("lookX").Value, CultureInfo.InvariantCulture);
            pos.y = float.Parse(attribs.GetNamedItem("lookY").Value, CultureInfo.InvariantCulture);
            station._look = pos;

            pos = station._seat;
            pos.x = float.Parse(attribs.GetNamedItem("seatX").Value, CultureInfo.InvariantCulture);
            pos.y = float.Parse(attribs.GetNamedItem("seatY").Value, CultureInfo.InvariantCulture);
            station._seat = pos;

            station._imagefilename = attribs.GetNamedItem("imgPath").Value;
            // Cuts the path at its first dot, so "img/desk.png" becomes "img/desk" and "a.b/c.png"
            // becomes "a". imgPath must contain a dot, because IndexOf returns -1 otherwise and
            // Substring(0, -1) throws.
            int index = station._imagefilename.IndexOf('.');
            station._imagefilename = station._imagefilename.Substring(0,index);
            station._messimagefilename = string.Empty;
            station._index = staionNodeIdx;
            staionNodeIdx++;

         
            //set way points
            if (node.HasChildNodes)
            {
                // Only children named "point" become waypoints, in document order. x and y are
                // parsed as integers, so "10.5" would throw.
                for (int j = 0; j < node.ChildNodes.Count; j++)
                {
                    if (node.ChildNodes[j].Name == "point")
                    {
                        XmlAttributeCollection pointAttribs = node.ChildNodes[j].Attributes;
                        int x = int.Parse(pointAttribs.GetNamedItem("x").Value);
                        int y = int.Parse(pointAttribs.GetNamedItem("y").Value);
                        station._vectorswaypoints.Add(new Vector2(x, y));
                    }
                }
            }

            //add to the dictionary
            _stationsDetailsMap.Add(station._name, station);
        }

      
    }

    /// <summary>
    /// Linear scan that returns the last station with the given index, or null when none has it.
    /// </summary>
    public StationDetails GetStation(int index)
    {
        StationDetails details = null;

        foreach (StationDetails station in _stationsDetailsMap.Values)
        {
            if (station._index == index)
            {
                details = station;
            }
        }

        return details;
    }

    /// <summary>
    /// Returns the image path, without its extension, of the first station whose action matches. It
    /// returns an empty string when none does.
    /// </summary>
    public string GetStationImage(string stationAction)
    {
        string imagepath = string.Empty;

        foreach (StationDetails station in _stationsDetailsMap.Values)
        {
            if (station._action == stationAction)
            {
                imagepath = station._imagefilename;
                break;
            }
        }


        return imagepath;
    }

    /// <summary>
    /// Same search as GetCustomerViaIndex, exposed publicly: the last match wins, and null means no
    /// customer has the index.
    /// </summary>
    public CustomerDetails GetCustomerDetailsViaIdx(int idx)
    {
        CustomerDetails details = null;
        foreach (CustomerDetails customer in _customerDetailsMap.Values)
        {
            if (customer._index == idx)
            {
                details = customer;
            }
        }

        return details;
    }


    public void PopulateAssistantPool()
    {
        // Clearing first lets this run again without duplicate-key failures from the previous
        // load.
        _assistantDetailsMap.Clear();

        List<XmlNode> nodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/fldata", "AssistantData", "Assistant");

        foreach (XmlNode node in nodes)
        {
            AssistantDetails ad = new AssistantDetails(node);
            // The index is the count before adding, so assistants get 0, 1, 2… in XML order.
            ad._index = _assistantDetailsMap.Count;
            _assistantDetailsMap.Add(ad._name, ad);
        }
    }

    public void PopulateMicrogamePool()
    {
        // Cleared first so the pool can be rebuilt by calling this again.
        _microgameDetailsMap.Clear();

        List<XmlNode> nodes = XMLParser.ParseXMLByElementName("Images/LevelDetails/fldata", "microgames", "microgame");
        foreach (XmlNode node in nodes)
        {
            MicrogameData microgame = new MicrogameData();
            microgame.Initialize(node);

            if (microgame._type != eMinigamesType.UNDEFINED)
            {
                _microgameDetailsMap.Add(microgame._type, microgame);
            }
        }
    }

    /// <summary>
    /// Assistant indices run from 0 to CountAssistantDetails() - 1. Any other asstID returns null.
    /// </summary>
    public AssistantDetails GetAssistantDetails(int asstID)
    {
        AssistantDetails details = null;

        foreach (AssistantDetails detail in _assistantDetailsMap.Values)
        {
            if (detail._index == asstID)
            {
                details = detail;
                break;
            }
        }

        return details;
    }

    public int CountAssistantDetails()
    {
        return _assistantDetailsMap.Count;
    }
};
