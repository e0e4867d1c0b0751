/*
 * Every public draw method first loads the shared _info with the item, character or supporter it
 * was given, then calls drawFront or drawBack, which take all their text from _info. So _info
 * always holds the last card drawn, and it is overwritten on the next call. Text rows come from
 * line(), stacked 24 pixels apart inside an 8-pixel margin: row 0 is the name, row 1 the level or
 * quantity, and rows 2 to 5 the attributes.
 */
using UnityEngine;
using System.Collections.Generic;

// Draws cards of cardSize at a position: the front shows the picture, name and level; the back the name, level and
// attributes (a character's with its team and supporter when those are given).
public class CardMenu : MonoBehaviour
{
	public Vector2 cardSize = new Vector2(150, 210);
	public Texture2D cardFrontTex;
	public Texture2D cardBackTex;
	public GUIStyle textStyle = new GUIStyle();

	/// <summary>
	/// One info object is reused for every card rather than built for each draw call.
	/// </summary>
	ItemCharSupporterInfo _info = new ItemCharSupporterInfo();

	public void drawItemCard(Vector2 pos, InvItemData itemData, LanguageString textRes)
	{
		_info.ItemData = itemData;
		drawFront(pos, itemData.itemInfo.iconTexture, textRes);
	}

	public void drawItemBackCard(Vector2 pos, InvItemData itemData, LanguageString textRes)
	{
		_info.ItemData = itemData;
		drawBack(pos, textRes, null);
	}

	public void drawCharCard(Vector2 pos, CharAttrib charAttrib, bool drawPortrait)
	{
		_info.CharAttrib = charAttrib;
		// With drawPortrait false the picture is null, so only the frame texture and the text rows
		// are drawn.
		drawFront(pos, drawPortrait ? charAttrib.charInfo.cardGraphic : null, TextResLang.textResInstance);
	}

	public void drawCharCard(Vector2 pos, CharAttrib charAttrib, LanguageString textRes)
	{
		_info.CharAttrib = charAttrib;
		drawFront(pos, charAttrib.charInfo.cardGraphic, textRes);
	}

	public void drawCharCardBack(Vector2 pos, CharAttrib charAttrib, LanguageString textRes)
	{
		_info.CharAttrib = charAttrib;
		drawBack(pos, textRes, null);
	}

	public void drawCharCardBack(Vector2 pos, CharAttrib charAttrib, LanguageString textRes,
		IEnumerable<CharAttrib> teamChars, IEnumerable<SupporterAttrib> teamSupporters)
	{
		// The loop keeps the last supporter in teamSupporters, or null when it is empty, and
		// calcCurAttrib receives only that one.
		SupporterAttrib supporter = null;
		foreach (SupporterAttrib e in teamSupporters)
		{
			supporter = e;
		}
		UnitAttrib attrib = new UnitAttrib();
		charAttrib.calcCurAttrib(attrib, supporter, null, new List<CharAttrib>(teamChars));
		_info.CharAttrib = charAttrib;
		// These four computed values replace the values next to the first four attribute names
		// drawBack shows, matched by index: hp max, sp max, physical attack, physical defence.
		drawBack(pos, textRes, new int[] { attrib.hpMax, attrib.spMax, attrib.phyAtk, attrib.phyDef });
	}

	public void drawSupporterCard(Vector2 pos, SupporterAttrib supporterAttrib, LanguageString textRes)
	{
		_info.SupporterAttrib = supporterAttrib;
		drawFront(pos, supporterAttrib.supporterInfo.cardGraphic, textRes);
	}

	public void drawSupporterCardBack(Vector2 pos, SupporterAttrib supporterAttrib, LanguageString textRes)
	{
		_info.SupporterAttrib = supporterAttrib;
		drawBack(pos, textRes, null);
	}

	// Front or back of whatever the info holds (the popups show cards this way).
	public void drawCard(Vector2 pos, ItemCharSupporterInfo info, bool front)
	{
		LanguageString textRes = TextResLang.textResInstance;
		// Info that is none of item, character or supporter draws nothing. A character's back
		// drawn here uses the overload without team data, so it shows the stored attribute values.
		if (info._isItem)
		{
			if (front) drawItemCard(pos, info.ItemData, textRes); else drawItemBackCard(pos, info.ItemData, textRes);
		}
		else if (info._isChar)
		{
			if (front) drawCharCard(pos, info.CharAttrib, textRes); else drawCharCardBack(pos, info.CharAttrib, textRes);
		}
		else if (info._isSupporter)
		{
			if (front) drawSupporterCard(pos, info.SupporterAttrib, textRes); else drawSupporterCardBack(pos, info.SupporterAttrib, textRes);
		}
	}

	Rect line(Vector2 pos, int index)
	{
		// Example: index 2 at pos (100, 50) with the default 150-wide card gives Rect(108, 106,
		// 134, 24), because 50 + 8 + 2 * 24 = 106.
		return new Rect(pos.x + 8, pos.y + 8 + index * 24, cardSize.x - 16, 24);
	}

	void drawNameAndLevel(Vector2 pos, LanguageString textRes)
	{
		GUI.Label(line(pos, 0), _info.getDisplayName(textRes), textStyle);
		string levelName;
		int level;
		// When there is no level or quantity, row 1 stays blank and the attributes still start at
		// row 2.
		if (_info.getLevelOrQuantity(textRes, out levelName, out level))
		{
			GUI.Label(line(pos, 1), levelName + level, textStyle);
		}
	}

	void drawFront(Vector2 pos, Texture2D picture, LanguageString textRes)
	{
		Rect rect = new Rect(pos.x, pos.y, cardSize.x, cardSize.y);
		if (cardFrontTex != null)
		{
			GUI.DrawTexture(rect, cardFrontTex);
		}
		if (picture != null)
		{
			// The picture covers the whole card rect on top of the frame, and the text rows are
			// drawn over both.
			GUI.DrawTexture(rect, picture);
		}
		drawNameAndLevel(pos, textRes);
	}

	void drawBack(Vector2 pos, LanguageString textRes, int[] values)
	{
		if (cardBackTex != null)
		{
			GUI.DrawTexture(new Rect(pos.x, pos.y, cardSize.x, cardSize.y), cardBackTex);
		}
		drawNameAndLevel(pos, textRes);
		string attrName, attrDisplayName;
		int attrValue, style;
		// The loop stops after four rows or at the first index getAttr rejects. The last row, 5,
		// ends 152 pixels down, which fits in the default 210-pixel height.
		for (int i = 0; i < 4 && _info.getAttr(textRes, i, out attrName, out attrDisplayName, out attrValue, out style, false); ++i)
		{
			GUI.Label(line(pos, i + 2), attrDisplayName + (values != null ? values[i] : attrValue), textStyle);
		}
	}
}
