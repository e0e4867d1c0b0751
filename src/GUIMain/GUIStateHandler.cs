/*
 * Base of the GUI states, and also the dispatcher between them. The handler set as GUIMain's event
 * handler holds the current state and forwards button, list and draw callbacks to it. updateState
 * leaves the old state, shows the new state's component group by getName and enters it with an
 * optional parameter. attachComponentTo returns a handler already on the game object or adds one,
 * calling init only when it adds it, so each handler type is set up once per object.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIStateHandler : MonoBehaviour
{
	/// <summary>
	/// Empty base; the nested classes below carry the data a state takes on entry.
	/// </summary>
	public class EnterStateParam {}

	public class EnterStateStringParam : EnterStateParam
	{
		public string _stringParam;
	}

	public class EnterFromGUIStateParam : EnterStateParam
	{
		public GUIStateHandler _stateHandler;
	}

	public class EnterStateZhuangBeiParam : EnterStateParam
	{
		public ItemCharSupporterInfo _selectedItemCharSupporterInfo;
		public string _action;
	}

	public class EnterStateEggPoolListParam : EnterStateParam
	{
		public string _backToStateHandler;
		public List<ItemCharSupporterInfo> _eggPoolList;
		public GUIShangChengStateHandler.ItemmallSlot _itemmallSlot;
		public GameConnectionEvent.OnBuyItemmallDelegate _buyItemmallResultCallBack;
		public GUIPopupEggListStateHandler.BuyItemmallDelegate _buyItemmallDegate;
	}

	public class EnterStateBoxGroupListParam : EnterStateParam
	{
		public string _backToStateHandler;
		public List<ItemCharSupporterInfo> _boxGroupList;
		public GUIShangChengStateHandler.ItemmallSlot _itemmallSlot;
		public GameConnectionEvent.OnBuyItemmallDelegate _buyItemmallResultCallBack;
		public GUIPopupEggListStateHandler.BuyItemmallDelegate _buyItemmallDegate;
	}

	protected GUIStateHandler _curStateHandler;

	public GUIStateHandler CurStateHandler
	{
		get { return _curStateHandler; }
	}

	public static T attachComponentTo<T>(GameObject go) where T : GUIStateHandler
	{
		T handler = go.GetComponent<T>();
		if (handler == null)
		{
			handler = go.AddComponent<T>();
			handler.init();
		}
		return handler;
	}

	protected void initGUIStateHandler()
	{
		GUIMain.Instance._eventHandler = this;
	}

	public void updateState(GUIStateHandler newState, EnterStateParam param = null)
	{
		// The old state's leaveState runs before the switch, so it can undo what its enterState
		// set up.
		if (_curStateHandler != null)
		{
			_curStateHandler.leaveState();
		}
		_curStateHandler = newState;
		// newState must not be null; its getName selects the component group GUIMain shows.
		GUIMain.Instance.setVisibleComponentGroup(newState.getName());
		newState.enterState(param);
	}

	public virtual string getName()
	{
		return string.Empty;
	}

	public virtual void init() {}

	public virtual void enterState(EnterStateParam param) {}

	public virtual void leaveState() {}

	public virtual bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		// With no current state the press counts as unhandled.
		return _curStateHandler != null && _curStateHandler.onButtonPressed(componentGroup, listItemIndex, component);
	}

	public virtual bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		return _curStateHandler != null && _curStateHandler.onListItemPressed(componentGroup, listItemIndex, component);
	}

	public virtual bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		return _curStateHandler != null && _curStateHandler.onDummyDrawComponent(componentGroup, listItemIndex, component);
	}
}
