using UnityEngine;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Buyables Manager is Resposible for managing item buyables for the game
/// Also it has the definition which station is buyable and how much it costs.
/// </summary>
class BuyablesManager
{
    //station buyable key = station name
    //value = list int, indicates the price tag of each item
    private Dictionary<string, List<int>> _buyablesStationData = new Dictionary<string, List<int>>();

    //station buyedable key = station name
    //value = list bool, indicates if cleared station now buyable
    private Dictionary<string, List<bool>> _buyedStationData = new Dictionary<string, List<bool>>();

    //same as above, but this is for testing station, every time data is loaded, also creates this new data
    private Dictionary<string, List<bool>> _TestbuyedStationData = new Dictionary<string, List<bool>>();

    public BuyablesManager()
    {
        List<XmlNode> lstBuyablesNodes = new List<XmlNode>();
        lstBuyablesNodes = XMLParser.ParseXMLByElementName("buyables", "Buyables", "Buyable");

        foreach (XmlNode node in lstBuyablesNodes)
        {
            //parse attribute with name
            XmlAttributeCollection attrCol = node.Attributes;
            // A missing name attribute throws, and a duplicate name makes Add throw, which aborts
            // the whole load.
            string name = attrCol.GetNamedItem("name").Value;

            _buyablesStationData.Add(name, new List<int>());

            foreach (XmlNode child in node)
            {
                if (child.Name == "iBuyable")
                {
                    XmlAttributeCollection children_attr = child.Attributes;

                    // int.Parse throws on a missing or non-numeric price.
                    int price = int.Parse(children_attr.GetNamedItem("price").Value);

                    _buyablesStationData[name].Add(price);
                }
            }
        }

        PopulateTest();
        // Arrangement slots are created first, so stored arrangement lists replace the default
        // false slots whole.
        LoadProfileUpgradeBuyable();
    }

    /// <summary>
    /// Get The Stations that had been bought
    /// </summary>
    /// <returns>int stations bought</returns>
    public int GetStationsBought()
    {
        int ans = 0;

        // Counts station types that have at least one bought slot, not individual slots.
        foreach (string key in _TestbuyedStationData.Keys)
        {
            foreach (bool buyed in _TestbuyedStationData[key])
            {
                if (buyed)
                {
                    ans++;
                    break;
                }
            }
        }

        return ans;
    }

    /// <summary>
    /// Get All the Station, that can be bought
    /// </summary>
    /// <returns>int station that can be bought</returns>
    public int GetBuyableStations()
    {
        return _TestbuyedStationData.Count;
    }

    /// <summary>
    /// Resets the data when needed
    /// </summary>
    public void ResetData()
    {
        // With no active profile, the existing data is kept instead of being cleared.
        if (ProfileManager.GetInstance().GetActiveProfile() == null)
            return;

        _buyedStationData.Clear();
        _TestbuyedStationData.Clear();
        PopulateTest();
        LoadProfileUpgradeBuyable();
    }

    private void PopulateTest()
    {
        foreach (string key in _buyablesStationData.Keys)
            _TestbuyedStationData.Add(key, new List<bool>());

        foreach (List<bool> bh in _TestbuyedStationData.Values)
        {
            // Every station type gets five slots. BuyStation and GetStationAvailable index into
            // these by _indexPerType, which must be in the range 0 to 4.
            bh.Add(false);
            bh.Add(false);
            bh.Add(false);
            bh.Add(false);
            bh.Add(false);
        }
    }

    /// <summary>
    /// Get Price by Station Name, if found in buyables, check how many bought for this station
    /// with that, the price is returned.
    /// </summary>
    /// <param name="name">Station Name</param>
    /// <returns>int price or -1 means this station is not buyable</returns>
    public int GetPriceStation(string name)
    {
        int ans = -1;

        if (!_buyablesStationData.ContainsKey(name))
            return ans;

        int count_bought = 0;
        if (_buyedStationData.ContainsKey(name))
            count_bought = _buyedStationData[name].Count;

        // The price ladder is indexed by how many were bought. Buying past the last listed price
        // throws.
        ans = _buyablesStationData[name][count_bought];

        return ans;
    }

    /// <summary>
    /// Buy item. This checks if the item is buyable/exists on the database.
    /// If YES, the money deducts accordingly, if has that amount of money. 
    /// </summary>
    /// <param name="name">the item name</param>
    /// <param name="st">this should passed as reference</param>
    /// <returns>bool, if false, fail to buy or has that amount of money</returns>
    public bool BuyStation(string name, Station st)
    {
        bool ans = false;

        if (!_buyedStationData.ContainsKey(name))
            _buyedStationData[name] = new List<bool>();

        // An unknown name gives -1, which passes the money check and adds 1 money while recording
        // a purchase.
        int price = GetPriceStation(name);

        // Throws when there is no active profile.
        if (ProfileManager.GetInstance().GetActiveProfile().money >= price)
        {
            ProfileManager.GetInstance().GetActiveProfile().money -= price;
            _buyedStationData[name].Add(true);
            ans = true;
        }

        // The slot is marked only after a successful purchase. The purchase count and the
        // arrangement slot are tracked separately.
        if(ans && _TestbuyedStationData.ContainsKey(name))
            _TestbuyedStationData[name][st._indexPerType] = true;

        return ans;
    }

    /// <summary>
    /// Checks if ability to buy
    /// </summary>
    /// <param name="st">Station Passed from Stationmanager/ who has that st</param>
    /// <returns>bool</returns>
    public bool CanBuyStation(Station st)
    {
        bool ans = false;

        if (st != null)
        {
            int price = GetPriceStation(st.GetStationName());

            if(ProfileManager.GetInstance().GetActiveProfile().money >= price && st._isBuyable)
                ans = true;
        }

        return ans;
    }

    /// <summary>
    /// Get player activation signal
    /// </summary>
    /// <param name="name">Station type Name</param>
    /// <param name="idx">Which station in the stationtype list</param>
    /// <returns></returns>
    public bool GetStationAvailable(string name, int idx)
    {
        // Throws for an unknown name or an index outside the list.
        bool ans = _TestbuyedStationData[name][idx];
        return ans;
    }

    /// <summary>
    /// Rest All Station Data to Availability
    /// </summary>
    public void ResetStationData()
    {
        foreach (List<bool> lst in _buyedStationData.Values)
            for (int i = 0; i < lst.Count; i++)
                lst[i] = true;
    }

    /// <summary>
    /// Save upgrades to the Profile Manager
    /// </summary>
    public void SaveToProfileManager()
    {
        string ans = string.Empty;
        bool flag = false;

        foreach (string key in _buyedStationData.Keys)
        {
            if (ans != string.Empty)
                ans += "|";

            ans += key + ":";

            for (int i = 0; i < _buyedStationData[key].Count; i++)
            {
                // Each bool is written as its string form, separated by ':' inside a type and by
                // '|' between types, for example "Gun:True:True|Pump:True".
                ans += _buyedStationData[key][i];

                if (i + 1 < _buyedStationData[key].Count)
                    ans += ":";

                flag = true;
            }
        }

        // Nothing is saved when no type has any entries, so the profile keeps its previous value.
        if (flag)
        {
            Debug.Log(ans);
            ProfileManager.GetInstance().GetActiveProfile().SaveUpgradesBuyables(ans);
        }

        flag = false;

        ans = string.Empty;

        foreach (string key in _TestbuyedStationData.Keys)
        {
            if (ans != string.Empty)
                ans += "|";

            ans += key + ":";

            for (int i = 0; i < _TestbuyedStationData[key].Count; i++)
            {
                ans += _TestbuyedStationData[key][i];

                if (i + 1 < _TestbuyedStationData[key].Count)
                {
                    ans += ":";
                    // The flag is only set between entries, so a type with just one slot does not
                    // trigger a save.
                    flag = true;
                }
            }
        }

        if (flag)
        {
            Debug.Log(ans);
            ProfileManager.GetInstance().GetActiveProfile().SaveUpgradesBuyablesArrangement(ans);
        }
    }

    /// <summary>
    /// Loads the Profile Upgrades from Database -> UI display if boughts
    /// </summary>
    public void LoadProfileUpgradeBuyable()
    {
        if (ProfileManager.GetInstance().GetActiveProfile() == null)
            return;

        Dictionary<string, List<bool>> DBBuyables = ProfileManager.GetInstance().GetActiveProfile().LoadUpgradesBuyables();
        _buyedStationData.Clear();

        foreach (string key in DBBuyables.Keys)
        {
            //if invalid key
            if ( key.Length < 2 )
                continue;

            if (!_buyedStationData.ContainsKey(key))
                _buyedStationData.Add(key, new List<bool>());

            //it should go ontop of existing... just replacing with new count..
            _buyedStationData[key] = DBBuyables[key];
        }

        Dictionary<string, List<bool>> DBBuyables2 = ProfileManager.GetInstance().GetActiveProfile().LoadUpgradesBuyablesArrangement();

        foreach (string key in DBBuyables2.Keys)
        {
            //if invalid key
            if (key.Length < 2)
                continue;

            if (!_TestbuyedStationData.ContainsKey(key))
                _TestbuyedStationData.Add(key, new List<bool>());

            //it should go ontop of existing... just replacing with new count..
            _TestbuyedStationData[key] = DBBuyables2[key];
        }
    }
}
