using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class PositioningManager
{
	//  1st int key represents the zombie Id
	//  2nd int key Zombie Placeholder
	//  List index represets the Zombie level
	private Dictionary< int, Dictionary< int, List<Vector2> > > _positionDatabase = new Dictionary<int, Dictionary<int, List<Vector2>>>(); 
	
	//  Key represents the BottleStation level
	private Dictionary< int , List<Vector2> > _bottleOffsets = new Dictionary<int, List<Vector2>>();
	
	//  Constructor
	public PositioningManager()
	{
		_positionDatabase.Clear();
		_bottleOffsets.Clear();
		Load();
	}
	
	private void Load()
	{			
		//  Setup Zombie Positions
		List<XmlNode> _nodes = XMLParser.ParseXMLByElementName("Images/Zombies/positions", "ZombiePositions", "zombie");		
		foreach(XmlNode node in _nodes)
		{
			XmlAttributeCollection nodeAttr = node.Attributes;
			int zombieId = int.Parse(nodeAttr.GetNamedItem("id").Value);
			
			Dictionary< int, List<Vector2> > zombiePstns = new Dictionary<int, List<Vector2>>();
			
			if(node.HasChildNodes)
			{
				for(int n = 0; n < node.ChildNodes.Count; ++n)
				{
					// Every child node is read as a placeholder, so a child without id or px1..py4
					// attributes makes parsing throw.
					XmlAttributeCollection pstnNode = node.ChildNodes[n].Attributes;	
					
					int placeholderId = int.Parse(pstnNode.GetNamedItem("id").Value);
					List<Vector2> placeholderPstn = new List<Vector2>();
					placeholderPstn.Clear();
					
					// Exactly four positions are read, px1/py1 to px4/py4, one for each zombie
					// level 0 to 3 as GetOffset indexes them.
					for(int idx = 1; idx <= 4; ++idx)
					{
						int pX = int.Parse(pstnNode.GetNamedItem("px"+idx).Value);
						int pY = int.Parse(pstnNode.GetNamedItem("py"+idx).Value);
										
						placeholderPstn.Add( new Vector2(pX,pY) );
					}
					
					// A repeated placeholder id within one zombie, or a repeated zombie id below,
					// makes Add throw.
					zombiePstns.Add(placeholderId, placeholderPstn);
					
				}
			}
			
			
			_positionDatabase.Add(zombieId, zombiePstns);
		}
		
		//  Setup BottleOffsets
		_nodes = XMLParser.ParseXMLByElementName("Images/stations/tonic bottles/bottlepositions", "TonicBottle", "Set");
		foreach(XmlNode node in _nodes)
		{
			XmlAttributeCollection nodeAttr = node.Attributes;
			int level = int.Parse(nodeAttr.GetNamedItem("level").Value);
			
			List<Vector2> offsetList = new List<Vector2>();
			
			for(int children = 0; children < node.ChildNodes.Count; ++children)
			{
				XmlAttributeCollection cNodeAttr = node.ChildNodes[children].Attributes;
				
				offsetList.Add( new Vector2( int.Parse(cNodeAttr.GetNamedItem("posX").Value)
						      				, int.Parse(cNodeAttr.GetNamedItem("posY").Value) ) ); 
			}
			
			// A repeated level attribute makes Add throw.
			_bottleOffsets.Add( level , offsetList );
		}
	}
	
	/// <summary>
	/// Gets the requested offset of the specified zombie.
	/// </summary>
	/// <returns>
	/// x and y offset of the zombie. Returns 0,0 if zombieId does not exist or level does not set
	/// </returns>
	/// <param name='zombieId'>
	/// The zombie identifier.
	/// </param>
	/// <param name='stationId'>
	/// The station identifier.
	/// </param>
	/// <param name='level'>
	/// The zombie level.
	/// </param>
	public Vector2 GetOffset( int zombieId, int stationId, int level = 0 )
	{
		Vector2 pstn = new Vector2(0,0);
		
		if(_positionDatabase.ContainsKey(zombieId))
		{
			
			if(_positionDatabase[zombieId].ContainsKey(stationId))
			{
				// A level outside 0 to 3, or an unknown zombie or station, yields (0,0) rather
				// than an error.
				if(level >= 0 && level < _positionDatabase[zombieId][stationId].Count)
				{
					pstn = _positionDatabase[zombieId][stationId][level];
				}
			}
		}
		
		return pstn;
	}
	
	/// <summary>
	/// Gets the offset.
	/// </summary>
	/// <returns>
	/// The offset of the specific station for the zombie
	/// </returns>
	/// <param name='zombie'>
	/// Zombie.
	/// </param>
	/// <param name='st'>
	/// Station.
	/// </param>
	public Vector2 GetOffset(Customer zombie = null, Station st = null)
	{
		Vector2 pstn = new Vector2(0,0);
		
		if(zombie == null || st == null)
		{
			return pstn;
		}
		
		// The station's detail index is used as the placeholder key from the positions file.
		pstn = GetOffset(zombie.GetIdInQDS(), st.GetStationDetailIndex(), st.GetStationLevel());
		return pstn;
	}
	
	/// <summary>
	/// Gets the bottle offsets.
	/// </summary>
	/// <returns>
	/// The bottle offsets for the specified level.
	/// </returns>
	/// <param name='level'>
	/// Level.
	/// </param>
	public List<Vector2> GetBottleOffsets( int level = 1)
	{
		// Returns the stored list itself, so callers that change it change it for every later
		// call; an unknown level returns null.
		if(_bottleOffsets.ContainsKey(level))
			return _bottleOffsets[level];
		else
			return null;
	}
}
