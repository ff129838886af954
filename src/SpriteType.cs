using UnityEngine;

//Different kinds of how to render a sprite
public enum SpriteType{
	image=0,		//Image that user provided
	animated_unity=1,	//Animated using UnityEngine.Animation
};
