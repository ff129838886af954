/*
 * Wraps a Unity GUITexture on an instantiated prefab as a 2D sprite that callers place in a
 * 1024x768 space with its origin at the top left. The position setters convert that space to the
 * GUITexture's pixelInset, whose origin is at the bottom left. SetPixelInset is the common write
 * step: it pads to the power-of-two size, mirrors flipped sprites and multiplies by ConsVariable's
 * scale factors. RemoveScaleFromRect undoes those steps when the inset is read back. An optional
 * Aabb2 box, held in scaled pixels, is rebuilt after most moves and drives HitTest and
 * HitTestWithAlpha. InitSprite must run first, since most members dereference the game object,
 * GUITexture or texture it sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Sprite2D
{		//2D sprite class


    private const int SCREEN_WIDTH  = 1024;
    /// <summary>
    /// Height of the design space. Subtracting from it converts y between the top-left origin
    /// callers use and the bottom-left origin of pixelInset.
    /// </summary>
    private const int SCREEN_HEIGHT = 768;
    public string           _name;          //name of the sprite
    public string           _file;          // the filename.  Mostly used for debug purposes.  Not gurenteed to exist
    private GUITexture      _guitexture;    //unity2d-specific sprite class
    private GameObject      _spriteGameObject;
    private Aabb2           _boundingBox;   //bounding box used for test testing vs point
    private Texture2D       _texture;
    /// <summary>
    /// Padded texture size. On any axis where it exceeds _rSize, AddPowerOf2 draws at this size and
    /// RemovePowerOf2 reports _rSize instead. The zero default never exceeds a non-negative _rSize,
    /// so it adds no padding.
    /// </summary>
    public Vector2          _pow2Size = new Vector2(0,0);
    public bool             _IsCenter;
    /// <summary>
    /// For a flipped sprite, twice its x is added to the inset x on write and subtracted on read.
    /// GetPositionWithoutAnchor also offsets by it.
    /// </summary>
    public Vector2          _anchor = new Vector2(0.0f,0.0f );  //set from spritesheet
    public float            rawX;
    public float            rawY;
    public bool             _FadeOut;
    public float            _spriteBase = 0.5f; //base of the sprite, from art team. this is used to calculate a depth value
    /// <summary>
    /// Holds 1 or -1, and FlipSprite toggles it. When negative, the stored inset width is kept
    /// negative, which mirrors the texture.
    /// </summary>
    public int              _flip = 1;
    private Vector2         _bottomPosition;
    private Vector2         _Position;

    /// <summary>
    /// Overwritten with the bounding width and height by both four-argument position setters.
    /// </summary>
    public Vector2          _rSize;  // raw size read from xml
    /// <summary>
    /// Centre of the sprite in unscaled, bottom-left-origin pixels, written by the position
    /// setters.
    /// </summary>
    public Point            positionInPoint = new Point();

    private Vector2         _hittest;

    /// <summary>
    /// Stays true until the first positioning call. Until then the current inset size is not used,
    /// and _rSize or the texture size stands in for it.
    /// </summary>
    private bool            initialized = true;  //hack to fix positioning problem

    public Sprite2D()
    {

    }

    public void                 InitSprite(string name, string imagePath)
    {
        this._name = name;


        //build gameobject
        this._spriteGameObject = (GameObject) UnityEngine.Object.Instantiate(Singleton.GetInstance()._prefabManager.GetPrefab("Prefab/GuiTexturePrefab"), Vector3.zero, Quaternion.identity);
        this._spriteGameObject.gameObject.name = "sprite "+name;

        this._texture = Singleton.GetInstance()._textureManager.GetTexture(imagePath);

        // Backslashes are used only for the size lookup; the texture itself is loaded with the
        // original path.
        string imageFilePath    = imagePath.Replace("/","\\");
        this._file              = imagePath;
        this._rSize             = Singleton.GetInstance()._textureManager.GetImageSizeUnPowerOf2( imageFilePath );
        this._guitexture = _spriteGameObject.GetComponent<GUITexture>();
        this._guitexture.texture = this._texture;

        // Falls back to the loaded texture's dimensions only when the manager reports zero on both
        // axes. A single zero axis is kept as is.
        if ( this._rSize.x == 0 && this._rSize.y == 0 )
        {
            this._rSize.x = _texture.width;
            this._rSize.y = _texture.height;
        }

        // Resets the depth base and disables padding, so calling InitSprite again restores these
        // defaults.
        this._spriteBase       = 0.5f;

        this._pow2Size.x        = 0;
        this._pow2Size.y        = 0;
    }

    public void                 InitSprite(string name, string imagePath, GameObject parent)
    {
        this.InitSprite(name, imagePath);
        // A null parent leaves the sprite at the scene root.
        if (parent != null)
        {
            SetParentTransform(parent);
        }
    }

    /// <summary>
    /// Unlike the path overload, this leaves _rSize, _file and _pow2Size untouched, so _rSize is
    /// zero on a fresh instance. In that case GetTextureSize falls back to the inset size.
    /// </summary>
    public void                 InitSprite(string name, Texture2D tex)
    {
        this._name = name;
        //build gameobject
        this._spriteGameObject = (GameObject) UnityEngine.Object.Instantiate(Singleton.GetInstance()._prefabManager.GetPrefab("Prefab/GuiTexturePrefab"), Vector3.zero, Quaternion.identity);
        this._spriteGameObject.gameObject.name = "sprite "+name;
        this._texture = tex;
        this._guitexture = _spriteGameObject.GetComponent<GUITexture>();
        this._guitexture.texture = this._texture;
    }

    /// <summary>
    /// Swaps only the texture. _rSize and the inset keep their old sizes.
    /// </summary>
    public void         ChangeTexture(Texture2D tex)
    {
        this._texture= tex;
        this._guitexture.texture = tex;
    }

    public void            SetPosition(float x, float y, float boundingW, float boundingH, bool userect = false)
    {   // sets the pixel inset to the specified x,y
        // Unity2d uses the bottom left corner as the anchor instead of the top left
        //but we want to use the top left corner as the anchor, so we must make transformations

        this._rSize.x      = boundingW;
        this._rSize.y      = boundingH;

        this.rawY               = y;
        this.rawX               = x;

        float max_height = SCREEN_HEIGHT;

        float adjustX = 0;
        float adjustY = 0;

        Rect pixelTest      = GetPixelInset();

        if (_boundingBox != null)
        {
            // Offset between the box's unscaled bottom-left corner and the current inset corner.
            // The new box corner is placed at the new inset corner minus this offset.
            adjustX     = _boundingBox.GetBottomLeft().x / ConsVariable._ScaleX - pixelTest.x;
            adjustY     = _boundingBox.GetBottomLeft().y / ConsVariable._ScaleY - pixelTest.y;
        }

        Rect tRect      = RemoveScaleFromRect(this._guitexture.pixelInset);


        // Sprites whose names contain either word use the given bounding size for the inset; all
        // others use the texture's pixel size.
        List<string>    checkList = new List<string>();
        checkList.Add("black");
        checkList.Add("bounding");

        bool checkFull  = false;
        foreach (string word in checkList)
        {
            if (_name.Contains(word))
            {
                checkFull = true;
            }
        }
        if(userect)
        {
            checkFull = true;
        }

        float height    = !checkFull? (_texture.height):(boundingH);
        // Converts top-left y to the inset's bottom edge. Example: y 100 with height 50 gives 768
        // - 150 = 618.
        float y2        = max_height - (y + height);

        tRect.x      = x;
        tRect.y      = y2;
        tRect.width  = !checkFull? (_texture.width):(boundingW);
        tRect.height = !checkFull? (_texture.height):(boundingH);

        //notify
        this.SetPixelInset( tRect );

        if (_boundingBox != null)
        {
            //update bounding box
            this._boundingBox.Empty();
            // The box is rebuilt from the shifted corner and that corner plus _rSize, then
            // multiplied by the scale factors because it is stored in scaled pixels.
            this._boundingBox.AddToContain(new Vector2((tRect.x - adjustX) * ConsVariable._ScaleX, (tRect.y - adjustY) * ConsVariable._ScaleY));
            this._boundingBox.AddToContain(new Vector2((tRect.x - adjustX + this._rSize.x) * ConsVariable._ScaleX, (tRect.y - adjustY + this._rSize.y) * ConsVariable._ScaleY));

            this._boundingBox.DrawDebug(false);
        }

        positionInPoint.x = tRect.x + _rSize.x / 2;
        positionInPoint.y = tRect.y + _rSize.y / 2;
        this.initialized  = false;
    }

    /// <summary>
    /// Always sizes the inset from the bounding size and writes it scaled, directly. It skips
    /// SetPixelInset, so there is no padding and no flip handling, and it leaves any bounding box
    /// where it was.
    /// </summary>
    public void         ForceSetPosition(float x, float y, float boundingW, float boundingH)
    {

        this._rSize.x       = boundingW;
        this._rSize.y       = boundingH;

        this.rawY           = y;
        this.rawX           = x;

        Rect tRect  = this._guitexture.pixelInset;


        bool checkFull  = true;

        float height    = !checkFull? (_texture.height):(boundingH);
        float y2        = SCREEN_HEIGHT - (y + height);


        tRect.x         = x;
        tRect.y         = y2;
        tRect.width     = !checkFull? (_texture.width):(boundingW);
        tRect.height    = !checkFull? (_texture.height):(boundingH);



        this._guitexture.pixelInset = new Rect(tRect.x * ConsVariable._ScaleX, tRect.y * ConsVariable._ScaleY, tRect.width * ConsVariable._ScaleX, tRect.height * ConsVariable._ScaleY);

        positionInPoint.x = tRect.x + _rSize.x / 2;
        positionInPoint.y = tRect.y + _rSize.y / 2;
        this.initialized  = false;
    }

    /// <summary>
    /// Takes an unscaled rect and stores it scaled. The power-of-two padding is applied first, so
    /// the padded size is what gets scaled.
    /// </summary>
    public void         SetPixelInset(Rect r)
    {
        r           = AddPowerOf2(r);
        // The && clauses bind before ||, so the width sign is inverted only when it disagrees with
        // _flip. Example: width 64, _flip -1 and anchor x 10 give width -64 and x + 20. Only the
        // flip to a negative width shifts x.
        if (r.width > 0 && _flip < 0 || r.width < 0 && _flip > 0)
        {
            r.width *= -1;

            if (_flip < 0 )
            {
                r.x += _anchor.x * 2;
            }

        }
        r.x         *= ConsVariable._ScaleX;
        r.width     *= ConsVariable._ScaleX;
        r.y         *= ConsVariable._ScaleY;
        r.height    *= ConsVariable._ScaleY;

        this._guitexture.pixelInset = r;
    }

    public void UpdateBoundingBoxByPixelInset()
    {
        if (_boundingBox != null)
        {

            this._boundingBox.Empty();
            // The box is rebuilt from GetTextureRect: the scaled inset, with any padded axis
            // trimmed back to _rSize.
            this._boundingBox.SetRect(GetTextureRect());
            this._boundingBox.DrawDebug(false);
        }
    }

    /// <summary>
    /// x and y give the top-left corner, or the centre when center is true. On the first call the
    /// size comes from _rSize; later calls reuse the current inset size. With a bounding box and
    /// usebounding, GetTextureSize overrides both, truncated to whole pixels.
    /// </summary>
    public void         SetPosition(float x, float y, bool center=false, bool usebounding=true )    //sets the pixel position based off of changed raw values
    {
        Rect pixelInset = RemoveScaleFromRect(this._guitexture.pixelInset);
        this.rawY       = y;
        this.rawX       = x;

        float width     = 0f;
        float height    = 0f;

        if(initialized) //fix for some position issues.  Pixelinset after object creation is unknwon
        {
            this.initialized = false;
            width = this._rSize.x;
            height = this._rSize.y;
        }
        else
        {
            width   = pixelInset.width;
            height  = pixelInset.height;
        }

        Aabb2   bBox    = GetBoundingBox();
        if (bBox != null )
        {
            if (usebounding)
            {
                Vector2 r2sz    = GetTextureSize();
                width           = (int)r2sz.x;
                height          = (int)GetTextureSize().y;
            }
        }

        float max_height    = SCREEN_HEIGHT;
        float y2            = max_height - (y + height);

        if ( center )
        {
            this._IsCenter      = center;
            x                   -= (width / 2f);
            // Example: x 200, y 100, width 40, height 60. y2 = 768 - 160 = 608, raised to 638, and
            // x becomes 180, so the sprite's centre lies at top-left y 100.
            y2                  += (height / 2f);
        }
        pixelInset.x        = x;
        pixelInset.y        = y2;
        pixelInset.width    = width;
        pixelInset.height   = height;
        this.SetPixelInset( pixelInset );

        // The integer division drops half pixels: a width of 41 adds 20.
        this.positionInPoint.x  = pixelInset.x + (int)width / 2;
        this.positionInPoint.y  = pixelInset.y + height / 2;

        UpdateBoundingBoxByPixelInset();
    }
    /// <summary>
    /// Unlike SetPosition, x and y go into the inset without scaling, and only width and height are
    /// scaled. It also bypasses SetPixelInset, so there is no padding or flip. Any bounding box
    /// sets the size, and on the first call the texture's pixel size does.
    /// </summary>
    public void         SetPositionNoScaling(float x, float y, bool center = true )    //sets the pixel position based off of changed raw values
    {
        Rect pixelInset = _guitexture.pixelInset;
        // Only the size is unscaled here; x and y are overwritten below anyway.
        pixelInset.width /= ConsVariable._ScaleX;
        pixelInset.height /= ConsVariable._ScaleY;
        this.rawY       = y;
        this.rawX       = x;

        float width     = 0f;
        float height    = 0f;

        if(initialized) //fix for some position issues.  Pixelinset after object creation is unknwon
        {
            this.initialized = false;
            width = this._guitexture.texture.width;
            height = this._guitexture.texture.height;
        }
        else
        {
            width   = pixelInset.width;
            height  = pixelInset.height;
        }

        Aabb2   bBox    = GetBoundingBox();
        if (bBox != null )
        {
            Vector2 size    = bBox.GetSize();
            width           = (int)size.x;
            height          = (int)bBox.GetSize().y;
        }
        float max_height = SCREEN_HEIGHT;
        float y2        = max_height - (y + height);

        if ( center )
        {
            this._IsCenter      = center;
            x                   -= ((int) width / 2);
            y2                  += (height / 2f);
        }
        pixelInset.x       = x;
        pixelInset.y       = y2;
        pixelInset.width   = width * ConsVariable._ScaleX;
        pixelInset.height  = height * ConsVariable._ScaleY;
        this._guitexture.pixelInset = pixelInset;
        this.positionInPoint.x = pixelInset.x + (int)width / 2;
        this.positionInPoint.y = pixelInset.y + height / 2;

        UpdateBoundingBoxByPixelInset();
    }

    /// <summary>
    /// x and y are written as inset coordinates, with a bottom-left origin and no scaling. Only the
    /// size is scaled.
    /// </summary>
    public void         SetPositionNoScaling(float x, float y, float w, float h)
    {
        Rect pixelInset = new Rect();
        pixelInset.x = x;
        pixelInset.y = y;
        pixelInset.width = w * ConsVariable._ScaleX;
        pixelInset.height = h * ConsVariable._ScaleY;
        _guitexture.pixelInset = pixelInset;

        UpdateBoundingBoxByPixelInset();
    }
    /// <summary>
    /// Reverses SetPixelInset for a scaled rect: divides out the scale factors, restores a positive
    /// width and removes the anchor shift on flipped sprites, then reports padded axes at _rSize.
    /// </summary>
    public Rect         RemoveScaleFromRect(Rect r)
    {
        Rect            tRect   = r;
        tRect.x         /= ConsVariable._ScaleX;
        tRect.y         /= ConsVariable._ScaleY;
        tRect.width     /= ConsVariable._ScaleX;
        tRect.height    /= ConsVariable._ScaleY;
        if(_flip < 0)
        {
            tRect.width *= -1;

            if (_flip < 0)
            {
                tRect.x -= _anchor.x * 2; 
            }
        }
        tRect           = RemovePowerOf2(tRect);
        return tRect;
    }

    public Rect         GetPixelInset()
    {
        return RemoveScaleFromRect(this._guitexture.pixelInset);
    }

    public Rect         GetRect()
    {
        return GetPixelInset();
    }

    /// <summary>
    /// With true, returns the unscaled inset size. With false, returns the stored box's size in
    /// scaled pixels; this needs a bounding box, or the null field throws NullReferenceException.
    /// </summary>
    public Vector2 GetSize(bool considerScale = true )
    {
        Rect r = GetPixelInset();
        if (considerScale )
        {
            return new Vector2(r.width, r.height);
        }
        else
        {
            return this._boundingBox.GetSize();
        }
    }


    /// <summary>
    /// y is the sprite's bottom edge in top-left space, so the inset y is just 768 - y. The size is
    /// the texture's pixel size unless a box exists and bounding is true.
    /// </summary>
    public void         SetBottomPosition(float x, float y, bool center = false, bool bounding=true)    //sets the pixel position based off of changed raw values
    {
        Rect pixelInset = RemoveScaleFromRect(this._guitexture.pixelInset);
        float width     = _texture.width; 
        float height    = _texture.height;

        Aabb2   bBox    = GetBoundingBox();
        if (bBox != null )
        {
            if (bounding)
            {
                Vector2 size    = bBox.GetSize();
                width           = size.x;
                height          = bBox.GetSize().y;

            }
        }

        float max_height    = SCREEN_HEIGHT;
        // Example: a bottom edge at y 700 gives an inset y of 68.
        float y2            = max_height - y;

        if ( center )
        {
            x                   -= width / 2f;
        }
        pixelInset.x        = x;
        pixelInset.y        = y2;
        pixelInset.width    = width;
        pixelInset.height   = height;
        this.SetPixelInset( pixelInset );
        UpdateBoundingBoxByPixelInset();
    }

    /// <summary>
    /// Inverse of SetBottomPosition: returns the bottom edge in top-left space. center adds half
    /// the width only.
    /// </summary>
    public Vector2 GetBottomPosition(bool center=false)
    {
        Rect pixelInset = RemoveScaleFromRect(this._guitexture.pixelInset);
        float xx        = pixelInset.x;
        float yy        = SCREEN_HEIGHT - pixelInset.y;

        if (center)
        {
            xx       += pixelInset.width / 2f;
        }
        _bottomPosition.x = xx;
        _bottomPosition.y = yy;


        // Returns a copy, since Vector2 is a struct. The field is only scratch storage.
        return _bottomPosition;
    }

    public Vector2 GetPosition(bool center=false)
    {
        Rect pixelInset = RemoveScaleFromRect(this._guitexture.pixelInset);
        float xx        = pixelInset.x;
        // Top edge in top-left space. Example: inset y 638 with height 60 gives 768 - 698 = 70.
        float yy        = SCREEN_HEIGHT - (pixelInset.y + pixelInset.height );

        if (center)
        {
            xx       += pixelInset.width / 2f;
            yy       += pixelInset.height / 2f;
        }
        _Position.x = xx;
        _Position.y = yy;

        return _Position;
    }

    /// <summary>
    /// Offsets the top-left position by the anchor, then converts y back to a bottom-left origin
    /// using ConsVariable.SCREEN_HEIGHT rather than this class's constant.
    /// </summary>
    public Vector2 GetPositionWithoutAnchor()
    {
        Vector2 v = GetPosition();
        v.x += this._anchor.x;
        v.y -= this._anchor.y;
        v.y =ConsVariable.SCREEN_HEIGHT - v.y;
        return v;
    }

    /// <summary>
    /// Only the first call has any effect. The corners are given unscaled and stored scaled.
    /// </summary>
    public void         AddBoundingBox(Vector2 min, Vector2 max)
    {
        if (this._boundingBox == null)
        {
            min.x *= ConsVariable._ScaleX;
            min.y *= ConsVariable._ScaleY;
            max.x *= ConsVariable._ScaleX;
            max.y *= ConsVariable._ScaleY;
            this._boundingBox               = new Aabb2(min, max, true);
            if (ConsVariable.showDebug )
            {
                this._boundingBox._boundingDebug.GetGameObject().transform.parent = this._spriteGameObject.transform;
                this._boundingBox._boundingDebug.SetZPosition(ConsVariable.DebugAabbZ);
            }
        }
    }

    /// <summary>
    /// Builds a box of _rSize at the inset corner, raised by the texture's height minus _rSize.y.
    /// Example: texture height 128, _rSize.y 100 and inset y 50 give min y 78 and max y 178.
    /// </summary>
    public void         AddBoundingBoxBasedTexture()
    {
        Vector2         bMin;
        Vector2         bMax;
        Rect            r        = this.GetGUITexture().pixelInset;
        float           x           = r.x/ConsVariable._ScaleX;
        float           width       = this._rSize.x;
        float           y           = this.GetGUITexture().pixelInset.y/ConsVariable._ScaleY;
        float           height      = this._rSize.y;
        bMin.x  = x;
        bMin.y  = y + (this._texture.height - height);
        bMax.x  = x + width;
        bMax.y  = y + (this._texture.height - height) + height;

        this.AddBoundingBox(bMin, bMax);
    }

    public void         Set3DWorldPosition(float x, float y, float z)
    {
        Vector3     pos = this._guitexture.gameObject.transform.localPosition;
        pos.x           = x;
        pos.y           = y;
        pos.z           = z;

        this._guitexture.gameObject.transform.localPosition = pos;
    }

    /// <summary>
    /// Sets only z, the layer value that AdjustLayering computes.
    /// </summary>
    public void         SetZPosition(float z)
    {
        Vector3     pos = this._guitexture.gameObject.transform.localPosition;
        pos.z           = z;
        this._guitexture.gameObject.transform.localPosition = pos;
    }

    /// <summary>
    /// Re-reads the texture from the component, so _texture follows any change made directly to the
    /// GUITexture.
    /// </summary>
    public Texture2D    GetTexture()
    {
        this._texture   = (Texture2D)this._guitexture.texture;
        return this._texture;
    }

    /// <summary>
    /// The point is compared against the box in scaled pixels. The result is false when there is no
    /// box, the object is inactive, or _FadeOut is set.
    /// </summary>
    public bool         HitTest(float x, float y)
    {
        bool            flag = false;

        this._hittest.x      = x;
        this._hittest.y      = y;

        if ( _boundingBox != null && GetVisibility() && !_FadeOut )
        {
            if(GetFlipped())
            {
                // For a flipped sprite, the test point is shifted right by the box width before
                // the containment check.
                _hittest.x += _boundingBox.GetSize().x;
            }
            flag = this._boundingBox.Contains(this._hittest);
        }

        return flag;
    }

    public GameObject   GetGameObject()
    {
        return this._spriteGameObject;
    }

    public void         SetVisible(bool value)
    {
        this._spriteGameObject.active   = value;
    }

    public bool         GetVisibility()
    {
        return this._spriteGameObject.active;
    }

    public GUITexture   GetGUITexture()
    {
        return this._guitexture;
    }

    /// <summary>
    /// Returns a new box converted to unscaled pixels, or null. Changing the copy leaves the stored
    /// box untouched.
    /// </summary>
    public Aabb2        GetBoundingBox()
    {
        if ( this._boundingBox == null )
        {
            return null;
        }
        Vector2         min = this._boundingBox.GetMinimum();
        Vector2         max = this._boundingBox.GetMaximum();

        min.x           /= ConsVariable._ScaleX;
        min.y           /= ConsVariable._ScaleY;

        max.x           /= ConsVariable._ScaleX;
        max.y           /= ConsVariable._ScaleY;
        return new Aabb2(min, max, false);
    }

    public void         SetAlpha(float pAlpha)
    {
        Color   tClr = this.GetGUITexture().color;
        // Stores half the given alpha, and GetAlpha doubles it back. For example, 1 is stored as
        // 0.5 and read as 1.
        pAlpha      *= 0.5f;

        this.GetGUITexture().color  = Utils.changeColor(this.GetGUITexture().color, tClr.r, tClr.g, tClr.b, pAlpha);
    }

    public float        GetAlpha()
    {
        float   toReturn    = this.GetGUITexture().color.a;
        toReturn            *= 2f;
        return toReturn;
    }

    public void         SetColor(Color color)
    {
        float           alpha       = color.a*0.5f;
        this.GetGUITexture().color  = Utils.changeColor(this.GetGUITexture().color, color.r, color.g, color.b, alpha);
    }

    public void         SetParentTransform(GameObject obj)
    {
        this.GetGameObject().transform.parent   = obj.transform;
    }

    /// <summary>
    /// Passes only when HitTest passes and the texel under the point has alpha strictly above a.
    /// </summary>
    public bool         HitTestWithAlpha(float x, float y, float a)
    {   //hit test with alpha
        bool        flag    = false;
        if(this._boundingBox != null)
        {
            if (this.HitTest(x, y))
            {
                Vector2         bl      = this._boundingBox.GetBottomLeft();
                float           xx      = x - bl.x;
                // Converts the point to texel coordinates from the box's bottom-left corner,
                // adding the padding above the box. Example: corner (100,200), box height 100,
                // texture height 128 and point (110,250) give texel (10,78).
                float           yy      = y - bl.y + (_texture.height - this._boundingBox.GetSize().y);

                int             posx    = (int)xx;
                int             posy    = (int)yy;

                Color           c       = this._texture.GetPixel(posx, posy);

                if ( c.a > a )
                {
                    flag    = true;
                }
            }
        }
        return flag;
    }

    public void         DestroySprite()
    {
        UnityEngine.Object.Destroy(this.GetGameObject());
    }

    /// <summary>
    /// The base is the unscaled inset bottom plus _spriteBase of its height. Example: inset y 100,
    /// height 60 and base 0.5 give 130; floorY 500 and floorLayer 2 then give z = 3.7 + 2 = 5.7.
    /// Sprites nearer the bottom of the screen get a larger z.
    /// </summary>
    public float         AdjustLayering()
    {
        Rect pixelInset = _guitexture.pixelInset;
        float height      = pixelInset.height/ConsVariable._ScaleY;
        float baseHeight  = ((_guitexture.pixelInset.y/ConsVariable._ScaleY + height * _spriteBase));//calculate the base depth of the image
        float depth       = (Singleton.GetInstance()._floorY - baseHeight) * 0.01f + Singleton.GetInstance()._floorLayer;//floor Y minus base plus layer base
        SetZPosition(depth);
        return depth;
    }

    /// <summary>
    /// Scales the current unscaled size, so repeated calls compound: 0.5 twice gives a quarter.
    /// </summary>
    public void         ScaleSprite(float percent)
    {
        Rect pixelInset = RemoveScaleFromRect(_guitexture.pixelInset);
        pixelInset.width *= percent;
        pixelInset.height *= percent;
        SetPixelInset(pixelInset);
    }

    /// <summary>
    /// Takes effect on the next write through SetPixelInset or read through RemoveScaleFromRect.
    /// </summary>
    public void         SetPowerOfTwoDimensions(float x, float y)
    {
        this._pow2Size.x = x;
        this._pow2Size.y = y;
    }

    /// <summary>
    /// Example: _rSize 100x60 with _pow2Size 128x64 turns any rect's size into 128x64. Position is
    /// untouched.
    /// </summary>
    public Rect         AddPowerOf2(Rect rec)
    {
        if ( this._pow2Size.x > this._rSize.x )
        {
            rec.width       = this._pow2Size.x;
        }
        if ( this._pow2Size.y > this._rSize.y )
        {
            rec.height      = this._pow2Size.y;
        }

        return rec;
    }

    public Rect RemovePowerOf2(Rect rec)
    {
        if ( this._pow2Size.x > this._rSize.x )
        {
            rec.width       = this._rSize.x;
        }
        if ( this._pow2Size.y > this._rSize.y )
        {
            rec.height      = this._rSize.y;
        }

        return rec;
    }

    /// <summary>
    /// Works in scaled pixels, unlike RemovePowerOf2. Only padded axes are replaced, and x and y
    /// are untouched.
    /// </summary>
    public Rect GetTextureRect()
    {
        Rect            toReturn   = this._guitexture.pixelInset;

        if ( this._pow2Size.x > this._rSize.x )
        {
            toReturn.width          = this._rSize.x * ConsVariable._ScaleX;
        }
        if ( this._pow2Size.y > this._rSize.y )
        {
            toReturn.height         = this._rSize.y * ConsVariable._ScaleY;
        }

        return toReturn;
    }

    /// <summary>
    /// Centre of the trimmed texture rect, in scaled bottom-left pixels.
    /// </summary>
    public Vector2 GetCenter()
    {
        Rect        r       = GetTextureRect();
        Vector2     center  = new Vector2(r.x, r.y);
        center.x            += (r.width / 2);
        center.y            += (r.height / 2);
        return center;
    }

    public Vector2 GetTextureSize()
    {
        // If either axis of _rSize is zero, returns the raw scaled inset size instead.
        if (_rSize.x == 0f || _rSize.y == 0f) //check for uninitialzed rsize
        {
            Rect pixelInset = this._guitexture.pixelInset;
            return new Vector2(pixelInset.width, this._guitexture.pixelInset.height);
        }
        else
        {
            return _rSize;
        }
    }

    /// <summary>
    /// Negates the width directly, without the anchor shift that SetPixelInset adds. Later writes
    /// see the width sign already matching _flip and leave it alone.
    /// </summary>
    public void FlipSprite()
    {
        _flip *= -1;

        Rect pixelInset = _guitexture.pixelInset;
        pixelInset.width *= -1;
        _guitexture.pixelInset = pixelInset;
    }

    public bool GetFlipped()
    {
        return _flip < 0;
    }

}
