/*
 * Draws the player summary panel: name, rank text, king level, fame and experience as capped
 * percentages and progress bars, and a blinking marker when a rank-up or salary is available. The
 * "btnKingDetail" press opens GUIKingStateHandler on the same GameObject. The marker blinks
 * through two fields: drawBlinkTexture turns the blink on while drawing, and Update turns it off
 * and schedules when it may show again.
 */
using UnityEngine;
using static GUIMain;

public class GUICharInfoHandler : GUIStateHandler
{
	private GuiTextureFont _lvFont;
	private GuiTextureFont _fameExpFont;
	
	public GUICharInfoHandler()
	{
	}
	
	public override void init()
	{
		_lvFont = GUIMainEventHandler.Instance.getGUITextureFont("fontCardLv");
		_fameExpFont = GUIMainEventHandler.Instance.getGUITextureFont("fontCardNum");
	}
	
	public override string getName()
	{
		return "CharInfo";
	}
	
	public override bool onButtonPressed(GUIComponentGroup componentGroup, int listItemIndex, GUIComponent component)
	{
		if(component._name == "btnKingDetail")
		{
			// The current handler is stored in the param before the state switches to the king
			// handler.
			GUIStateHandler stateHandler = attachComponentTo<GUIKingStateHandler>(gameObject);
			if(stateHandler != null)
			{
				EnterFromGUIStateParam param = new EnterFromGUIStateParam();
				param._stateHandler = GUIMainEventHandler.Instance.CurStateHandler;
				GUIMainEventHandler.Instance.updateState(stateHandler, param);
			}
			return true;
		}
		return false;
	}
	
	public override bool onDummyDrawComponent(GUIComponentGroup componentGroup, int listItemIndex, GUIComponent component)
	{
		if(componentGroup._groupName != "charInfo")
			return false;
		
		Inventory inventory = Inventory.mainInstance;
		if(inventory == null)
			return false;
		
		string name = component._name;
		Rect drawRect = component._rect;
		
		if(name == "name")
		{
			GUI.Label(drawRect, inventory.playerName, GUIMain._middleLeftLabel);
			return true;
		}
		else if(name == "fameNum")
		{
			// The threshold is the fame table entry for the current rank, or the last entry past
			// the table. Integer math truncates, e.g. 150 of 400 shows 37%.
			int fame = inventory.rank < Inventory.fameTable.Length ? Inventory.fameTable[inventory.rank] : Inventory.fameTable[Inventory.fameTable.Length-1];
			int percent = (inventory.fame*100)/fame;
			if(percent > 100)
				percent = 100;
			_fameExpFont.drawString(drawRect, percent.ToString() + "%", 1, 1, TextAnchor.MiddleCenter);
			return true;
		}
		else if(name == "expNum")
		{
			// Past the end of the experience table the threshold is a fixed 999999, so the
			// percentage stays near zero.
			int exp = inventory.kingLevel < CharAttrib.expTable.Length ? CharAttrib.expTable[inventory.kingLevel] : 999999;
			int percent = (inventory.exp*100)/exp;
			if(percent > 100)
				percent = 100;
			_fameExpFont.drawString(drawRect, percent.ToString() + "%", 1, 1, TextAnchor.MiddleCenter);
			return true;
		}
		else if(name == "rank")
		{
			GUI.Label(drawRect, TextResLang.get(GameConfig.TextResGroupEnum.Rank, inventory.rank), GUIMain._middleCenterLabel);
			return true;
		}
		else if(name == "level")
		{
			_lvFont.drawString(drawRect, inventory.kingLevel.ToString(), 1, 1, TextAnchor.MiddleCenter);
			return true;
		}
		else if(name == "fameBar")
		{
			int fame = inventory.rank < Inventory.fameTable.Length ? Inventory.fameTable[inventory.rank] : Inventory.fameTable[inventory.rank-1];
			int curFame = inventory.fame;
			if(inventory.fame > fame)
				curFame = fame;
			// Fame is capped at the threshold, so the bar never grows wider than its layout. For
			// example, 200 of 400 on a 180-pixel bar draws 90 pixels.
			drawRect.width = (curFame*drawRect.width)/fame;
			GUI.DrawTexture(drawRect, component._texture2DList[0]);
			return true;
		}
		else if(name == "expBar")
		{
			int exp = inventory.kingLevel < CharAttrib.expTable.Length ? CharAttrib.expTable[inventory.kingLevel] : 999999;
			int curExp = inventory.exp;
			if(inventory.exp > exp)
				curExp = exp;
			drawRect.width = (curExp*drawRect.width)/exp;
			GUI.DrawTexture(drawRect, component._texture2DList[0]);
			return true;
		}
		else if(name == "btnKingDetail")
		{
			// Reports the button as handled without drawing anything here.
			return true;
		}
		else if(name == "fameUpRank")
		{
			int canTakeSalary = Inventory.mainInstance.canTakeSalary();
			int fame = inventory.rank < Inventory.fameTable.Length ? Inventory.fameTable[inventory.rank] : Inventory.fameTable[inventory.rank-1];
			int curFame = inventory.fame;
			// The marker shows when fame has reached the rank threshold or when canTakeSalary
			// returns 1.
			if(curFame >= fame || canTakeSalary == 1)
			{
				drawBlinkTexture(drawRect, component._texture2DList[0]);
			}
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Blink cycle: the texture is shown for about one second from the time it first appears, then
	/// hidden for 0.4 seconds. For example, it is shown at t=0, hidden at t=1.0, and shown again
	/// from t=1.4.
	/// </summary>
	protected float _nextDrawBlinkTextureTime;
	protected bool _drawBlink;
	protected float _drawBlinkTextureInterval = 0.4f;
	
	void Update()
	{
		updateBlinkTime();
	}
	
	public void updateBlinkTime()
	{
		// Drawing stops once a full second has passed since the blink started, and the next start
		// is pushed 0.4 seconds ahead.
		if(_drawBlink && Time.time >= _nextDrawBlinkTextureTime+1f)
		{
			_drawBlink = false;
			_nextDrawBlinkTextureTime = Time.time + _drawBlinkTextureInterval;
		}
	}
	
	public void drawBlinkTexture(Rect drawRect, Texture2D texture)
	{
		if(Time.time >= _nextDrawBlinkTextureTime)
		{
			// Marks when a new blink begins. Later frames in the same blink keep that start time.
			if(!_drawBlink)
				_nextDrawBlinkTextureTime = Time.time;
			GUI.DrawTexture(drawRect, texture);
			_drawBlink = true;
		}
	}
}
