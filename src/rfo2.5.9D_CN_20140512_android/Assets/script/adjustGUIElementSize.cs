using UnityEngine;

// Scales a GUITexture's pixel inset, laid out for the base screen height, to the current screen.
public class adjustGUIElementSize : MonoBehaviour {
	public float baseScreenHeight = 640f;
	public Rect basePixelInset;

	public void recalcScreenSize()
	{
		GUITexture texture = guiTexture;
		if (texture == null) {
			return;
		}
		float scale = Screen.height / baseScreenHeight;
		texture.pixelInset = new Rect(basePixelInset.x * scale, basePixelInset.y * scale,
			basePixelInset.width * scale, basePixelInset.height * scale);
	}
}
