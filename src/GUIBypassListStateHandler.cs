/*
 * Shows a selectable list of bypass entries and logs in through the chosen one. enterState
 * subscribes to the load event and asks LoginDialog for the list. loadBypassListResult parses the
 * JSON reply into BypassListInfo rows, sets the scroll group's item count and preselects the id
 * stored under "ByPassId". Rows are selected by clicking; btnYes runs loginBypass, which saves the
 * chosen id and picks a login path from GameConfig flags and the server id, while btnCancel
 * returns to the start page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIBypassListStateHandler : GUIStateHandler {
	
	public class BypassListInfo
	{
		public int _bypassId;
		public String _bypassName;
		public String _bypassStatus;
	}
	
	/// <summary>
	/// Rows in reply order; cleared and rebuilt on every load result.
	/// </summary>
	public List<BypassListInfo> _bypassListInfoList;
	
	public GUIMain.GUIComponentGroup _scrollGroup = null;
	/// <summary>
	/// -1 means no selection; it is set by a row click or by the load result.
	/// </summary>
	private int _selectedComponentIndex = -1;
	
	public override string getName()
	{
		return "BypassList";
	}
	public override void init()
	{
		_bypassListInfoList = new List<BypassListInfo>();
				
		_scrollGroup = GUIMain.Instance.getGUIComponentGroup("bypassListScroll");
	}
	public override void enterState(EnterStateParam param)
	{
		// Subscribes before requesting so the reply reaches loadBypassListResult. The unsubscribe
		// in leaveState uses a new delegate for the same method, which removes this one because
		// delegates compare equal by target and method.
		LoginDialogMsgHandler.loadBypassListEvent += new LoginDialogMsgHandler.OnLoadBypassListDelegate(loadBypassListResult);
		loadBypassList();
	}
	public override void leaveState()
	{
		LoginDialogMsgHandler.loadBypassListEvent -= new LoginDialogMsgHandler.OnLoadBypassListDelegate(loadBypassListResult);
	}
	
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		String groupName = componentGroup._groupName;
        String componentName = component._name;
        
        if( groupName == "bypassListA" )
        {
        	if( componentName == "btnCancel" )
        	{
				GUIStateHandler guiStateHandler = attachComponentTo<GUIStartPageStateHandler>(this.gameObject);
				GUIStartPageEventHandler.Instance.updateState(guiStateHandler, null);
				return true;
        	}
        	else if( componentName == "btnYes" )
        	{
        		loginBypass();
				return true;
        	}
        }		                        		
        return false;
	}
	
	public override bool onDummyDrawComponent(
			GUIMain.GUIComponentGroup componentGroup, 
        	int listItemIndex, 
        	GUIMain.GUIComponent component)
	{
		String groupName = componentGroup._groupName;
        String componentName = component._name;
        Rect rect = component._rect;
        
        if( groupName == "bypassListA" )
        {
        	if( componentName == "title" )
        	{
        		GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 85));
        		return true;
        	}
        }
		else if( groupName == "bypassListScroll" )
        {
        	// Shifts each list slot by its index times the per-item delta. Example: index 2 with a
        	// deltaY of 50 moves down 100.
        	rect.x += listItemIndex*componentGroup._listItemDetail._nextItemDeltaX;
        	rect.y += listItemIndex*componentGroup._listItemDetail._nextItemDeltaY;
        	// Slots past the loaded rows draw nothing but still report as handled.
        	if( listItemIndex >= _bypassListInfoList.Count ) return true;
        	
        	BypassListInfo bypassListInfo = _bypassListInfoList[listItemIndex];

			if( componentName == "listBg" ) {
                GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
                // Clicking a row's background selects it.
                if( GUIMain.Instance.drawDummyButton(rect) ) _selectedComponentIndex = listItemIndex;
				return true;
			}
			else if( componentName == "index" ) {
				GUI.Label(rect, (listItemIndex+1).ToString() , GUIMain._middleCenterLabel);
				return true;
			}
			else if( componentName == "name" ) {
				GUI.Label(rect, bypassListInfo._bypassName, GUIMain._middleCenterLabel);
				return true;
			}
			else if( componentName == "status" ) {
				GUI.Label(rect, bypassListInfo._bypassStatus, GUIMain._middleCenterLabel);
				return true;
			}
			else if( componentName == "selected" ) {
				if( _selectedComponentIndex == listItemIndex ) {
                    GUI.Label(rect, component._texture2DList[0]);
                }
                return true;
			}
		}
		return false;
	}
	
	void loadBypassList()
	{
		LoginDialog.instance().loadBypassList();
	}
	
	void loadBypassListResult(String json)
	{
		// Stays -1 when the reply is null, has no status, or the status is not "ok"; the list is
		// then empty and the count is 0.
		int selectedIndex = -1;
		_bypassListInfoList.Clear();
				
		JSONObject jsonObj = json == null ? null : new JSONObject(json);
		JSONObject statusObj = jsonObj == null ? null : jsonObj.GetField("status");
		if( statusObj != null && statusObj.str == "ok" ) 
		{
            // Falls back to 0 when nothing is stored. If the stored id matches no row, the first
            // row stays selected.
            int currentBypassId = PlayerPrefs.GetInt("ByPassId", 0);
			// The count is parsed from a string, and the name, id and status arrays are read in
			// parallel from index 0 to cnt-1.
			int cnt = int.Parse(jsonObj.GetField("bypassCount").str);
			JSONObject bypassNameArray = jsonObj.GetField("bypassName");
			JSONObject bypassIdArray = jsonObj.GetField("bypassId");
			JSONObject bypassStatusArray = jsonObj.GetField("bypassStatus");
			
			selectedIndex = 0;
			for( int i = 0; i < cnt; i++ ) 
			{
				BypassListInfo bypassListInfo = new BypassListInfo();
				bypassListInfo._bypassName = GameLangTranslator.translate(Util.DecodeEncodedNonAsciiCharacters(bypassNameArray[i].str));
				bypassListInfo._bypassId = int.Parse(bypassIdArray[i].str);
                bypassListInfo._bypassStatus = statusStringFromCode(int.Parse(bypassStatusArray[i].str));
                _bypassListInfoList.Add(bypassListInfo);
                
                // With duplicate ids the last matching row is selected.
                if( currentBypassId == bypassListInfo._bypassId ) {
					selectedIndex = i;
				}
			}
		}
		
		// The scroll group draws this many slots.
		_scrollGroup._listItemDetail._curItemCount = _bypassListInfoList.Count;
		_selectedComponentIndex = selectedIndex;
	}
	
	private String statusStringFromCode(int statusCode)
	{
		// Each status code picks a text entry offset from 86; for example, code 2 reads entry 88.
		int startIndex = 86;
		return TextResLang.get(GameConfig.TextResGroupEnum.Extra, startIndex+statusCode);
	}
	
	void loginBypass()
	{
		// Rejects no selection and any index at or past the row count. Example: with 3 rows, index
		// 3 fails because 4 > 3.
		if( _selectedComponentIndex < 0 || _selectedComponentIndex+1 > _bypassListInfoList.Count )
		{
			return;
		}

        // Saved before logging in, so the next list load preselects this entry.
        PlayerPrefs.SetInt("ByPassId", _bypassListInfoList[_selectedComponentIndex]._bypassId);
        PlayerPrefs.Save();
        
        // The flags are checked in order and the first match wins; the last branch is the default
        // login.
        if( GameConfig.DALDARIO_LOGIN_DOOR )
        {
            DaldarioUI script = GameObject.Find("DaldarioObject").GetComponent<DaldarioUI>();
            script.loginMGameBypass(_bypassListInfoList[_selectedComponentIndex]._bypassId);
        }
        else if( GameConfig.JALBERIX_LOGIN_DOOR )
        {
            MFaceUI script = GameObject.Find("JalbeRixObject").GetComponent<MFaceUI>();
            script.loginJalbeRixBypass(_bypassListInfoList[_selectedComponentIndex]._bypassId);
        }
        else if( GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK ||
                 GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE )
        {
			// The loading popup appears only when the login call returns true.
			if( LoginDialog.instance().loginZalrovikBypass(_bypassListInfoList[_selectedComponentIndex]._bypassId, "-", 0) )
			{
				PopupInfo popupInfo = PopupInfo.Create(null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), // 0.Login...
				        PopupType.LOADING_CIRCLE, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
			}
        }
        else
        {
			if( LoginDialog.instance().loginBypass(_bypassListInfoList[_selectedComponentIndex]._bypassId, "-", 0) )
			{
				PopupInfo popupInfo = PopupInfo.Create(null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), // 0.Login...
				        PopupType.LOADING_CIRCLE, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
			}
		}
	}
}
