/*
 * Two debug MonoBehaviours for trying sprites and input by hand. Test builds a row of sixteen
 * animated sprites on Awake and pumps the shared input manager every frame, while its own handlers
 * take no action. TestScene builds a small scene under one parent GameObject: a background, a
 * sprite, a guide grid, and an animated sprite driven by a MoveableEntity. It also writes level
 * and interior state into the Singleton and clears listed textures. Each frame it updates the
 * entity, then reads keyboard debug commands, then the mouse controls.
 */
using System;

using UnityEngine;

public class Test : MonoBehaviour, InputHandler
{
	public void Initialize()
	{
		// For i from 1 to 16 the x position is 70 + 30 * i, so 100, 130 and so on up to 550, all
		// at y 100. The fourth Play argument, i - 1, runs from 0 to 15, so each copy gets a
		// different value.
		for (int i = 1; i <= 16; i++)
		{
			AnimatedSprite pole = new AnimatedSprite("icon_goal", "Images/LevelDetails/Interior/backgrounds/uptown_america_/filmstrip_pole", gameObject);
			pole.SetPosition(70 + 30 * i, 100f, true);
			pole.Play(true, .03f, "main", i - 1, false);
		}
	}
	
	void Awake()
	{
		Initialize();
	}
	
	void Update()
	{
		// The shared input manager is pumped in the order move, down, up, once per frame.
		Singleton.GetInstance()._inputManager.MouseMove();
		Singleton.GetInstance()._inputManager.MouseDown();
		Singleton.GetInstance()._inputManager.MouseUp();
	}
	
	/// <summary>
	/// Both handlers return false and MouseMove is empty, so this class reacts to no input itself.
	/// </summary>
	public bool MouseDown(float x, float y)
	{
		return false;
	}
	
	public bool MouseUp(float x, float y)
	{
		return false;
	}
	
	public void MouseMove(float x, float y)
	{
	}
}

public class TestScene : MonoBehaviour
{
	Sprite3D _bg;
	Sprite3D _grid;
	Sprite3D _test;
	AnimatedSprite _testAnim;
	
	GameObject _parent;
	
	MoveableEntity _bbEntity;
	
	Customer _heldCustomer;
	
	void Awake()
	{
		Application.targetFrameRate = 60;
		_parent = new GameObject();
		_parent.name = "Test Scene";
		
		_bg = new Sprite3D();
		_bg.InitSprite( "bg", "Images/DebugAssets/black", _parent);
		_bg.SetPosition(0, 0, false, true);
		
		_test = new Sprite3D();
		_test.InitSprite( "bonnie", "Images/DebugAssets/bonnie", _parent);
		_test.SetParentTransform(_parent);
		_test.SetZPosition(.1f);
		_test.SetPosition(100, 384, false, true);
		
		_grid = new Sprite3D();
		_grid.InitSprite("grid", "Images/DebugAssets/guide", _parent);
		_grid.SetParentTransform(_parent);
		_grid.SetPosition(0, 0, 900);
		
		// Passing null as the parent leaves this animation outside _parent, unlike the Sprite3D
		// objects above.
		_testAnim = new AnimatedSprite( "rise_Test", "Images/DebugAssets/rise", null);
		_testAnim.SetPosition(572, 384, true);
		_testAnim.SetZPosition(10);
		_testAnim.Play(true, .1f, "main", 0, false);
		
		// The entity wraps _testAnim, so entity movement and the click test further down act on
		// the same animation.
		_bbEntity = new MoveableEntity(_testAnim, 100f, 1f);
		_bbEntity.SetPosition(512, 384);
		_bbEntity.customer = true;
		
		// Level, town and interior values go into the Singleton only after the scene objects
		// exist, and listed textures are destroyed last.
		Singleton.GetInstance()._activeLevel = "funeraria_level_0";
		Singleton.GetInstance()._activeTown = "funeraria_level_";
		Singleton.GetInstance()._Interior = true;
		Singleton.GetInstance()._textureManager.DestroyListedTextures();
	}
	void Update()
	{
		if (_bbEntity != null)
			_bbEntity.Update();
		
		CheckKeyInput();
		UpdateCustomerControls();
	}
	
	void UpdateCustomerControls()
	{
		Vector3 mousePos = Input.mousePosition;
		// A press on the animated sprite flips it. A release anywhere sends the entity to the
		// cursor. Unity measures mouse y from the bottom, so y is flipped: with a screen height of
		// 768, a mouse y of 100 becomes 668.
		if (Input.GetButtonDown("Fire1") && _testAnim.HitTest(mousePos.x, mousePos.y) == true)
		{
			_testAnim.FlipSprites();
		}
		
		if (Input.GetButtonUp("Fire1") == true)
		{
			Debug.Log("MouseUp: " +  mousePos);
			if (_bbEntity != null)
				_bbEntity.GoStraightToPoint(mousePos.x, ConsVariable.SCREEN_HEIGHT - mousePos.y);
		}
		
		if( _heldCustomer != null)
		{
			_heldCustomer.SetPositionPixelInset( mousePos.x / ConsVariable._ScaleX , mousePos.y / ConsVariable._ScaleY, false);
		}
	}
	
	void CheckKeyInput()
	{
		// Each A press builds a new filmstrip sprite, copies its timelines and centers, and puts
		// it under _parent at a random x. Integer Random.Range excludes 800, so x falls in 100 to
		// 799. Nothing here removes these sprites, so they pile up.
		if (Input.GetKeyDown(KeyCode.A))
		{
			Filmstrip filmStrip = new Filmstrip("Images/DebugAssets/xml/attack_front", "Images/DebugAssets/attack_front", true, true);
			
			AnimatedSprite torso = new AnimatedSprite("bottom", filmStrip.GetSprites());
			torso.GetAnimationController().SetTimelines(filmStrip._maptimelines);
			torso.GetAnimationGroup().SetActiveRecursively(true);
			torso.Set3DWorldPosition(0, 0, 1);
			torso._centers = filmStrip._centers;
			torso.SetPosition(UnityEngine.Random.Range (100, 800), 500f, false);
			torso.GetAnimationGroup().transform.parent = _parent.transform;
			torso.GetAnimationController().Play(true, .1f, "main", 0, false);
         }
		else if (Input.GetKeyDown(KeyCode.B))
		{
			
			// Each B press adds another AnimatedSprite3D component to _parent.
			AnimatedSprite3D torso = _parent.AddComponent<AnimatedSprite3D>();
			torso.Initialize ("test_animation", "Images/DebugAssets/attack_front");
			
			torso.SetPosition(UnityEngine.Random.Range (100, 800), 100, 1);
			torso.Play(true, .1f, "main", 0, false);
		}
		
		
		// This else-if chain is separate from the A/B chain, so one key from each chain can act in
		// the same frame. Of R, L, C and U, only R moves the entity, to x 900 at its current y.
		if (Input.GetKeyDown(KeyCode.R))
		{
			Debug.Log("go right");
			Debug.Log("right pos: " + _bbEntity.GetPosition());
			Vector2 pt = _bbEntity.GetPosition();
			_bbEntity.SetPosition(900, pt.y);
         }
		else if (Input.GetKeyDown(KeyCode.L))
		{
			Debug.Log("go left");
			Debug.Log("left pos: " + _bbEntity.GetPosition());
         }
		else if (Input.GetKeyDown(KeyCode.C))
		{
			Debug.Log("go center");
         }
		else if (Input.GetKeyDown(KeyCode.U))
		{
			Debug.Log("go up");
         }
		else if (Input.GetKeyDown(KeyCode.T))
		{
			Debug.Log("toggle");
			// T toggles the Singleton scale between 1 and 0.78125, which maps 1024 by 768 to 800
			// by 600. The values are then copied into ConsVariable so both stores agree.
			if (Singleton.GetInstance()._ScaleX < 1)
			{
				Singleton.GetInstance()._ScaleX = 1f;
				Singleton.GetInstance()._ScaleY = 1f;
			}
			else
			{
				Singleton.GetInstance()._ScaleX = 0.78125f;
				Singleton.GetInstance()._ScaleY = 0.78125f;
			}
			
			_bg.Set3DWorldPosition(0, 0, 0);
			_grid.SetPosition(0, 0, 1024, 768);
			
			ConsVariable._ScaleX = Singleton.GetInstance()._ScaleX;
			ConsVariable._ScaleY = Singleton.GetInstance()._ScaleY;
         }
		else if (Input.GetKeyDown(KeyCode.Space))
		{
			// Each Space press moves the entity 10 pixels left.
			Vector2 pt = _bbEntity.GetPosition();
			pt.x -= 10;
			_bbEntity.SetPosition(pt.x, pt.y);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha1))
		{
			// The digit keys play named sequences with false as the first Play argument, unlike
			// the true passed in Awake.
			_testAnim.Play(false, .06f, "rise1", 0, false);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha2))
		{
			_testAnim.Play(false, .06f, "rise2", 0, false);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha3))
		{
			_testAnim.Play(false, .06f, "rise3", 0, false);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha4))
		{
			_testAnim.Play(false, .06f, "rise4_loop", 0, false);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha5))
		{
			_testAnim.Play(false, .06f, "rise5_grave", 0, false);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha6))
		{
			_testAnim.Play(false, .06f, "rise6", 0, false);
		}
	}
}
