/*
 * Awake publishes the instance through Instance, and OnDestroy clears it only if it is still this
 * one. display stores the info and opens the group. From then on onDummyDrawComponent draws the
 * card on every GUI pass until a tap clears _info and closes the group.
 */
using UnityEngine;

// Shows one card (and its back beside it) in the non-freezable group "PopupCard"; a tap closes it.
public class GUIPopupCardStateHandler : GUIStateHandler
{
	static GUIPopupCardStateHandler _instance;

	ItemCharSupporterInfo _info;
	bool _showBack;

	public static GUIPopupCardStateHandler Instance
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

	public void display(ItemCharSupporterInfo info, bool showBack = true)
	{
		// Null or empty info leaves the popup closed and any earlier card unchanged.
		if (info == null || info.isEmpty())
		{
			return;
		}
		_info = info;
		_showBack = showBack;
		GUIMain.Instance.setNonFreezableComponentGroup("PopupCard");
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName != "popupCard" || component._name != "card" || _info == null)
		{
			return false;
		}
		Rect rect = component._rect;
		CardMenu cardMenu = GUIMainEventHandler.Instance._carMenu;
		Vector2 pos = new Vector2(rect.x, rect.y);
		cardMenu.drawCard(pos, _info, true);
		if (_showBack)
		{
			// The back sits right of the front with a 20-pixel gap: a 150-wide card at x 100 puts
			// the back at x 270.
			pos.x += cardMenu.cardSize.x + 20;
			cardMenu.drawCard(pos, _info, false);
		}
		// The tap area is the component rect, so a tap outside it does not close the popup.
		if (GUIMain.Instance.drawDummyButton(rect))
		{
			_info = null;
			GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
		}
		return true;
	}
}
