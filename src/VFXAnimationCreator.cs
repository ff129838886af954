/*
 * Builds an animated popup for layout and preview. Its background and sprites come from
 * "Images/Popups/Animated/<VFXName>", and Unity animation clips are attached to the animated
 * sprites. Awake runs Initialize, which fills imageSpriteList, the list that every later key and
 * mouse handler indexes. In Update the bracket keys pick a sprite, Space toggles mouse dragging, P
 * plays the selected sprite's clips and A plays every sprite's clips. S saves positions and clips
 * to XML, and L restores positions. The same slicing rule is used in Initialize, the P and A keys,
 * and WritePopups: each image owns imageAnimations from animationCountIndex[i] up to the next
 * image's start index, or up to the list end for the last image.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Text;

public class VFXAnimationCreator : MonoBehaviour, InputHandler {

	public string 				VFXName;
	/// <summary>
	/// Clip names loaded from Resources under "Animation/Popups/". The names must be unique,
	/// because Dictionary.Add throws on a duplicate key.
	/// </summary>
	public List<string>			animationNameList;
	public List<string>			imageList;
	public List<SpriteType>		imageSpriteTypes;
	/// <summary>
	/// Holds one start index into imageAnimations for each image. For example, {0,2,2} with five
	/// names gives image 0 the names 0–1, image 1 none, and image 2 the names 2–4.
	/// </summary>
	public List<int>			animationCountIndex;
	public List<string>			imageAnimations;

	/// <summary>
	/// Maps clip names to loaded clips. Names whose clip failed to load are absent, and those names
	/// are skipped when clips are attached.
	/// </summary>
	private Dictionary<string, AnimationClip>		animationClips;
	private List<Sprite>		imageSpriteList;
	/// <summary>
	/// Toggled by Space. While true, MouseMove moves the selected sprite.
	/// </summary>
	private bool				startDrag = false;
	/// <summary>
	/// Index of the selected sprite in imageSpriteList. The bracket keys move it with wrap-around.
	/// </summary>
	private int					currentIndex = 0;
	// Use this for initialization
	public void Initialize () {
		Application.targetFrameRate = 50;
		// Registers this object as the MAINGAME input handler, so the input manager calls that
		// Update pumps can reach MouseMove.
		Singleton.GetInstance()._inputManager.PushLayer(eInputLayers.MAINGAME, this, LayerControl.PROCESS_BELOW_LAYERS);
		GameObject bg = new GameObject ();
		bg.name = "TEST";

		// The background sits at z 0, while the popup sprites take z values from UILayerNumer
		// upward.
		Sprite background = new Sprite ();
		background.InitSprite ("background", "Images/Popups/Animated/" + VFXName + "/BG", null);
		background.SetPosition (0, 0, false);
		background.SetZPosition (0.0f);
		background.SetParentTransform (bg);

		animationClips = new Dictionary<string, AnimationClip>();

		foreach (string s in this.animationNameList) {
			AnimationClip popupAnim = (AnimationClip)Resources.Load("Animation/Popups/" + s, typeof(AnimationClip));
			if(popupAnim == null) {
				Debug.LogWarning("Could not find animation clip " + s);
				continue;
			}
			animationClips.Add(s, popupAnim);
		}

		imageSpriteList = new List<Sprite> ();
		int index = 0;
		for (int i = 0; i < imageList.Count; ++i) {
			string image = imageList[i];
			Sprite sprite = new Sprite();
			sprite.InitSprite("popup-" + image, "Images/Popups/Animated/" + VFXName + "/" + image, null);
			sprite.SetBottomPosition(0, 0, false);
			// The z value grows by one for each image in list order, so every sprite gets its own
			// depth.
			sprite.SetZPosition(ConsVariable.UILayerNumer + index);
			sprite.SetParentTransform(bg);

			int currentAnimationIndex = animationCountIndex[i];

			// Only animated_unity sprites get an Animation component and clips attached.
			if(imageSpriteTypes[i] == SpriteType.animated_unity) {
				sprite.GetGameObject().AddComponent<Animation>();
				// Clips play only when P or A queues them, not on load.
				sprite.GetGameObject().animation.playAutomatically = false;

				// This loop runs from animationCountIndex[i] up to the next image's start, or the
				// list end for the last image, the same range that playback and saving use.
				while(currentAnimationIndex < (i == imageList.Count - 1 ? imageAnimations.Count : animationCountIndex[i + 1])) {
					Debug.Log ("currentAnimationIndex = " + currentAnimationIndex);
					Debug.Log ("animationCountIndex[i] = " + animationCountIndex[i]);
					string animationName = imageAnimations[currentAnimationIndex];
					currentAnimationIndex++;
					// A missing clip is skipped, but the index has already advanced, so the
					// remaining names for this image are still tried.
					if(!animationClips.ContainsKey(animationName)) {
						Debug.LogWarning("Could not find animation clip " + animationName);
						continue;
					}
					sprite.GetGameObject().animation.AddClip(animationClips[animationName], animationName);
				}
			}
			imageSpriteList.Add(sprite);
			++index;
		}
	}

	void Awake () {
		Initialize ();
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyUp (KeyCode.Return)) {
			// Logs the selected sprite's bottom position, so a placement can be read off while
			// dragging.
			Debug.Log ("X : " + imageSpriteList [currentIndex].GetBottomPosition (false).x + " Y : " + imageSpriteList [currentIndex].GetBottomPosition (false).y);
		}
		else if (Input.GetKeyUp (KeyCode.Space)) {
			startDrag = !startDrag;
		}
		else if (Input.GetKeyUp (KeyCode.RightBracket)) {
			// Wraps forward. With three sprites, index 2 goes back to 0.
			if(currentIndex >= imageSpriteList.Count - 1) {
				currentIndex = 0;
			}
			else {
				currentIndex++;
			}
		}
		else if (Input.GetKeyUp (KeyCode.LeftBracket)) {
			// Wraps backward. Index 0 goes to the last sprite.
			if(currentIndex <= 0) {
				currentIndex = imageSpriteList.Count - 1;
			}
			else {
				currentIndex--;
			}
		}
		else if (Input.GetKeyUp (KeyCode.P)) {
			// The last image's clip range runs to the end of imageAnimations instead of the next
			// start index.
			if(currentIndex >= imageSpriteList.Count - 1) {
				for(int i = animationCountIndex[currentIndex]; i < imageAnimations.Count; i++) {
					string animationName = imageAnimations[i];
					// PlayQueued makes the image's clips play one after another in list order.
					imageSpriteList[currentIndex].GetGameObject().animation.PlayQueued(animationName);
				}
			}
			else {
				for(int i = animationCountIndex[currentIndex]; i < animationCountIndex[currentIndex + 1]; i++) {
					string animationName = imageAnimations[i];
					imageSpriteList[currentIndex].GetGameObject().animation.PlayQueued(animationName);
				}
			}
		}
		else if (Input.GetKeyUp (KeyCode.A)) {
			// Queues every image's clip range, so the whole popup plays together.
			for(int j = 0; j < imageSpriteList.Count; j++) {
				if(j >= imageSpriteList.Count - 1) {
					for(int i = animationCountIndex[j]; i < imageAnimations.Count; i++) {
						string animationName = imageAnimations[i];
						imageSpriteList[j].GetGameObject().animation.PlayQueued(animationName);
					}
				}
				else {
					for(int i = animationCountIndex[j]; i < animationCountIndex[j + 1]; i++) {
						string animationName = imageAnimations[i];
						imageSpriteList[j].GetGameObject().animation.PlayQueued(animationName);
					}
				}
			}
		}
		else if (Input.GetKeyUp (KeyCode.S)) {
			SaveToXML ();
		}
		else if (Input.GetKeyUp (KeyCode.L)) {
			LoadFromXML ();
		}

		// Pumps the input manager each frame so the registered handler receives mouse events.
		Singleton.GetInstance()._inputManager.MouseMove();
		Singleton.GetInstance()._inputManager.MouseDown();
		Singleton.GetInstance()._inputManager.MouseUp();
	}

	public bool MouseDown(float x, float y)
	{
		return false;
	}

	public bool MouseUp(float x, float y)
	{
		return false;
	}

	public void MouseMove(float x, float y) {
		if (startDrag) {
			// Flips y against a 768-unit height. A pointer y of 100 sets the sprite's bottom y to
			// 668.
			imageSpriteList[currentIndex].SetBottomPosition(x, 768 - y, false);
		}
	}

	/// <summary>
	/// Reads the Sprite elements under Popup and moves the first sprite whose image name matches.
	/// Entries naming no known image are ignored.
	/// </summary>
	private void LoadFromXML() {
		List<XmlNode> slList = XMLParser.ParseXMLByElementName("Images/Popups/Animated/" + VFXName, "Popup", "Sprite");
		foreach(XmlNode node in slList) {
			string image = node.Attributes.GetNamedItem("image").Value;
			for(int i = 0; i < imageList.Count; i++) {
				if(imageList[i] == image) {
					// Parses with float.Parse under the current culture, the same culture that
					// float.ToString in WritePopups uses.
					float x = float.Parse(node.Attributes.GetNamedItem("x").Value);
					float y = float.Parse(node.Attributes.GetNamedItem("y").Value);
					imageSpriteList[i].SetBottomPosition(x, y, false);
					break;
				}
			}
		}
	}

	private void SaveToXML() {
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Indent = true;
		settings.Encoding = Encoding.UTF8;
		// Writes to a fixed temp.xml path, while LoadFromXML reads the resource named after
		// VFXName.
		string path = "Assets/Resources/Images/Popups/Animated/temp.xml";
		XmlWriter writer = XmlWriter.Create(path, settings);

		// The finally block closes the writer even when a write throws, so the file handle is
		// released.
		try {
			writer.WriteStartDocument();
			// The root holds AnimationClips, Popup and Steps, in that order.
			writer.WriteStartElement("Animated");

			this.WriteAnimationClips(writer);
			this.WritePopups(writer);
			this.WriteSteps(writer);

			writer.WriteEndElement();
			writer.WriteEndDocument();
		}
		finally {
			writer.Close();
		}
	}

	private void WriteAnimationClips(XmlWriter writer) {
		writer.WriteStartElement ("AnimationClips");

		foreach (string s in this.animationNameList) {
			writer.WriteStartElement("Clip");
			WriterUtils.WriteAttribute(writer, "name", s);
			writer.WriteEndElement();
		}

		writer.WriteEndElement ();
	}

	private void WritePopups(XmlWriter writer) {
		writer.WriteStartElement ("Popup");

		for(int i = 0; i < imageList.Count; i++) {
			string image = this.imageList[i];
			SpriteType spriteType = this.imageSpriteTypes[i];
			Sprite sprite = this.imageSpriteList[i];
			float x = sprite.GetBottomPosition (false).x;
			float y = sprite.GetBottomPosition (false).y;

			writer.WriteStartElement ("Sprite");
			WriterUtils.WriteAttribute(writer, "type", spriteType.ToString());
			WriterUtils.WriteAttribute(writer, "image", image);
			WriterUtils.WriteAttribute(writer, "x", x.ToString());
			WriterUtils.WriteAttribute(writer, "y", y.ToString());

			// Clip children are written only for animated_unity sprites, using the same index
			// range as Initialize.
			if(spriteType == SpriteType.animated_unity) {
				int maxAnimationClips;

				if(i == imageList.Count - 1) {
					maxAnimationClips = imageAnimations.Count;
				}
				else {
					maxAnimationClips = animationCountIndex[i + 1];
				}
				for(int j = animationCountIndex[i]; j < maxAnimationClips; j++) {
					writer.WriteStartElement("Clip");
					WriterUtils.WriteAttribute(writer, "name", imageAnimations[j]);
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement ();
		}

		writer.WriteEndElement ();
	}

	private void WriteSteps(XmlWriter writer) {
		writer.WriteStartElement ("Steps");

		writer.WriteEndElement ();
	}
}
