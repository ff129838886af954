using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

/// <summary>
/// Cuts a filmstrip image into one Sprite2D per frame, for AnimatedSprite/AnimatedSprite2D and
/// their AnimatedSpriteController, which shows one sprite at a time. The XML is the one
/// AnimatedSprite3D reads: framelist/frame with x, y, w, h (pixels from the top-left of the image)
/// and regx, regy (the frame's registration point), and sequence/timeline with a name and keyframe
/// children whose frame counts from 1.
/// Each frame becomes its own texture, pooled in the texture manager (destroyed with its listed
/// textures unless keepTextures), and a sprite of the frame's size placed at the top-left of the
/// screen until the animation is positioned; its _anchor is the registration point, and _centers
/// holds the registration points in frame order. With boundingBoxes every sprite also gets a
/// bounding box over its frame, so it can be hit-tested.
/// </summary>
public class Filmstrip
{
	public List<Vector2> _centers = new List<Vector2>();
	public Dictionary<string, Filmstriptimelines> _maptimelines = new Dictionary<string, Filmstriptimelines>();

	private List<Sprite2D> _sprites = new List<Sprite2D>();

	public Filmstrip(string xmlPath, string imagePath, bool boundingBoxes = false, bool keepTextures = false)
	{
		Texture2D strip = Singleton.GetInstance()._textureManager.GetTexture(imagePath);
		string stripName = imagePath.Substring(imagePath.LastIndexOf('/') + 1);

		List<XmlNode> frames = XMLParser.ParseXMLByElementName(xmlPath, "framelist", "frame");
		for (int i = 0; i < frames.Count; i++)
		{
			XmlAttributeCollection attributes = frames[i].Attributes;
			int x = int.Parse(attributes.GetNamedItem("x").Value);
			int y = int.Parse(attributes.GetNamedItem("y").Value);
			int w = int.Parse(attributes.GetNamedItem("w").Value);
			int h = int.Parse(attributes.GetNamedItem("h").Value);
			float regx = float.Parse(attributes.GetNamedItem("regx").Value, CultureInfo.InvariantCulture);
			float regy = float.Parse(attributes.GetNamedItem("regy").Value, CultureInfo.InvariantCulture);

			Texture2D frameTexture = CutFrame(strip, x, y, w, h);
			Singleton.GetInstance()._textureManager.AddTextureToPool(imagePath + "/frame" + i, frameTexture, keepTextures);

			Sprite2D sprite = new Sprite2D();
			sprite.InitSprite(stripName + i, frameTexture);
			sprite._anchor = new Vector2(regx, regy);
			sprite.SetPosition(0f, 0f, w, h);
			if (boundingBoxes)
			{
				sprite.AddBoundingBoxBasedTexture();
			}

			_sprites.Add(sprite);
			_centers.Add(new Vector2(regx, regy));
		}

		List<XmlNode> timelines = XMLParser.ParseXMLByElementName(xmlPath, "sequence", "timeline");
		foreach (XmlNode xmltimeline in timelines)
		{
			string timelineName = xmltimeline.Attributes.GetNamedItem("name").Value;
			Filmstriptimelines timeline = new Filmstriptimelines(timelineName);
			foreach (XmlNode node in xmltimeline)
			{
				if (node.Name == "keyframe" && node.Attributes.GetNamedItem("frame") != null)
				{
					timeline._frames.Add(int.Parse(node.Attributes.GetNamedItem("frame").Value) - 1);
				}
			}
			// As in AnimatedSprite3D, a repeated timeline name makes Add throw.
			_maptimelines.Add(timelineName, timeline);
		}
	}

	public List<Sprite2D> GetSprites()
	{
		return _sprites;
	}

	/// <summary>
	/// Copies the w x h frame whose top-left is x,y (counted down from the top of the strip) into
	/// a texture of its own; texture rows count up from the bottom.
	/// </summary>
	private Texture2D CutFrame(Texture2D strip, int x, int y, int w, int h)
	{
		Color[] pixels = new Color[w * h];
		int bottom = strip.height - (y + h);
		for (int row = 0; row < h; row++)
		{
			for (int column = 0; column < w; column++)
			{
				pixels[row * w + column] = strip.GetPixel(x + column, bottom + row);
			}
		}

		Texture2D frame = new Texture2D(w, h);
		frame.SetPixels(pixels);
		frame.Apply();
		return frame;
	}
}
