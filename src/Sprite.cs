using UnityEngine;
using System;

/*
 * Things you should know:
 *      * When coordinates are returned they are usually measured upside down,
 *        with 0,0 being towards the lower left.  This is the way Unity normally does this so we
 *        of course mimic it. 
 *      * Don't change the Y of a sprite, change its Z value to have it obscure another sprite or be behind it.
*/

public class Sprite 
{

	public Texture2D _texture = null;
	public string _file = "";

	public GameObject _spriteGameObject = null;
	
	public string _name;
	public Aabb2 _boundingBox = null;	//maintained tracking world bounding box
	public float _rawX					= 0.0f;		//raw, user-supplied size in pixels
	public float _rawY					= 0.0f;		//raw, user-supplied size in pixels
	public Vector2	_rawSize			= new Vector2(0,0);
	public Vector2 _scale 				= new Vector2(1,1);		//percent scale
	public float _spriteBase 			= 0.5f;		//for line of sight determination this should be updated to follow the image
	public Vector2 _anchor 				= new Vector2(0,0);
	public bool _FadeOut				= false;
	public Point positionInPoint 		= new Point();
	
	//---------------------------------------------------public-------------------------------------------------
	public Sprite() 
	{
		if (_boundingBox == null)
		{
			_boundingBox = new Aabb2();
		}


		if (_spriteGameObject == null)
		{
			// Sprite3DWorld is a prefab contianing this and MeshFilter, MeshRenderer classes to make a texture render
			_spriteGameObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefab/Sprite3DWorld"),Vector3.zero,Quaternion.identity);
		}

		ProceduralTexturedQuad script = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();

		if (script == null)
			script = _spriteGameObject.AddComponent<ProceduralTexturedQuad>();
	}
	

	public Sprite(Texture2D texture)
	{
		if (texture == null)
		{
			Debug.LogError("Sprite3D() - NULL TEXTURE");
		} 
		_texture = texture;
		

		if (_boundingBox == null)
		{
			_boundingBox = new Aabb2();
		}
		


		if (_spriteGameObject == null)
		{
			// Sprite3DWorld is a prefab contianing this and MeshFilter, MeshRenderer classes to make a texture render
			_spriteGameObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefab/Sprite3DWorld"),Vector3.zero,Quaternion.identity);		
		}

		ProceduralTexturedQuad script = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
		
		if (script == null)
			script = _spriteGameObject.AddComponent<ProceduralTexturedQuad>();

		script.SetTexture(_texture);
	}
	



	public void InitSprite(string name, string imagePath, GameObject parent = null )
	{
		_name = name;
		_spriteGameObject.name = name;
		_texture = Singleton.GetInstance()._textureManager.GetTexture(imagePath);

		if (_texture == null)
		{
			Debug.LogError("Sprite3D() - NULL TEXTURE: " + imagePath);
		} 
		else
		{
			ProceduralTexturedQuad script = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
			
			// Slashes are swapped to backslashes before asking for the pre-padding size, while the
			// texture itself is fetched with the path as given.
			string newFilename = imagePath.Replace("/", "\\");
			
			_file = imagePath;
			_rawSize = Singleton.GetInstance()._textureManager.GetImageSizeUnPowerOf2(newFilename);
			
			// When no un-padded size is known, the texture's own dimensions are used.
			if (_rawSize.x == 0 || _rawSize.y == 0)
			{
				_rawSize.x =_texture.width;
				_rawSize.y =_texture.height;
			}
			
			// The anchor is always the center of the raw image.
			_anchor = _rawSize / 2;
			script.SetTexture(_texture, _rawSize );	
		}




		
		if(parent != null )
		{
			SetParentTransform(parent);
			// Only reset when a parent is given, so the sprite sits at the parent's origin.
			SetPosition(0,0,0);
		}
	}


	public void InitSprite(string name, string imagePath, Rect rec )
	{
		_name = name;
		_spriteGameObject.name = name;
		_texture = Singleton.GetInstance()._textureManager.GetTexture(imagePath);

		if (_texture == null)
		{
			Debug.LogError("Sprite3D() - NULL TEXTURE: " + imagePath);
		} 
		else
		{
			ProceduralTexturedQuad script = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();

			_file = imagePath;

			_rawSize = new Vector2(rec.width, rec.height);
			
			_anchor = _rawSize / 2;
			script.SetTexture(_texture, _rawSize );	
		}

		SetRect( rec );
	}


	public void InitSprite(string name, Texture2D texture )
	{
		_name = name;
		_spriteGameObject.name = name;
		
		if (texture == null)
		{
			Debug.LogError("Sprite3D() - NULL TEXTURE");
		} 
		else
		{
			_texture = texture;

			ProceduralTexturedQuad script = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
			_rawSize = new Vector2(_texture.width, _texture.height);

			_anchor = _rawSize / 2;
			script.SetTexture(_texture, _rawSize );	
		}
	}

	public void SetParentTransform(GameObject obj)
	{
		_spriteGameObject.transform.parent = obj.transform;
	}

	public void Set3DWorldPosition(float x, float y, float z)
	{
		Vector3 pos = _spriteGameObject.gameObject.transform.localPosition;
		pos.x = x;
		pos.y = y;
		// Z is stored negated so callers pass larger values to bring a sprite toward the camera;
		// GetZPosition negates it back, and the two must stay paired.
		pos.z = z * -1;
		_spriteGameObject.gameObject.transform.localPosition = pos;
	}

	public void SetZPosition(float z)
	{
		Vector3 pos = _spriteGameObject.gameObject.transform.localPosition;
		pos.z = z * -1;
		_spriteGameObject.gameObject.transform.localPosition = pos;
	}

	public float AdjustLayering()
	{

		float y = (_rawSize.y * _scale.y);
		// Screen-to-floor flip: _rawY is measured from the top, so the foot line in bottom-up
		// screen pixels is SCREEN_HEIGHT minus the sprite's bottom edge, raised by _spriteBase of
		// the scaled height. With height 768, _rawY 100, size 200 at scale 1 and base 0.5, footY
		// is 768-300+100 = 568.
		float footY = ConsVariable.SCREEN_HEIGHT - (_rawY + (_rawSize.y * _scale.y)) + (_spriteBase * y);
		
		// Depth grows with distance below the floor line, so sprites standing lower on screen get
		// a larger Z and draw in front; _floorLayer offsets the whole floor band.
		float bw = (float)(Singleton.GetInstance()._floorY - footY) * ConsVariable._Zmultiplier + (float)Singleton.GetInstance()._floorLayer;
		
		SetZPosition(bw);
		
		return bw;
	}

	public float GetZPosition()
	{
		Vector3 pos = _spriteGameObject.gameObject.transform.localPosition;

		// Undoes the negation applied by SetZPosition and Set3DWorldPosition.
		return pos.z * -1;
	}


	//not restore the image to raw size
	public void AddBoundingBoxBasedTexture() 
	{
		if (_boundingBox == null)
		{
			_boundingBox = new Aabb2();
		}

		UpdateTextureBoundingBox();
	}

	//this function only read the _rawSize, _raw, _rawY, _scale to update _boundingBox. No modify
	public void UpdateTextureBoundingBox()
	{
		// The box lives in bottom-up screen pixels while _rawX/_rawY are top-left, top-down; this
		// converts the bottom edge of the scaled image. Callers of HitTest rely on that frame.
		float boxY = ConsVariable.SCREEN_HEIGHT - (_rawY + (_rawSize.y * _scale.y));

		// The box is emptied before refilling, so it always holds just these two corners and never
		// grows across updates.
		_boundingBox.Empty();
		_boundingBox.AddToContain (new Vector2(_rawX, boxY));
		_boundingBox.AddToContain (new Vector2(_rawX + (_rawSize.x * _scale.x), ConsVariable.SCREEN_HEIGHT - _rawY));
	}


	public void UpdateBoundingBoxByPixelInset()
	{
		if(_boundingBox == null ) return;


		UpdateTextureBoundingBox();
	}

	//!不含scale的 rect   ! x, y is left top corner
	public void SetPosition( float left, float top, float zworld )
	{
		_rawX = left;
		_rawY = top;

		UpdateTextureBoundingBox();

		// The world position is taken from the box center, so the bounding box must be refreshed
		// before this line or the quad lands at the previous spot.
		Vector3 pos = HoUtils.ScreenToWorld(_boundingBox.GetCenter());

		pos.z = zworld * -1;


		_spriteGameObject.gameObject.transform.localPosition = pos;
	}

	public Vector2 GetPosition( bool center =false  )
	{
		if (center)
			return new Vector2( _rawX+_rawSize.x*_scale.x*0.5f, _rawY+_rawSize.y*_scale.y*0.5f);
		else
			return new Vector2( _rawX, _rawY);
	}

	public Vector2 GetBottomPosition( bool center =false  )
	{
		if (center)
			return new Vector2( _rawX+_rawSize.x*_scale.x*0.5f, _rawY+_rawSize.y*_scale.y );
		else
			return new Vector2( _rawX, _rawY+_rawSize.y*_scale.y);
	}

	public Vector2 GetSize(bool considerScale  = true)
	{
		if (considerScale)
		{
			return new Vector2(_rawSize.x*_scale.x, _rawSize.y*_scale.y);
		} else
		{
			return _rawSize;
		}
	}

	public Rect GetRect()
	{
		Vector2 size 	= GetSize();
		Vector2 pos 	= GetPosition();
		return new Rect(pos.x, pos.y, size.x, size.y);
	}

	public Aabb2 GetBoundingBox()
	{
		return _boundingBox;
	}

	public Rect RemoveScaleFromRect(Rect r)
	{
		return new Rect(r.x, r.y, r.width  / _scale.x, r.height / _scale.y);
	}
	

	public Rect GetTextureRect()
	{
		return GetPixelInset();
	}

	public void SetPixelInset(Rect r)
	{
		// Converts a bottom-up inset rect into the top-down left/top that SetPosition expects.
		SetPosition(r.x, ConsVariable.SCREEN_HEIGHT - (r.y+r.height), r.width, r.height);	
	}

	public Rect GetPixelInset() 
	{
		// Returns the unscaled size, so it matches the drawn image only at scale 1.
		return new Rect(_rawX, ConsVariable.SCREEN_HEIGHT - _rawY - _rawSize.y, _rawSize.x, _rawSize.y);
	}

	public void SetRect( Rect rec )
	{
		SetPosition( rec.x, rec.y, rec.width, rec.height );
	}
	
	//! Sets X, Y position  ! if center is set to true, then the point (X,Y) specified will be the center of the image, not the normal top left corner 
	public void SetPosition(float left, float top, bool center = false, bool usebounding = true)
	{
		if (center)
		{
			left -= _scale.x * _rawSize.x * 0.5f;
			top -= _scale.y * _rawSize.y * 0.5f;
		}
		// Keeps the current depth; only the screen position changes.
		SetPosition(left, top, GetZPosition());
	}

	//! Position and size the sprite - NOT USING _scale.  !	xPixel	X pixel location for image to be located at yPixel	Y pixel location for image to be located at wPixel	How wide to scale this image in pixels hPixel	How tall to scale this image in pixels
	public void SetPosition(float xPixel, float yPixel, float wPixel, float hPixel)
	{
		// Scale is derived from the requested pixel size, so a zero _rawSize divides by zero.
		// Scaling happens before positioning because ScaleSprite moves _rawX/_rawY to keep the old
		// center.
		ScaleSprite(wPixel / this._rawSize.x, hPixel / this._rawSize.y);
		SetPosition(xPixel, yPixel, false,true);
	}

	//!  ! Sets X, Y position and resizes the sprite to fit the given bounding box, parameters are in pixels
	public void ForceSetPosition(float x, float y, float boundingW, float boundingH)
	{
		ScaleSprite(boundingW/ this._rawSize.x, boundingH / this._rawSize.y);
		SetPosition(x, y, false, true);
	}
	
	//! Sets X, Y position of the sprite from the bottom left ! if center is set to true, then the point (X,Y) specified will be the center of the image, not the normal bottom left corner 
	public void SetBottomPosition(float x, float y, bool center = false, bool bounding = true)
	{
		if (bounding && _boundingBox != null)
		{
			if (center)
			{
				x -= _boundingBox.GetSize().x * 0.5f;
			}
			
			// The bounding box already includes scale, so this branch and the raw-size branch give
			// the same offset while the box is current.
			y -= _boundingBox.GetSize().y;
			
		} else
		{
			if (center)
			{
				x -= _rawSize.x * _scale.x * 0.5f;
			}
			
			y -= _rawSize.y * _scale.y;
		}
		SetPosition(x, y);
	}
	
	//! Scales the image relative to its original size, keeping its center in place
	public void ScaleSprite( float percentX, float percentY)
	{
		Vector2 currentPos = GetPosition(true);
		
		_scale.x = percentX;
		_scale.y = percentY;

		ProceduralTexturedQuad script = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
		
		if (script != null)
		{
			script.SetScale_Pixels(_scale.x * _rawSize.x, _scale.y * _rawSize.y);
		}


		// Recomputes the top-left from the saved center so the image grows or shrinks about its
		// middle. A 100-pixel sprite at x 0 scaled to 2 moves to x -50.
		_rawX = currentPos.x - 0.5f * _scale.x * _rawSize.x;
		_rawY = currentPos.y - 0.5f *_scale.y * _rawSize.y;
		
		UpdateTextureBoundingBox();
	}
	
	//! Scales the image uniformly
	public void ScaleSprite(float percent)
	{
		ScaleSprite(percent, percent);
	}


	//! shows or hides this sprite
	public void SetVisible(bool value) 
	{
		_spriteGameObject.SetActive( value );
	}


	//! returns true if this sprite is visible on the screen
	public bool GetVisibility() 
	{
		return _spriteGameObject.active;			
	}

	
	//! returns true if sprite has that pixel X,Y in the image
	public bool HitTest( float x, float y ) 
	{
		
		if (!_spriteGameObject.active) 
			return false;

		if (_FadeOut) 
			return false;
		
		// Incoming coordinates are divided by the global display scale to reach the
		// design-resolution frame of the bounding box.
		return _boundingBox.Contains( new Vector2(x / Singleton.GetInstance()._ScaleX, y / Singleton.GetInstance()._ScaleY ));
	}
	
	public bool HitTestIgnoreVisibility(float x, float y) 
	{
		return _boundingBox.Contains( new Vector2(x/Singleton.GetInstance()._ScaleX, y/Singleton.GetInstance()._ScaleY ));
	}
	
	//! returns true if sprite has that pixel X,Y in the image
	public bool HitTestWithAlpha( float x, float y, float a) 
	{
		bool bOK = false;
		
		if ( (_boundingBox != null) && HitTest(x,y) )
		{
			// Uses ConsVariable's scale here, not the Singleton's scale used by HitTest; both must
			// agree for the pixel lookup to line up with the box test.
			x = x/ConsVariable._ScaleX;
			y = y/ConsVariable._ScaleY;
			
			Rect sr = GetPixelInset();
			
			ProceduralTexturedQuad script = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
			Vector2 uv = script.bottomLeftUv;
			
			
			// Texel offset from the sprite's bottom-left plus the quad's UV origin in texels; it
			// assumes scale 1, since the inset rect is unscaled.
			int u = (int)(x-sr.xMin+ (uv.x * _texture.width));
			int v = (int)(y-sr.y+ (uv.y * _texture.height));
			
			Color c = _texture.GetPixel(u,v);
			
			// Only texels strictly more opaque than the threshold count as a hit.
			if (c.a > a) 
				bOK = true;
			
		}  
		return bOK;
	}
	
	//! flips just this sprite!
	public void FlipSprite()
	{

		Quaternion rot = _spriteGameObject.transform.localRotation;
		
		// An unflipped rotation has y near 0; anything else resets to unrotated, so each call
		// toggles.
		if (rot.y < 0.1f)
		{
			rot.SetEulerRotation(0,ConsVariable.PI,0);
		}
		else
		{
			rot.SetEulerRotation(0,0,0);
		}
		
		_spriteGameObject.transform.localRotation = rot;
	}

	public bool GetFlipped()
	{
		Quaternion rot = _spriteGameObject.transform.localRotation;
		// A 180-degree turn about Y gives a quaternion y of about plus or minus 1.
		return (rot.y < -0.5f || rot.y > 0.5f);
	}
	
	//! returns the gameObject which renders this sprite
	public GameObject GetGameObject()
	{
		return _spriteGameObject;
	}

	//! returns the center point (could be negative or off-screen) of the sprite
	public Vector2 GetCenter() 
	{
		return GetPosition(true);		
	}

	public Texture2D GetTexture()
	{
		return _texture;
	}

	public void SetTexture(Texture2D texture )
	{
		_texture = texture;
		ProceduralTexturedQuad script = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
		
		if (script == null)
			script = _spriteGameObject.AddComponent<ProceduralTexturedQuad>();

		script.SetTexture(_texture, _rawSize );
	}

	public void ChangeTexture(Texture2D texture )
	{
		SetTexture( texture );
	}

	//! new texture is the desired size; sets the raw size and updates the bounding box
	public void ChangeTexture(Texture2D texture , float x, float y)
	{
		_rawSize.x 	= x;
		_rawSize.y 	= y;
		
		SetTexture(texture);
		UpdateTextureBoundingBox();
	}
	
	
	public void SetAlpha(float value)
	{	
		ProceduralTexturedQuad script = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
		
		Color c 			= script.GetMaterial().color;
		c.a 					= value;
		
		script.GetMaterial().color = c;
	}

	public float GetAlpha() 
	{	
		// Returns the material alpha, so it is the inverse of SetAlpha.
		float nAlpha = GetColor().a;
		return nAlpha;
	}
	
	public void SetColor(Color color)
	{
		ProceduralTexturedQuad script = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
		
		script.GetMaterial().SetColor("_Color", color);
	}

	public Color GetColor() 
	{
		ProceduralTexturedQuad script = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
		return script.GetMaterial().color;	
	}
	
	public void DestroySprite() 
	{
		// After this call the sprite must not be used; the game object and texture reference are
		// gone.
		_boundingBox.Destroy();

		_texture 	 = null;
		
		GameObject.Destroy( _spriteGameObject );								
	}
}
