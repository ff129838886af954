/*
 * Creates a set number of people on one layer, forwards Update and Destroy to each of them, and
 * finds the first one hit by a bullet rectangle.
 */
using System.Collections.Generic;

public class PersonManager
{
	public int _layernumber;
	public List<Person> _people = new List<Person>();
	
	public PersonManager(int peopleCount, int layernumber)
	{
		// People are placed one layer above the number passed in.
		_layernumber = layernumber + 1;
		
		_people.Clear();
		for(int i=0;i<peopleCount;++i)
		{
			string path = "Images/Characters/bonnie/";
			Person person = new Person(_layernumber, path);
			// Start positions step diagonally; i=2 starts at (400, 350).
			person.StartAt(200.0F+i*100.0F, 200.0F+i*75.0F);
			_people.Add(person);
		}
	}
	
	public void Update()
	{
		foreach(Person person in _people)
		{
			person.Update();	
		}
	}
	
	public Person CheckIfBulletHit(Aabb2 bulletRect)
	{	
		foreach(Person person in _people)
		{
			Aabb2 personRect = person.GetAnimatedSprite().GetSprite(0).GetBoundingBox();
			// Returns the first overlap in list order, ignoring people who are attacking, or null
			// if none overlap.
			if((person._state != personState.ATTACK_CHARACTER) && (person._state != personState.CHASE_ATTACK) && personRect.IsOverlapping(bulletRect))
			{
				return person;
			}
		}
		
		return null;
	}
	
	public void Destroy()
	{
		foreach(Person person in _people)
		{
			person.Destroy();	
		}
		_people.Clear();
	}
}
