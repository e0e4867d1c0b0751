/*
 * _popupList is a queue whose first entry is the one shown. addPopup shows a popup only when the
 * queue was empty. Every removal of the first entry goes through showTop, which either restarts
 * the timer for the next popup or, once the queue is empty, restores the group the first popup
 * covered. Auto types are dismissed in Update once their _showTime has passed.
 */
using UnityEngine;
using System.Collections.Generic;

// Message popups, one at a time in the order they come, drawn in the non-freezable group "Popup".
public class GUIPopupStateHandler : GUIStateHandler
{
	static GUIPopupStateHandler _instance;

	List<PopupInfo> _popupList = new List<PopupInfo>();
	float _popupStartTime;
	bool _shown;
	/// <summary>
	/// When the first popup of a run appears, this holds the name of the last visible non-freezable
	/// group, and only if the GUI is frozen. Otherwise it is null and an empty group is restored.
	/// </summary>
	string _coveredGroupName;

	public static GUIPopupStateHandler Instance
	{
		get { return _instance; }
	}

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	// The group data list of a non-freezable group (popups live there; getGUIComponentGroup does not see them).
	public static GUIMain.GUIComponentGroup getPopupGroup(string nonFreezableName, int index)
	{
		return GUIMain.Instance.getNonFreezableGUIComponentGroup(nonFreezableName)._guiComponentGroupData._componentGroupdList[index];
	}

	public void addPopup(PopupInfo popupInfo)
	{
		_popupList.Add(popupInfo);
		// Later popups wait in the queue until the ones before them are gone.
		if (_popupList.Count == 1)
		{
			showTop();
		}
	}

	public void removePopup(string popupId)
	{
		// Every popup with this id is removed. The display changes only if the one shown was among
		// them.
		bool top = _popupList.Count > 0 && _popupList[0]._popupId == popupId;
		_popupList.RemoveAll(p => p._popupId == popupId);
		if (top)
		{
			showTop();
		}
	}

	public bool hasPopup()
	{
		return _popupList.Count > 0;
	}

	public bool canReplacePopup()
	{
		return _popupList.Count == 0;
	}

	void showTop()
	{
		GUIMain guiMain = GUIMain.Instance;
		if (_popupList.Count == 0)
		{
			_shown = false;
			guiMain.setNonFreezableComponentGroup(_coveredGroupName ?? string.Empty);
			return;
		}
		// The covered group is captured only when the queue goes from empty to non-empty, so
		// popups that follow one another never record "Popup" itself as covered.
		if (!_shown)
		{
			_shown = true;
			_coveredGroupName = null;
			foreach (GUIMain.NonFreezableGUIComponentGroup e in guiMain._nonFreezableComponentGroupList)
			{
				if (guiMain._freezeGUI && e._visible)
				{
					_coveredGroupName = e._name;
				}
			}
		}
		guiMain.setNonFreezableComponentGroup("Popup");
		_popupStartTime = Time.realtimeSinceStartup;
	}

	void pressButton(PopupButtonType button)
	{
		PopupInfo info = _popupList[0];
		// The popup is removed and the next one is shown before the handler runs, so a popup added
		// by the handler queues or shows correctly.
		_popupList.RemoveAt(0);
		showTop();
		if (info._handler != null)
		{
			info._handler.onPopupButtonPressed(info._popupId, button);
		}
	}

	void Update()
	{
		// Manual popups wait for a button. Auto ones are pressed with NONE after _showTime real
		// seconds, whatever the time scale.
		if (_popupList.Count > 0 && (_popupList[0]._type == PopupType.AUTO_CANCEL || _popupList[0]._type == PopupType.AUTO_DISMISS)
			&& Time.realtimeSinceStartup - _popupStartTime >= _popupList[0]._showTime)
		{
			pressButton(PopupButtonType.NONE);
		}
	}

	// Buttons are drawn here rather than as GUIMain buttons: a running tutorial swallows GUIMain button presses.
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName != "popup" || _popupList.Count == 0)
		{
			return false;
		}
		PopupInfo info = _popupList[0];
		Rect rect = component._rect;
		Texture2D[] textures = component._texture2DList;
		PopupButtonType button = PopupButtonType.NONE;
		switch (component._name)
		{
		case "popupBg":
			if (textures.Length > 0 && textures[0] != null)
			{
				GUI.DrawTexture(rect, textures[0]);
			}
			GUI.Label(rect, info._message, GUIMain._popupTipLabel);
			// Tapping the message closes the popup only when it has no buttons and is not waiting.
			if (info._button1 == PopupButtonType.NONE && info._button2 == PopupButtonType.NONE && !info.isWaiting()
				&& GUIMain.Instance.drawDummyButton(rect))
			{
				pressButton(PopupButtonType.NONE);
			}
			return true;
		case "popupLoading":
			// While waiting, the loading texture blinks: 0.4 s on, 0.4 s off.
			if (info.isWaiting() && textures.Length > 0 && (Time.realtimeSinceStartup % 0.8f) <= 0.4f)
			{
				GUI.DrawTexture(rect, textures[0]);
			}
			return true;
		case "btnOK": button = PopupButtonType.OK; break;
		case "btnCancel": button = PopupButtonType.CANCEL; break;
		case "btnBeVip": button = PopupButtonType.BE_VIP; break;
		case "btnBeNormalMan": button = PopupButtonType.BE_NORMAL_MAN; break;
		default: return false;
		}
		// A button the popup lacks is not drawn, but its component is still consumed.
		if (info.hasButton(button))
		{
			GUIStyle style = GUIMain.Instance.getGUIStyle();
			style.normal.background = textures.Length > 0 ? textures[0] : null;
			// The second texture is the pressed look; without one, the normal texture is used.
			style.active.background = textures.Length > 1 ? textures[1] : style.normal.background;
			if (GUI.Button(rect, string.Empty, style))
			{
				pressButton(button);
			}
		}
		return true;
	}
}
