using UnityEngine;

/// <summary>
/// Implicit values: NONE is 0, so a default-initialised field means no wrapping.
/// </summary>
public enum TextWrapMode {
	NONE,	//Old Style, keep one text box size, do not modify, keep in one line, cut them off!!!
	RESIZE,	//Take input from the longest line and increase size of text box as needed.
	NEWLINE,	//Let the parser place it on a new line rather than increaseing the size of the text box.
}
