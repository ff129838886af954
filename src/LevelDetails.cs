/*
 * Parses level definitions from XML into plain data. LevelDetails holds a level's time, score
 * thresholds, per-station visibility flags and a list of LevelCustomerDetails, each with its own
 * list of MoveQueue steps. Attributes are read with GetNamedItem and then parsed as int, float or
 * bool, so a missing or malformed attribute throws.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class LevelCustomerDetails
{
    public int _id;
    public float _timeIn;
    public int _pairId;
    public int _inspirationCount;
    List<MoveQueue> _movementQueue = new List<MoveQueue>();
    /// <summary>
    /// Stays -1 unless SetArrangeCustomer sets it.
    /// </summary>
    public int _rivalId = -1;

    public LevelCustomerDetails()
    {
    }

    public void SetCustomer(XmlNode node)
    {
        XmlAttributeCollection attrib = node.Attributes;

        _id = int.Parse(attrib.GetNamedItem("id").Value);
        // Invariant culture makes the dot the decimal separator whatever the system locale.
        _timeIn = float.Parse(attrib.GetNamedItem("timeIn").Value, System.Globalization.CultureInfo.InvariantCulture);
        _pairId = int.Parse(attrib.GetNamedItem("pairId").Value);
    }

    /// <summary>
    /// Arrangement customers reuse the id as their rival id, arrive at time 0 and have no pair
    /// (-1).
    /// </summary>
    public void SetArrangeCustomer(XmlNode node)
    {
        XmlAttributeCollection attrib = node.Attributes;

        _id = int.Parse(attrib.GetNamedItem("id").Value);
        _rivalId = int.Parse(attrib.GetNamedItem("id").Value);
        _timeIn = 0;
        _pairId = -1;
    }
    
    /// <summary>
    /// Every child node must carry type, var, station and level attributes; each child becomes one
    /// MoveQueue, in document order.
    /// </summary>
    public void SetQueues(XmlNode nodes)
    {
        foreach (XmlNode node in nodes)
        {
            XmlAttributeCollection attrib = node.Attributes;

            int type = int.Parse(attrib.GetNamedItem("type").Value);
            int var  = int.Parse(attrib.GetNamedItem("var").Value);
            int stationIndex = int.Parse(attrib.GetNamedItem("station").Value);
            int lvl  = int.Parse(attrib.GetNamedItem("level").Value);
            MoveQueue queue = new MoveQueue(type, var, stationIndex, lvl);
            _movementQueue.Add(queue);
        }
    }

    public List<MoveQueue> GetQueues()
    {
        return _movementQueue;
    }
}

public class LevelDetails
{
    string _levelname;
    public int _index;
    public float _leveltime;
    public int _goal;
    public int _expert;
    public int _perfect;
    public int _perfectscore;
    List<LevelCustomerDetails> _customerlist = new List<LevelCustomerDetails>();
    List<bool> _stationVisibility = new List<bool>();

    public LevelDetails(XmlAttributeCollection attrib)
    {
        _levelname = attrib.GetNamedItem("name").Value;
        // The name is normalized to lowercase with underscores, so "Grand Opening" becomes
        // grand_opening.
        _levelname = _levelname.ToLower();
        _levelname = _levelname.Replace(' ', '_');
        _index = int.Parse(attrib.GetNamedItem("index").Value);
        // Time is parsed as an integer before being stored as a float, so a fractional value
        // throws.
        _leveltime = int.Parse(attrib.GetNamedItem("time").Value);
        _goal = int.Parse(attrib.GetNamedItem("goal").Value);
        _expert = int.Parse(attrib.GetNamedItem("expert").Value);
        _perfectscore = int.Parse(attrib.GetNamedItem("perfect").Value);
        // The perfect attribute goes to _perfectscore, while _perfect is fixed at 999999.
        _perfect = 999999;

        _stationVisibility.Clear();
        // Twelve station slots start out visible until SetStationVisibility changes one.
        for (int i = 0; i < 12; ++i)
        {
            _stationVisibility.Add(true);
        }
    }

    /// <summary>
    /// A Customer child starts a new record, and a MoveQueue child after it fills that record's
    /// queue and adds it to the list. A customer with no MoveQueue after it is never added, and a
    /// MoveQueue before any Customer adds a blank default record.
    /// </summary>
    public void SetLevel(XmlNode node)
    {
        LevelCustomerDetails details = new LevelCustomerDetails();
        foreach (XmlNode childNode in node)
        {
            if(childNode.Name.Contains("Customer"))
            {
                details = new LevelCustomerDetails();
                details.SetCustomer(childNode);
            }
            else if (childNode.Name.Contains("MoveQueue"))
            {
                details.SetQueues(childNode);
                _customerlist.Add(details);
            }
        }
    }

    public void SetArrangementLevel(XmlNode node)
    {
        LevelCustomerDetails details = new LevelCustomerDetails();
        if (node.Name.Contains("Customer"))
        {
            details = new LevelCustomerDetails();
            details.SetArrangeCustomer(node);

            // Every arrangement customer gets a single fixed queue step with station 6 and level
            // -1.
            MoveQueue queue = new MoveQueue(0, 0, 6, -1);
            details.GetQueues().Add(queue);
            _customerlist.Add(details);
        }
    }

    public void SetStationVisibility(XmlNode node)
    {
        XmlAttributeCollection attrib = node.Attributes;
        int index = int.Parse(attrib.GetNamedItem("idx").Value);
        bool visibility = bool.Parse(attrib.GetNamedItem("visible").Value);
        // Indices outside the twelve slots are ignored.
        if (index >= 0 && index < _stationVisibility.Count)
        {
            _stationVisibility[index] = visibility;
        }
    }

    public bool GetStationVisible(int idx)
    {
        // Indices outside the twelve slots report visible.
        if (idx < 0 || idx >= _stationVisibility.Count)
        {
            return true;
        }
        return _stationVisibility[idx];
    }

    public string GetLevelName()
    {
        return _levelname;
    }

    public List<LevelCustomerDetails> GetLevelCustomerDetails()
    {
        return _customerlist;
    }
}
