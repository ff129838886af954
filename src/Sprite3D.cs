/*
 * Wraps a GameObject instantiated from the Sprite3DWorld prefab and its ProceduralTexturedQuad so
 * a texture can be placed and sized in screen pixels. Placement is held in _rawX/_rawY (top-left,
 * y measured down from the screen top), _rawSize and _scale. SetPosition and ScaleSprite rebuild a
 * y-up bounding box from these and move the GameObject to its centre through
 * HoUtils.ScreenToWorld. The bounding box serves hit tests. Depth is stored as negated local z. A
 * constructor runs first, then InitSprite supplies the texture and size that scaling divides by.
 */
using System;
using System.Linq;
using UnityEngine;

public class Sprite3D
{
  public Texture2D _texture;
  public GameObject _spriteGameObject;

  //Info
  public string _name;
  public string _file = string.Empty;

  //From Sprite2D
  public Aabb2 _boundingBox;
  public float _rawX;
  public float _rawY;
  /// <summary>
  /// Unscaled pixel size; zero until InitSprite sets it, and SetTexture keeps it.
  /// </summary>
  public Vector2 _rawSize = new Vector2();
  public Vector2 _scale = new Vector2(1.0f, 1.0f);

  /// <summary>
  /// While true, HitTest reports no hit even if the sprite is visible.
  /// </summary>
  public bool _FadeOut = false;
  /// <summary>
  /// Fraction of the scaled height that AdjustLayering adds when computing depth.
  /// </summary>
  public float _spriteBase = 0.5f;
  public Vector2 _anchor = new Vector2(0.0f, 0.0f);

  /// <summary>
  /// Sprite centre in y-up screen pixels, refreshed only by the three-value SetPosition.
  /// </summary>
  public Point positionInPoint = new Point();

  /// <summary>
  /// Leaves _texture null; InitSprite must follow before size-dependent calls.
  /// </summary>
  public Sprite3D()
  {
    _boundingBox = new Aabb2();

    _spriteGameObject =
      (GameObject)GameObject.Instantiate((GameObject)Resources.Load("Prefab/Sprite3DWorld"), Vector3.zero, Quaternion.identity);
    // Later methods fetch the quad with GetComponent, so one is added only when the prefab lacks
    // it.
    ProceduralTexturedQuad spriteQuad = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();

    if (spriteQuad == null)
      spriteQuad = _spriteGameObject.AddComponent<ProceduralTexturedQuad>();
  }

  public Sprite3D(Texture2D texture)
  {
    // A null texture is logged but construction continues.
    if (texture == null)
      Debug.LogError("Sprite3D() - NULL TEXTURE");

    _texture = texture;
    _boundingBox = new Aabb2();

    _spriteGameObject =
      (GameObject)GameObject.Instantiate((GameObject)Resources.Load("Prefab/Sprite3DWorld"), Vector3.zero, Quaternion.identity);
    ProceduralTexturedQuad spriteQuad = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();

    if (spriteQuad == null)
      spriteQuad = _spriteGameObject.AddComponent<ProceduralTexturedQuad>();

    // 강제로 교체
    spriteQuad.SetTexture(_texture);
  }

  //Create Sprite3D with name and set its position
  public void InitSprite(string name, string imagePath, GameObject parent = null)
  {
    _name = name;
    _spriteGameObject.name = name;

    // On a null texture only the name is set; _file, _rawSize and the quad keep their values, and
    // parenting still runs.
    _texture = Singleton.GetInstance()._textureManager.GetTexture(imagePath);
    if (_texture == null)
    {
      Debug.LogError("Sprite3D() - NULL TEXTURE: " + imagePath);
    }
    else
    {
      ProceduralTexturedQuad spriteQuad = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();

      // Backslashes are used only for the size lookup; _file keeps the path as given.
      string pngName = imagePath.Replace("/", "\\");
      _file = imagePath;

      //Scale을 위해 리얼 사이즈를 미리 계산함.
      _rawSize = Singleton.GetInstance()._textureManager.GetImageSizeUnPowerOf2(pngName);
      // The size comes from the texture manager's lookup, not from _texture.width and height as in
      // the other overload.
      _anchor = _rawSize / 2;
      spriteQuad.SetTexture(_texture, _rawSize);
    }

    // Parenting precedes SetPosition so the computed localPosition is relative to the new parent,
    // at depth 0.
    if (parent != null)
    {
      SetParentTransform(parent);
      SetPosition(0.0f, 0.0f, 0.0f);
    }
  }

  /// <summary>
  /// Unlike the path overload, this returns early on a null texture and never reparents.
  /// </summary>
  public void InitSprite(string name, Texture2D texture)
  {
    _name = name;
    _spriteGameObject.name = name;

    if (texture == null)
    {
      Debug.LogError("Sprite3D() - NULL TEXTURE");
      return;
    }
    _texture = texture;

    ProceduralTexturedQuad spriteQuad = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();

    //Scale을 위해 리얼 사이즈를 미리 계산함.
    _rawSize = new Vector2((float)_texture.width, (float)_texture.height);
    _anchor = _rawSize / 2;
    spriteQuad.SetTexture(_texture, _rawSize);
  }

  public void SetTexture(Texture2D texture)
  {
    _texture = texture;
    ProceduralTexturedQuad spriteQuad = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
    // The quad is given the current _rawSize, not the new texture's dimensions.
    spriteQuad.SetTexture(_texture, _rawSize);
  }

  public void ChangeTexture(Texture2D texture)
  {
    SetTexture(texture);
  }

  public void SetParentTransform(GameObject obj)
  {
    _spriteGameObject.transform.parent = obj.transform;
  }

  public void Set3DWorldPosition(float x, float y, float z)
  {
    // Sets the transform directly; _rawX, _rawY and the bounding box are left as they were.
    Vector3 v = _spriteGameObject.gameObject.transform.localPosition;

    v.x = x;
    v.y = y;
    v.z = -1.0f * z;

    _spriteGameObject.gameObject.transform.localPosition = v;
  }

  public void SetZPosition(float z)
  {
    Vector3 v = _spriteGameObject.gameObject.transform.localPosition;
    v.z = -1.0f * z;
    _spriteGameObject.gameObject.transform.localPosition = v;
  }

  public float AdjustLayering()
  {
    // Worked case with assumed values: _rawSize.y 100, scale 1, _ScaleY 2 gives scaledBase 50 + 50
    // = 100; with _floorY 300 and _floorLayer 5, finalZ is (300 - 100) * 0.01 + 5 = 7.
    float scaledH = (_rawSize.y * _scale.y) / ConsVariable._ScaleY;
    float scaledBase = (_rawSize.y * _scale.y) / ConsVariable._ScaleY + _rawSize.y * _scale.y * _spriteBase * 1f;

    float finalZ = ((Singleton.GetInstance()._floorY - scaledBase) * 0.01f) + Singleton.GetInstance()._floorLayer;

    SetZPosition(finalZ);
    return finalZ;
  }

  public float GetZPosition()
  {
    Vector3 v = _spriteGameObject.gameObject.transform.localPosition;
    // Undoes the negation applied by the setters.
    return -1.0f * v.z;
  }

  public void UpdateTextureBoundingBox()
  {
    // With SCREEN_HEIGHT 768, _rawY 100 and scaled height 50, the box spans y 618 to 668.
    float topReverse = ConsVariable.SCREEN_HEIGHT - (_rawY + _rawSize.y * _scale.y);

    // The box must be emptied first or the old corners would stay inside it.
    _boundingBox.Empty();
    _boundingBox.AddToContain(new Vector2(_rawX, topReverse));
    _boundingBox.AddToContain(new Vector2(_rawX + _rawSize.x * _scale.x, ConsVariable.SCREEN_HEIGHT - _rawY));
  }

  //Pivot Offset에 의한 바운딩박스 이탈에 대한 대비책.
  //화면에서 보이는 사이즈와 바운딩을 같게 해준다.
  public void UpdateBoundingBoxByPixelInset()
  {
    if (_boundingBox != null)
    {
      UpdateTextureBoundingBox();
    }
  }

  public void SetPosition(float left, float top, float zworld)
  {
    _rawX = left;
    _rawY = top;

    // The box must be rebuilt before its centre is converted to world space.
    UpdateTextureBoundingBox();
    Vector3 v3 = HoUtils.ScreenToWorld(_boundingBox.GetCenter());

    v3.z = -1 * zworld;
    _spriteGameObject.gameObject.transform.localPosition = v3;

    Vector2 size = GetSize();
    positionInPoint.x = _rawX + size.x/2;
    positionInPoint.y = ConsVariable.SCREEN_HEIGHT - (_rawY + size.y/2);
  }

  public Vector2 GetPosition(bool center = false)
  {
    // Centre uses scaled size, e.g. _rawX 10 and scaled width 40 give x 30.
    if (center)
      return new Vector2(_rawX + _rawSize.x * _scale.x * 0.5f, _rawY + _rawSize.y * _scale.y * 0.5f);

    return new Vector2(_rawX, _rawY);
  }

  public Vector2 GetBottomPosition(bool center = false)
  {
    if (center)
      return new Vector2(_rawX + _rawSize.x * _scale.x * 0.5f, _rawY + _rawSize.y * _scale.y);

    return new Vector2(_rawX, _rawY + _rawSize.y * _scale.y);
  }

  public Vector2 GetSize(bool considerScale = true)
  {
    if(considerScale)
      return new Vector2(_rawSize.x * _scale.x, _rawSize.y * _scale.y);

    return _rawSize;
  }

  public Vector2 GetTextureSize()
  {
    // Throws if no texture has been assigned.
    return new Vector2((float)_texture.width, (float)_texture.height);
  }

  public Rect GetRect()
  {
    Vector2 size = GetSize();
    Vector2 pos = GetPosition();

    return new Rect(pos.x, pos.y, size.x, size.y);
  }

  // For Touch Hit
  public Aabb2 GetBoundingBox()
  {
    return _boundingBox;
  }

  public Rect RemoveScaleFromRect(Rect r)
  {
    Rect newRect = r;
    newRect.width = newRect.width / _scale.x;
    newRect.height = newRect.height / _scale.y;

    return newRect;
  }

  //for drawer 
  // 스프라이트 이미지에서 특정 텍스쳐. Crop Rect
  // 버튼 애니메이션으로 쓰임
  public Rect GetTextureRect()
  {
    return GetPixelInset();
  }

  public void SetPosition(float left, float top, bool center = false, bool usebounding = true)
  {
    // Shifts the given centre to a top-left corner by half the scaled size.
    if (center)
    {
      left = left - _scale.x * _rawSize.x * 0.5f;
      top = top - _scale.y * _rawSize.y * 0.5f;
    }
    // Keeps the current depth.
    SetPosition(left, top, GetZPosition());
  }

  public void SetPosition(float xPixel, float yPixel, float wPixel, float hPixel)
  {
    // Scales to span the given pixels, e.g. _rawSize 200x100 with w 100, h 100 gives scale (0.5,
    // 1); then places the top-left corner.
    ScaleSprite(wPixel / _rawSize.x, hPixel / _rawSize.y);
    SetPosition(xPixel, yPixel, false, true);
  }

  //Pos bottom: 발을 맞춰줌.
  public void SetBottomPosition(float x, float y, bool center = false, bool bounding = true)
  {
    // After any SetPosition or ScaleSprite the box size equals the scaled size, so both branches
    // usually agree.
    if (bounding && _boundingBox != null)
    {
      if (center)
        x = x - _boundingBox.GetSize().x * 0.5f;

      y = y - _boundingBox.GetSize().y;
    }
    else
    {
      if (center)
        x = x - _rawSize.x * _scale.x * 0.5f;

      y = y - _rawSize.y * _scale.y;
    }

    SetPosition(x, y, false, true);
  }

  //Ratio 상관없이 Scale
  public void ForceSetPosition(float x, float y, float boundingW, float boundingH)
  {
    ScaleSprite(boundingW / _rawSize.x, boundingH / _rawSize.y);
    SetPosition(x, y, false, true);
  }

  public void SetPixelInset(Rect r)
  {
    // In the y-up rect, r.y + r.height is the top edge; subtracting from SCREEN_HEIGHT gives the
    // y-down top.
    SetPosition(r.x, ConsVariable.SCREEN_HEIGHT - (r.y + r.height), r.width, r.height);
  }

  public Rect GetPixelInset()
  {
    // Uses unscaled size.
    return new Rect(_rawX, ConsVariable.SCREEN_HEIGHT - _rawY - _rawSize.y, _rawSize.x, _rawSize.y);
  }

  public void SetRect(Rect rec)
  {
    SetPosition(rec.x, rec.y, rec.width, rec.height);
  }

  public void ScaleSprite(float percentX, float percentY)
  {
    // Scaling keeps the centre, e.g. 100x100 at (0, 0) scaled to 2 moves _rawX to -50; the
    // GameObject sits at the box centre, so it needs no move.
    Vector2 center = GetPosition(true);

    _scale.x = percentX;
    _scale.y = percentY;

    ProceduralTexturedQuad spriteQuad = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
    if (spriteQuad != null)
      spriteQuad.SetScale_Pixels(_scale.x * _rawSize.x, _scale.y * _rawSize.y);

    _rawX = center.x - 0.5f * _scale.x * _rawSize.x;
    _rawY = center.y - 0.5f * _scale.y * _rawSize.y;

    UpdateTextureBoundingBox();
  }

  public void ScaleSprite(float percent)
  {
    ScaleSprite(percent, percent);
  }

  public void SetVisible(bool value)
  {
    _spriteGameObject.active = value;
  }

  public bool GetVisibility()
  {
    return _spriteGameObject.active;
  }

  public bool HitTest(float x, float y)
  {
    if (_spriteGameObject.active == false)
      return false;
    if (_FadeOut)
      return false;

    // x and y are y-up screen pixels, matching the box.
    return _boundingBox.Contains(new Vector2(x, y));
  }

  //Brightness를 고려한 히트테스트
  public bool HitTestWithAlpha(float x, float y, float a)
  {
    bool result = false;

    if (_boundingBox != null && HitTest(x, y))
    {
      Rect pixelRect = GetPixelInset();
      ProceduralTexturedQuad spriteQuad = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
      Vector2 uv0 = spriteQuad.bottomLeftUv;

      // Converts the point to texel coordinates inside the quad's UV region, offset by its
      // bottom-left UV.
      int offsetX = (int)(x - pixelRect.xMin + uv0.x * _texture.width);
      int offsetY = (int)(y - pixelRect.y + uv0.y * _texture.height);
      Color color_ = _texture.GetPixel(offsetX, offsetY);

      // Only alpha strictly above a counts as a hit.
      if (color_.a > a)
      {
        result = true;
      }
    }

    return result;
  }

  public void FlipSprite()
  {
    Quaternion rot = _spriteGameObject.transform.localRotation;
    // A quaternion y below 0.1 is treated as unflipped, so this toggles between 0 and
    // ConsVariable.PI about y.
    if (rot.y < 0.1f)
        rot.SetEulerRotation(0.0f, ConsVariable.PI, 0.0f);
    else
        rot.SetEulerRotation(0.0f, 0.0f, 0.0f);
    _spriteGameObject.transform.localRotation = rot;
  }

  public bool GetFlipped()
  {
    Quaternion rot = _spriteGameObject.transform.localRotation;
    // A half-turn about y gives a y component near 1 or -1.
    return rot.y < -0.5 || rot.y > 0.5;
  }

  public GameObject GetGameObject()
  {
    return _spriteGameObject;
  }

  public Vector2 GetCenter()
  {
    // 그대로 넘겨준다.
    return GetPosition(true);
  }

  public Texture2D GetTexture()
  {
    return _texture;
  }

  public void SetAlpha(float value)
  {
    ProceduralTexturedQuad spriteQuad = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
    // Only alpha changes; the colour channels stay.
    Color color = spriteQuad.GetMaterial().color;
    color.a = value;
    spriteQuad.GetMaterial().color = color;
  }

  public float GetAlpha()
  {
    // Reports the material alpha, the inverse of SetAlpha.
    return GetColor().a;
  }

  public void SetColor(Color color)
  {
    ProceduralTexturedQuad spriteQuad = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
    // Writes the shader's _Color property.
    spriteQuad.GetMaterial().SetColor("_Color", color);
  }

  public Color GetColor()
  {
    ProceduralTexturedQuad spriteQuad = _spriteGameObject.GetComponent<ProceduralTexturedQuad>();
    return spriteQuad.GetMaterial().color;
  }

  public void DestroySprite()
  {
    // After this the sprite must not be used; the GameObject is destroyed.
    _boundingBox.Destroy();

    _texture = null;
    UnityEngine.Object.Destroy(_spriteGameObject);
  }
}
