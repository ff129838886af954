/*
 * Times how long it takes to move many Sprite objects compared with procedural textured quads.
 * Start builds one set, chosen by loadSpriteOnly. S moves every item to one point and R scatters
 * them; each logs the elapsed seconds. Q and W add five quads or five sprites whatever the mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpeedTest : MonoBehaviour
{
	/// <summary>
	/// Counts that Start uses for the initial set; only the one matching loadSpriteOnly is read.
	/// </summary>
	public int spriteCount;
	public int quadCount;

	public bool loadSpriteOnly = true;

	private float startTime;

    private List<Sprite> _spriteList = new List<Sprite>();
    private List<GameObject> _quadList = new List<GameObject>();
	
	private GameObject sprites, quads;

    /// <summary>
    /// The same resource serves as the sprite image path and the quad texture.
    /// </summary>
    private string imageSource = "Images/Credits/test";
    private Texture sampleTexture;
	
	void Start()
	{
        Application.targetFrameRate = 50;
		sprites = new GameObject("Sprites");
		quads = new GameObject("Quads");

        sampleTexture = (Texture)Resources.Load(imageSource, typeof(Texture));

		if(loadSpriteOnly)
		{
			LoadSprites(spriteCount);
		}
		else
		{
			LoadQuads(quadCount);
		}
	}
	
	/// <summary>
	/// Each sprite gets its own holder GameObject under "Sprites" and a random integer position
	/// from 0 to 899.
	/// </summary>
	void LoadSprites(int amount)
	{
		for(int i = 0; i < amount; i++)
		{
			GameObject newSprite = new GameObject("Sprite_"+i);
			newSprite.transform.parent = sprites.transform;

			Sprite temp = new Sprite();
			temp.InitSprite("Sprite_" + i, imageSource, null);
			temp.SetZPosition(0.0f);
			temp.SetParentTransform(newSprite);
			temp.SetPosition(Random.Range(0, 900), Random.Range(0, 900), false, true);
			temp.SetVisible(true);
			_spriteList.Add(temp);
		}
	}
	
	void LoadQuads(int amount)
	{
		for(int i = 0; i < amount; i++)
		{
			GameObject newQuad = new GameObject("Quad_"+i);
			newQuad.transform.parent = quads.transform;
			// Quads are placed in 0–1 world units, unlike the sprites' 0–899 range.
			newQuad.transform.position = new Vector3(Random.Range(0f, 1f), Random.Range(0f, 1f), 0F);
			
			ProceduralTexturedQuad pTemp = newQuad.AddComponent<ProceduralTexturedQuad>();
			
			// These UVs map the whole texture onto the quad, corner to corner.
			pTemp.topLeftUv 		= new Vector2(0f, 1f);
			pTemp.topRightUv 		= new Vector2(1f, 1f);
			pTemp.bottomRightUv 	= new Vector2(1f,0f);
			pTemp.bottomLeftUv 		= new Vector2(0f,0f);
			
			pTemp.texture 			= sampleTexture;
			pTemp.GenerateMesh();
			
			_quadList.Add(newQuad);
		}
	}
	
	void Update ()
	{
        // Only one key is handled per frame, with S first; the elapsed real time is logged in
        // seconds.
        if (Input.GetKeyUp(KeyCode.S))
        {
            startTime = Time.realtimeSinceStartup;

            if (loadSpriteOnly)
            {
                SortSprites();
            }
            else
            {
                SortQuads();
            }

            Debug.Log(Time.realtimeSinceStartup - startTime);
        }
        else if (Input.GetKeyUp(KeyCode.R))
        {
            startTime = Time.realtimeSinceStartup;

            if (loadSpriteOnly)
            {
                RandomizeSprites();
            }
            else
            {
                RandomizeQuads();
            }

            Debug.Log(Time.realtimeSinceStartup - startTime);
        }
        else if (Input.GetKeyUp(KeyCode.Q))
        {
            // Extra quads or sprites are added to their list in either mode, but S and R act only
            // on the list chosen by loadSpriteOnly.
            LoadQuads(5);
        }
        else if (Input.GetKeyUp(KeyCode.W))
        {
            LoadSprites(5);
        }
	}

    void SortSprites()
    {
        foreach (Sprite s in _spriteList)
        {
            s.SetPosition(300f, 300f, false, true);
        }
    }

	void SortQuads()
	{
		foreach(GameObject go in _quadList)
		{
            go.transform.position = new Vector3(0.5f,0.5f, 0f);
		}
	}
	
	void RandomizeSprites()
	{
        foreach (Sprite s in _spriteList)
        {
            s.SetPosition(Random.Range(0, 900), Random.Range(0, 900), false, true);
        }
	}
	
	void RandomizeQuads()
	{
        foreach (GameObject go in _quadList)
        {
            go.transform.position = new Vector3(Random.Range(0f, 1f), Random.Range(0f, 1f), 0F);
        }
	}
}
