/*
 * Every previewer joins a shared static list while it lives. Each request for a new character
 * starts a coroutine that waits for, loads or re-references the character's resources, then swaps
 * it in and frees the old one. A load that finishes after a newer request frees itself instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Shows a character of the camp: setPendingCharAttrib loads its resources, then drawGUI draws its picture at its
// place in the formation (x to the side, z into the depth). drawGUI(rect, true) draws this previewer alone,
// drawGUI(rect, false) the whole formation of enabled previewers.
public class UnitPreviewer : MonoBehaviour
{
	static List<UnitPreviewer> _previewers = new List<UnitPreviewer>();

	CharAttrib _charAttrib;
	Vector3 _position;
	bool _loading;
	CharAttrib _pendingCharAttrib;

	void Awake()
	{
		_previewers.Add(this);
	}

	void OnDestroy()
	{
		_previewers.Remove(this);
		if (_charAttrib != null)
		{
			_charAttrib.freeRes();
		}
	}

	public void setPendingCharAttrib(CharAttrib charAttrib, Transform parent, Vector3 position)
	{
		_position = position;
		_pendingCharAttrib = charAttrib;
		if (charAttrib != _charAttrib)
		{
			// Each call starts its own coroutine, and only the one whose character is still
			// pending at the end keeps it.
			StartCoroutine(loadCharAttrib(charAttrib));
		}
		else
		{
			// A coroutine still loading another character will then find it is no longer pending
			// and drop it.
			_loading = false;
		}
	}

	public bool isLoadResInProgress()
	{
		return _loading;
	}

	IEnumerator loadCharAttrib(CharAttrib charAttrib)
	{
		_loading = true;
		while (charAttrib.isLoadResInProgress())
		{
			yield return null;
		}
		// A fresh load sets the count to 1, and an already loaded character gains one reference,
		// so each previewer holds exactly one count.
		if (!charAttrib.isLoadResFinish())
		{
			yield return charAttrib.loadRes();
		}
		else if (charAttrib.isLoadResSuccess())
		{
			charAttrib.addLoadResRefCount();
		}
		// A newer request replaced this one, so this coroutine releases the reference it took and
		// leaves _loading as the newer request set it.
		if (_pendingCharAttrib != charAttrib)
		{
			if (charAttrib.isLoadResSuccess())
			{
				charAttrib.freeRes();
			}
			yield break;
		}
		if (_charAttrib != null)
		{
			_charAttrib.freeRes();
		}
		// After a failed load the previewer holds no character, and draw shows nothing.
		_charAttrib = charAttrib.isLoadResSuccess() ? charAttrib : null;
		_loading = false;
	}

	public void drawGUI(Rect rect, bool alone)
	{
		if (alone)
		{
			draw(rect);
			return;
		}
		List<UnitPreviewer> formation = _previewers.FindAll(p => p.enabled);
		// Ascending z means the previewer with the largest z is drawn last, on top.
		formation.Sort((a, b) => a._position.z.CompareTo(b._position.z));
		foreach (UnitPreviewer previewer in formation)
		{
			previewer.draw(rect);
		}
	}

	void draw(Rect rect)
	{
		if (_charAttrib == null || _charAttrib.charInfo.cardGraphic == null)
		{
			return;
		}
		// For example, z = 1 gives scale 1/0.9 ≈ 1.11 and z = -1 gives 1/1.1 ≈ 0.91.
		float scale = 1f / (1f - _position.z * 0.1f);
		Rect picture = new Rect(0, 0, rect.width * 0.5f * scale, rect.height * scale);
		picture.x = rect.center.x + _position.x * rect.width * 0.15f - picture.width * 0.5f;
		// Every picture stands on the rect's bottom edge.
		picture.y = rect.yMax - picture.height;
		GUI.DrawTexture(picture, _charAttrib.charInfo.cardGraphic);
	}
}
