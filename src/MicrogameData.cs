using UnityEngine;
using System.Xml;
using System.Collections.Generic;


public class MicrogameData
{
	public eMinigamesType _type;                // What type of game this is 
	public int _score;            // Average player score disregarding star rating. Number should be type int because of the formatting it will be displayed in. Player should be able to see an increasing cash-value as scores are achieved
	public string _name = string.Empty;            // Literally has the identity of the microgame
	public List<int> _gametime = new List<int>();          // Suggested game duration for the microgame.

    //Initialize the game with XmlNode containing its description. Uses the format given in MicrogameCSVtoXML. The function should also set the default value to zero of any numeric types and an empty string to any strings.
    public MicrogameData()
    {
        _type = eMinigamesType.UNDEFINED;
        _name = string.Empty;
        _gametime.Clear();
        _score = 0;
		
    }

    /// <summary>
    /// Every attribute is required; a missing one makes GetNamedItem return null and the Value
    /// access throws. Non-numeric values throw in int.Parse.
    /// </summary>
    public void Initialize(XmlNode node)
    {
        // description expexted to be within this node 
        // <game stationid="0" name="ListenRepeat" time1="0" time2="25" time3="35" cash="5"/>

        XmlAttributeCollection node_att = node.Attributes;

		int type = int.Parse(node_att.GetNamedItem("stationid").Value );
		// Only station ids 0 to 10 map to a game type; anything else becomes UNDEFINED instead of
		// an unnamed enum value.
		if( type >= 0 && type <= 10 )
		{
			_type = (eMinigamesType)type;
		}
		else
		{
			_type = eMinigamesType.UNDEFINED;
		}
		

        _name = node_att.GetNamedItem("name").Value;


        int time1 = int.Parse(node_att.GetNamedItem("time1").Value );
        int time2 = int.Parse(node_att.GetNamedItem("time2").Value );
        int time3 = int.Parse(node_att.GetNamedItem("time3").Value );

        // generate the list of times
        _gametime.Add(time1);
        _gametime.Add(time2);
        _gametime.Add(time3);

        _score = int.Parse(node_att.GetNamedItem("cash").Value );
    }
}
