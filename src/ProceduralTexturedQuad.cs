using UnityEngine;

/// <summary>
/// The textured quad behind Sprite, Sprite3D and AnimatedSprite3D. It keeps the quad's texture,
/// the four corner UVs, its size in pixels and its own material, and builds the four vertices and
/// UVs a mesh would get: the quad is centred on its object, which the sprites place at the centre
/// of their bounding box. Its size lives here, not in transform.localScale, because other sprites
/// are parented under sprite objects. Nothing is drawn: the quad is kept as state.
/// </summary>
public class ProceduralTexturedQuad : MonoBehaviour
{
	// A new quad shows the whole texture.
	public Vector2 topLeftUv = new Vector2(0f, 1f);
	public Vector2 topRightUv = new Vector2(1f, 1f);
	public Vector2 bottomRightUv = new Vector2(1f, 0f);
	public Vector2 bottomLeftUv = new Vector2(0f, 0f);

	public Texture texture = null;

	// Unscaled pixel size of the part of the texture the UVs select, and the size the quad is
	// shown at. A quad nobody has sized is one unit square.
	private Vector2 _imageSize = new Vector2(1f, 1f);
	private Vector2 _size = new Vector2(1f, 1f);

	private Material _material = new Material();

	// The mesh: corners in the order top left, top right, bottom right, bottom left.
	private Vector3[] _vertices = new Vector3[4];
	private Vector2[] _uv = new Vector2[4];

	/// <summary>
	/// Shows the whole texture at its own size. A null texture is only stored.
	/// </summary>
	public void SetTexture(Texture2D tex)
	{
		if (tex == null)
		{
			SetTexture(tex, _imageSize);
			return;
		}
		SetTexture(tex, new Vector2(tex.width, tex.height));
	}

	/// <summary>
	/// Shows the image of rawSize pixels that sits in the top-left corner of the texture (art is
	/// padded to a power of two on the right and at the bottom), so the bottom-left UV is raised by
	/// the padding: a 200x150 image in a 256x256 texture spans u 0..0.78125, v 0.4140625..1. The
	/// quad keeps its current scale.
	/// </summary>
	public void SetTexture(Texture2D tex, Vector2 rawSize)
	{
		texture = tex;
		if (tex != null)
		{
			float u = rawSize.x / tex.width;
			float v = 1.0f - rawSize.y / tex.height;

			topLeftUv = new Vector2(0f, 1f);
			topRightUv = new Vector2(u, 1f);
			bottomRightUv = new Vector2(u, v);
			bottomLeftUv = new Vector2(0f, v);
		}
		SetImageSize(rawSize);
		GenerateMesh();
	}

	/// <summary>
	/// The size the quad is shown at, in pixels (the image size times the sprite's scale).
	/// </summary>
	public void SetScale_Pixels(float w, float h)
	{
		_size = new Vector2(w, h);
		GenerateMesh();
	}

	/// <summary>
	/// Shows one frame of a filmstrip texture: its four UVs and its pixel size, at the quad's
	/// current scale.
	/// </summary>
	public void SetUVmap(Frame frame)
	{
		topLeftUv = frame._topLeftUv;
		topRightUv = frame._topRightUv;
		bottomRightUv = frame._bottomRightUv;
		bottomLeftUv = frame._bottomLeftUv;

		SetImageSize(frame._size);
		GenerateMesh();
	}

	/// <summary>
	/// This quad's own material; callers read and set its color.
	/// </summary>
	public Material GetMaterial()
	{
		return _material;
	}

	/// <summary>
	/// Rebuilds the four vertices, centred on the object and _size pixels across, and the four UVs
	/// from the UV fields.
	/// </summary>
	public void GenerateMesh()
	{
		float halfW = _size.x * 0.5f;
		float halfH = _size.y * 0.5f;

		_vertices[0] = new Vector3(-halfW, halfH, 0f);
		_vertices[1] = new Vector3(halfW, halfH, 0f);
		_vertices[2] = new Vector3(halfW, -halfH, 0f);
		_vertices[3] = new Vector3(-halfW, -halfH, 0f);

		_uv[0] = topLeftUv;
		_uv[1] = topRightUv;
		_uv[2] = bottomRightUv;
		_uv[3] = bottomLeftUv;
	}

	/// <summary>
	/// A new image keeps the scale the quad is shown at; an axis with no size yet counts as
	/// unscaled.
	/// </summary>
	private void SetImageSize(Vector2 imageSize)
	{
		float scaleX = _imageSize.x != 0f ? _size.x / _imageSize.x : 1f;
		float scaleY = _imageSize.y != 0f ? _size.y / _imageSize.y : 1f;

		_imageSize = imageSize;
		_size = new Vector2(imageSize.x * scaleX, imageSize.y * scaleY);
	}
}
