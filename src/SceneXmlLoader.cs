/*
 * Holds one scene XML text asset assigned on a Unity component.
 */
using UnityEngine;

public class SceneXmlLoader : MonoBehaviour {
	public TextAsset sceneXml;
}
