using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's one texture pool, keyed by image path ("Images/...", no extension) or, for textures
/// made at run time, by the name they were added under. An image is loaded from Resources once and
/// then shared.
/// Run-time textures (AddTextureToPool) are not assets, so they must be destroyed by hand: unless
/// added with keep, they are listed, and DestroyListedTextures destroys them. ClearTextures, at
/// every reset of the singletons, forgets everything that was not added with keep, so images are
/// loaded afresh afterwards.
/// </summary>
public class Texture2DManager
{
	private Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();
	private List<string> _keptNames = new List<string>();
	private List<Texture2D> _listedTextures = new List<Texture2D>();

	public Texture2DManager()
	{
	}

	/// <summary>
	/// The texture at path, loaded on first use; null, with an error logged, when there is no such
	/// image.
	/// </summary>
	public Texture2D GetTexture(string path)
	{
		Texture2D tex = GetTextureIfExitst(path);
		if (tex == null)
		{
			Debug.LogError("Texture2DManager.GetTexture - no image at " + path);
		}
		return tex;
	}

	/// <summary>
	/// Like GetTexture, for callers that expect some images to be missing: null and no error when
	/// there is no such image.
	/// </summary>
	public Texture2D GetTextureIfExitst(string path)
	{
		Texture2D tex = null;
		if (_textures.TryGetValue(path, out tex))
		{
			return tex;
		}

		tex = (Texture2D)Resources.Load(path, typeof(Texture2D));
		if (tex != null)
		{
			_textures.Add(path, tex);
		}
		return tex;
	}

	public bool isTextureExist(string path)
	{
		return GetTextureIfExitst(path) != null;
	}

	/// <summary>
	/// Pools a texture made at run time under name, so GetTexture(name) finds it. With keep it
	/// survives ClearTextures and DestroyListedTextures; otherwise it is listed for
	/// DestroyListedTextures. A name already in the pool now gives the new texture.
	/// </summary>
	public void AddTextureToPool(string name, Texture2D tex, bool keep)
	{
		_textures[name] = tex;
		if (keep)
		{
			if (!_keptNames.Contains(name))
				_keptNames.Add(name);
			_listedTextures.Remove(tex);
		}
		else
		{
			_keptNames.Remove(name);
			_listedTextures.Add(tex);
		}
	}

	/// <summary>
	/// The size of the image at path without power-of-two padding. The path uses backslashes, as
	/// the sprites ask for it. No padding table comes with the art, and the images here are loaded
	/// unpadded, so this is the loaded texture's own size; (0,0), which the sprites read as "no
	/// size recorded", when there is no such image.
	/// </summary>
	public Vector2 GetImageSizeUnPowerOf2(string path)
	{
		Texture2D tex = GetTextureIfExitst(path.Replace("\\", "/"));
		if (tex == null)
		{
			return new Vector2(0f, 0f);
		}
		return new Vector2(tex.width, tex.height);
	}

	/// <summary>
	/// Forgets every pooled texture that was not added with keep, then lets the engine unload the
	/// images nothing uses any more. Listed textures stay listed for DestroyListedTextures.
	/// </summary>
	public void ClearTextures()
	{
		Dictionary<string, Texture2D> kept = new Dictionary<string, Texture2D>();
		foreach (string name in _keptNames)
		{
			kept.Add(name, _textures[name]);
		}
		_textures = kept;

		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Destroys every listed run-time texture and takes it out of the pool.
	/// </summary>
	public void DestroyListedTextures()
	{
		List<string> names = new List<string>(_textures.Keys);
		foreach (string name in names)
		{
			if (_listedTextures.Contains(_textures[name]))
				_textures.Remove(name);
		}

		foreach (Texture2D tex in _listedTextures)
		{
			Object.Destroy(tex);
		}
		_listedTextures.Clear();
	}
}
