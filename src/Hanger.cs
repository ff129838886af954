/// <summary>
/// Holds a sprite with a station index and a zombie index, both -1 until set.
/// </summary>
public class Hanger {
	public Sprite _sprite;
	public int _closestStation;
	public int _zombieIndex;
	
	public Hanger()
	{
		_sprite = null;
		_closestStation = -1;
		_zombieIndex = -1;
	}
}
