using UnityEngine;

// Draws text with one texture per character (characters[i] is glyphs[i]), each charSize scaled by scaleX/scaleY,
// placed in the rect by the anchor. Characters without a glyph leave a gap.
public class GuiTextureFont : MonoBehaviour
{
	public string characters = "0123456789";
	public Texture2D[] glyphs = new Texture2D[0];
	public Vector2 charSize = new Vector2(16, 24);

	public void drawString(Rect rect, string text, float scaleX, float scaleY, TextAnchor anchor)
	{
		float width = charSize.x * scaleX;
		float height = charSize.y * scaleY;
		// TextAnchor runs upper, middle, lower rows of left, center, right, so column and row
		// 0/1/2 take none, half or all of the spare space.
		int column = (int)anchor % 3;
		int row = (int)anchor / 3;
		// E.g. a rect 100 wide holding 3 glyphs 16 wide: 52 spare, so a centred string starts at x
		// + 26.
		float x = rect.x + (rect.width - width * text.Length) * column * 0.5f;
		float y = rect.y + (rect.height - height) * row * 0.5f;
		foreach (char c in text)
		{
			int index = characters.IndexOf(c);
			if (index >= 0 && index < glyphs.Length && glyphs[index] != null)
			{
				GUI.DrawTexture(new Rect(x, y, width, height), glyphs[index]);
			}
			// The pen advances even for characters without a glyph.
			x += width;
		}
	}
}
