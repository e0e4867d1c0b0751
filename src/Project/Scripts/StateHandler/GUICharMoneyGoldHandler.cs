/*
 * Draws the cash and gold counters and sizes the top background bar to match. In offline mode,
 * init moves and enlarges the counter group once: it sets a fixed y, adds 10 pixels to every
 * component's size, and sets fixed x positions. This edits the shared layout objects and expects
 * at least five components in the group. The top bar is drawn taller while the counter group is
 * visible.
 */
using UnityEngine;
using static GUIMain;

public class GUICharMoneyGoldHandler : GUIStateHandler
{
	private GUIComponentGroup _charCashGold;
	
	public GUICharMoneyGoldHandler()
	{
	}
#region implemented abstract members of GUIStateHandler
	public override string getName()
	{
		return "charCashGold";
	}
	
	public override void init()
	{
		// Cached so the background draw can check the group's visibility on each frame.
		_charCashGold = GUIMain.Instance.getGUIComponentGroup("charCashGold");
		if(!GameConfig.OnlineMode)
		{
			GUIComponentGroup componentGroup = GUIMain.Instance.getGUIComponentGroup("charCashGold");
			componentGroup._groupRect.y = 2.5f;
			foreach(GUIComponent component in componentGroup._guiComponentList)
			{
				// Changes the component rects themselves, so the larger sizes persist for every
				// later draw.
				component._rect.width += 10.0f;
				component._rect.height += 10.0f;
			}

			componentGroup._guiComponentList[0]._rect.x = 600;
			componentGroup._guiComponentList[1]._rect.x = 625;
			componentGroup._guiComponentList[2]._rect.x = 780;
			componentGroup._guiComponentList[3]._rect.x = 805;
			componentGroup._guiComponentList[4]._rect.x = 730;
		}
	}
	
	public override bool onDummyDrawComponent (GUIComponentGroup componentGroup, int listItemIndex, GUIComponent component)
	{
		string textName = componentGroup._groupName;
		string name = component._name;
		Rect drawRect = component._rect;
		if(textName == "background")
		{
			if(name == "topBar")
			{
				if(_charCashGold._visible)
				{
					// 45 pixels leaves room for the counter row. Without it the bar is 23 pixels.
					drawRect.height = 45;
					GUI.DrawTexture(drawRect, component._texture2DList[0]);
				}
				else
				{
					drawRect.height = 23;
					GUI.DrawTexture(drawRect, component._texture2DList[0]);
				}
				return true;
			}
		}
		else if(textName == "charCashGold")
		{
			if(name == "cash")
			{

				GUI.Label(drawRect, Inventory.mainInstance.cash.ToString());
			}
			else if(name == "gold")
			{
				GUI.Label(drawRect, Inventory.mainInstance.goldcoin.ToString());
			}
			else
			{
				// Every component in the group other than the two counters draws its first
				// texture.
				GUI.DrawTexture(drawRect, component._texture2DList[0]);
			}
			return true;
		}
		return false;
	}
	#endregion
}
