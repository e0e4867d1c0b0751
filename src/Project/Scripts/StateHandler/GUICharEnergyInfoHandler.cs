/*
 * Draws the character energy panel: battle and versus energy as "current/max" text and as bars
 * whose width scales with the fill ratio, plus a countdown until the next battle energy is
 * generated. Each component of the "charEnergyInfo" group is matched by name. The versus energy
 * background, text and bar are skipped while the current state handler is the GUIRenWuStateHandler
 * on this same GameObject. Other groups and unknown names return false.
 */
using UnityEngine;
using static GUIMain;

public class GUICharEnergyInfoHandler : GUIStateHandler
{
	public GUICharEnergyInfoHandler()
	{
	}
	
	public override string getName()
	{
		return "CharEnergyInfo";
	}
	
	public override bool onDummyDrawComponent(GUIComponentGroup componentGroup, int listItemIndex, GUIComponent component)
	{
		if(componentGroup._groupName != "charEnergyInfo")
			return false;
		
		Inventory inventory = Inventory.mainInstance;
		if(inventory == null)
			return false;
		
		string name = component._name;
		Rect drawRect = component._rect;
		
		// Looked up on every draw call. A null result means the versus parts are always drawn.
		GUIRenWuStateHandler renWuStateHandler = GetComponent<GUIRenWuStateHandler>();
		
		if(name == "versusEnergyBg")
		{
			if(renWuStateHandler == null || GUIMainEventHandler.Instance.CurStateHandler != renWuStateHandler)
				GUI.DrawTexture(drawRect, component._texture2DList[0]);
			return true;
		}
		else if(name == "battleEnergyNum")
		{
			GUI.Label(drawRect, inventory.battleEnergy.ToString() + "/" + Inventory.mainInstance.BattleEnergyMax.ToString());
			return true;
		}
		else if(name == "versusEnergyNum")
		{
			if(renWuStateHandler == null || GUIMainEventHandler.Instance.CurStateHandler != renWuStateHandler)
				GUI.Label(drawRect, inventory.versusEnergy.ToString() + "/" + Inventory.mainInstance.VersusEnergyMax.ToString());
			return true;
		}
		else if(name == "battleEnergyBar")
		{
			// The bar is shortened from its full width by the fill ratio, e.g. 30 of 60 energy on
			// a 200-pixel bar draws 100 pixels.
			drawRect.width = GuiProgressBar.safeDiv(inventory.battleEnergy, Inventory.mainInstance.BattleEnergyMax) * drawRect.width;
			GUI.DrawTexture(drawRect, component._texture2DList[0]);
			return true;
		}
		else if(name == "versusEnergyBar")
		{
			// The versus background, number and bar share this visibility rule, so they appear and
			// disappear together.
			if(renWuStateHandler == null || GUIMainEventHandler.Instance.CurStateHandler != renWuStateHandler)
			{
				drawRect.width = GuiProgressBar.safeDiv(inventory.versusEnergy, Inventory.mainInstance.VersusEnergyMax) * drawRect.width;
				GUI.DrawTexture(drawRect, component._texture2DList[0]);
			}
			return true;
		}
		 else if(name == "zhengTaoTime")
		{
			System.TimeSpan timeSpan = Inventory.mainInstance.nextAvailableGenBattleEnergyTime();
			// TimeSpan.Hours wraps at 24, so whole days are not shown. A span of 1 day 2 hours
			// shows as "02:..".
			string timeStr = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
			GUI.Label(drawRect, timeStr, GUIMain._middleCenterLabel);
			return true;
		}
		
		return false;
	}
}
