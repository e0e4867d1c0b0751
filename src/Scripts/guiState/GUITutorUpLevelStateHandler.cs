/*
 * Guides the player through an upgrade flow as a two-phase tutorial. Phase SELECT_QIANG_FA_CARD
 * (0) goes from btnQiangFa through btnWuQi to the item's btnQiangHua in the storage list. Phase
 * JI_SI (1) goes through radNormalCuiLian, btnChooseCard, a list checkbox, the desc text,
 * btnConfirm and btnUpLevel. The inherited _tutorState and _tutorSubStep drive both halves: press
 * handlers advance them only when the expected control is pressed at the expected step, and the
 * draw handler redraws just that control with a blinking highlight and a tip. Online and offline
 * mode have separate press and draw methods. init must run before any drawing, because every
 * control field is looked up there.
 */
using UnityEngine;

public class GUITutorUpLevelStateHandler : GUITutorBaseHandler
{	
	/// <summary>
	/// Each group field is looked up by name in init, and each component field inside its group.
	/// Drawing happens between GUI.BeginGroup on the group rect and EndGroup, so component rects
	/// act as offsets within their group.
	/// </summary>
	private GUIMain.GUIComponentGroup _menu;
	private GUIMain.GUIComponent _btnQiangFa;
	
	// qiangFaLeftPanelMenu
	private GUIMain.GUIComponentGroup _qiangFaLeftPanelMenu;
	private GUIMain.GUIComponent _btnWuQi;
	
	// cangKuScrollList
	private GUIMain.GUIComponentGroup _cangKuScrollList;
	private GUIMain.GUIComponent _btnQiangHua;
	
	// qiangFaShengJi
	private GUIMain.GUIComponentGroup _qiangFaShengJi;
	private GUIMain.GUIComponent _btnChooseCard;
	private GUIMain.GUIComponent _radNormalCuiLian;
	private GUIMain.GUIComponent _radHighCuiLian;
	private GUIMain.GUIComponent _btnUpLevel;
	
	// jiSiA
	private GUIMain.GUIComponentGroup _jiSiA;
	private GUIMain.GUIComponent _btnConfirm;
	private GUIMain.GUIComponent _desc;

	// jiSiScrollList
	private GUIMain.GUIComponentGroup _jiSiScrollList;
	private GUIMain.GUIComponent _jiSiScrollListBg;
	
	/// <summary>
	/// Set by the first online btnUpLevel press at JI_SI sub-step 5 and cleared by upLevelResult on
	/// any reply; while it is set, further btnUpLevel presses fall through to return true.
	/// </summary>
	private bool _waitServerResult;

	/// <summary>
	/// Compared as ints against _tutorState. Phase 0 uses sub-steps 0 to 3; phase 1 uses 0 to 5
	/// online, plus an empty sub-step 6 offline.
	/// </summary>
	public enum TutorState:int{
		SELECT_QIANG_FA_CARD=0, 
		JI_SI=1,
	}
	
	public GUITutorUpLevelStateHandler()
	{
	}
	
	public override string getName()
	{
		return "TutorUpLevelState";
	}
	
	public override void init()
	{
		_menu = GUIMain.Instance.getGUIComponentGroup("menu");
		_btnQiangFa = GUIMain.Instance.getGUIComponent(_menu, "btnQiangFa");
		
		_qiangFaLeftPanelMenu = GUIMain.Instance.getGUIComponentGroup("qiangFaLeftPanelMenu");
		_btnWuQi = GUIMain.Instance.getGUIComponent(_qiangFaLeftPanelMenu, "btnWuQi");
		
		_cangKuScrollList = GUIMain.Instance.getGUIComponentGroup("cangKuScrollList");
		_btnQiangHua = GUIMain.Instance.getGUIComponent(_cangKuScrollList, "btnQiangHua");
		
		_qiangFaShengJi = GUIMain.Instance.getGUIComponentGroup("qiangFaShengJi");
		_btnChooseCard = GUIMain.Instance.getGUIComponent(_qiangFaShengJi, "btnChooseCard");
		_radNormalCuiLian = GUIMain.Instance.getGUIComponent(_qiangFaShengJi, "radNormalCuiLian");
		_radHighCuiLian = GUIMain.Instance.getGUIComponent(_qiangFaShengJi, "radHighCuiLian");
		_btnUpLevel = GUIMain.Instance.getGUIComponent(_qiangFaShengJi, "btnUpLevel");
		
		_jiSiA = GUIMain.Instance.getGUIComponentGroup("jiSiA");
		_btnConfirm = GUIMain.Instance.getGUIComponent(_jiSiA, "btnConfirm");
		_desc = GUIMain.Instance.getGUIComponent(_jiSiA, "desc");
		
		_jiSiScrollList = GUIMain.Instance.getGUIComponentGroup("jiSiScrollList");
		_jiSiScrollListBg = GUIMain.Instance.getGUIComponent(_jiSiScrollList, "bg");
		
		// Stays disabled for the whole tutorial; only a successful upLevelResult or endTutorMode
		// enables it again.
		_radHighCuiLian._disabled = true;
	}
	
	public override void enterState(EnterStateParam param)
	{
		// Every entry restarts the walkthrough at phase 0.
		setTutorState((int)TutorState.SELECT_QIANG_FA_CARD);
		
		// Must be balanced by leaveState: entering twice without leaving would subscribe
		// upLevelResult twice, so it would run twice per event.
		GameConnectionEvent.Instance.qiangFaUpLevelEvent += upLevelResult;
	}
	
	public override void leaveState()
	{
		// Unsubscription is skipped when Instance tests false instead of being dereferenced.
		if(GameConnectionEvent.Instance) {
			GameConnectionEvent.Instance.qiangFaUpLevelEvent -= upLevelResult;
		}
	}
	
	/// <summary>
	/// Only the chkBox item of jiSiScrollList at JI_SI sub-step 2 advances the tutorial and returns
	/// false; any other list press returns true. The row index is not checked, and this path serves
	/// both online and offline mode.
	/// </summary>
	public override bool onListItemPressed(
		GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		
		// scrollList
		if(groupName == "jiSiScrollList"){
			if(componentName == "chkBox"){
				if(_tutorState == (int)TutorState.JI_SI &&
				   _tutorSubStep == 2)
				{
					nextTutorSubStep();
					return false;
				}
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Online press handler. Each branch matches group, component, phase and sub-step; on a match
	/// it advances and returns false, and anything unmatched returns true. The phase-0 branches
	/// test only _tutorState == 0, so btnQiangFa and btnWuQi advance on any phase-0 sub-step.
	/// </summary>
	public override bool onButtonPressed(
		GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		// Offline mode uses its own sequence, which has no menu step and no wait for the level-up
		// event.
		if(!GameConfig.OnlineMode) {
			return onButtonOfflinePressed(componentGroup, listItemIndex, component);
		}
		
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		
		// menu
		if(groupName == "menu"){
			if(componentName == "btnQiangFa"){
				if(_tutorState == 0){
					nextTutorSubStep();
					return false;
				}
			}
		}
		// qiangFaLeftPanelMenu
		else if(groupName == "qiangFaLeftPanelMenu"){
			if(componentName == "btnWuQi"){
				if(_tutorState == 0){
					nextTutorSubStep();
					return false;
				}
			}
		}
		
		// cangKuScrollList
		else if(groupName == "cangKuScrollList"){
			if(componentName == "btnQiangHua"){
				if(_tutorState == 0){
					// Switches to phase JI_SI instead of a sub-step, which hands the drawing over
					// to the phase-1 branch.
					nextTutorState();
					return false;
				}
			}
		}
		
		// qiangFaShengJi
		else if(groupName == "qiangFaShengJi"){
			if(componentName == "radNormalCuiLian"){
				if(_tutorState == (int)TutorState.JI_SI &&
				   _tutorSubStep == 0)
				{
					nextTutorSubStep();
					return false;
				}
			}
			else if(componentName == "btnChooseCard"){
				if(_tutorState == (int)TutorState.JI_SI &&
				   _tutorSubStep == 1)
				{
					nextTutorSubStep();
					return false;
				}
			}
			else if(componentName == "btnUpLevel"){
				if(_tutorState == (int)TutorState.JI_SI &&
				   _tutorSubStep == 5)
				{
					if(!GameConfig.OnlineMode) {
						GUITutorStateHandler.Instance.finishedTutorMode(
							GUITutorStateHandler.TutorFlag.UP_LEVEL, true);
						return false;					
					}
					
					// The first press starts the wait and returns false; the tutorial then stays
					// at sub-step 5 until upLevelResult reports success.
					if(!_waitServerResult){
						_waitServerResult = true;
						return false;
					}
				}
			}
		}
		
		// jiSiA
		else if(groupName == "jiSiA"){
			// Advances regardless of phase or sub-step, although btnConfirm is only highlighted at
			// JI_SI sub-step 4.
			if(componentName == "btnConfirm"){
				nextTutorSubStep();
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Online draw pass. For the current phase and sub-step it draws the targeted control, overlays
	/// tex0 through drawBlinkTexture and shows a tip with tex1; the tip text entries run 22 to 30
	/// in step order. The component's _texture2DList therefore needs at least two entries.
	/// </summary>
	public override bool onDummyDrawComponent(
		GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if(!GameConfig.OnlineMode) {
			return onDummyDrawOfflineComponent(componentGroup, listItemIndex, component);
		}
		
		Texture2D tex0 = component._texture2DList[0];
		Texture2D tex1 = component._texture2DList[1];
		
		if(_tutorState == 0){
			// step 0
			if(_tutorSubStep == 0){
				// BeginGroup and EndGroup must stay paired; between them _btnQiangFa._rect is
				// placed relative to the menu group rect.
				GUI.BeginGroup(_menu._groupRect);
				
				GUIMain.Instance.drawGUIComponent(_menu, 0, _btnQiangFa, 0);
				drawBlinkTexture(_btnQiangFa._rect, tex0);
				
				GUI.EndGroup();
				
				// tips
				Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 22), tex1);
			}
			// step 1
			else if(_tutorSubStep == 1){
				GUI.BeginGroup(_qiangFaLeftPanelMenu._groupRect);
				
				GUIMain.Instance.drawGUIComponent(_qiangFaLeftPanelMenu, 0, _btnWuQi, 0);
				drawBlinkTexture(_btnWuQi._rect, tex0);
				
				GUI.EndGroup();
				
				// tips
				Rect rcTipsArea = new Rect(200.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 23), tex1);
			}
			//  step 2, 3(drag)
			else if(_tutorSubStep == 2 || _tutorSubStep == 3){
				// Fetched every frame. If it is null or the item index is -1, nothing is drawn for
				// this step, but the dummy button and updatePending below still run.
				GUICangKuStateHandler guiCangKuStateHandler =
					GUIStateHandler.attachComponentTo<GUICangKuStateHandler>(gameObject);
				
				if(guiCangKuStateHandler != null) {
					// ÏÂ±êÆðÊ¼Îª0
					int idxEquiped = guiCangKuStateHandler.findItemEquipedIndex(4001);
					
					// Items sit two per scroll row. For idxEquiped 5, idxItemList is 5 % 2 = 1
					// (second slot) and idxScrollList is 5 / 2 = 2 (third row).
					if(idxEquiped != -1) {
						// 0 1 2 3 4 5 ...  idx
						// 0 0 1 1 2 2 ...  idxScrollList
						// 0 1 0 1 0 1 ...  idxItemList
						
						int idxItemList = (idxEquiped % 2);
						int idxScrollList = (idxEquiped / 2);
						
						// Scrolls only on the first frame at sub-step 2. Forcing sub-step 3 right
						// after keeps later frames from scrolling again, so the list can be
						// dragged freely.
						if(_tutorSubStep == 2) {
							guiCangKuStateHandler.scrollPos(idxScrollList);
						}
						
						// let step 2 finished
						_tutorSubStep = 3;
						
						GUI.BeginGroup(_cangKuScrollList._groupRect);
						
						// Hands the found index to the storage handler for the row loop; it is
						// paired with the -1 call after the loop, so keep both around it.
						guiCangKuStateHandler.tutorDrawComponent(idxEquiped);
						
						// Draws every component of row idxScrollList, so the whole row holding the
						// item appears above the overlay.
						for(int i=0;i<_cangKuScrollList._guiComponentList.Length;++i){
							GUIMain.Instance.drawGUIComponent(
								_cangKuScrollList, idxScrollList,
								_cangKuScrollList._guiComponentList[i], i);
						}
						
						guiCangKuStateHandler.tutorDrawComponent(-1);
						
						Rect rect = _btnQiangHua._rect;
						
						// Moves the button rect to the item's slot: for idxEquiped 5, x shifts by
						// one _item2DeltaX and y by two _nextItemDeltaY.
						rect.x += (idxItemList * guiCangKuStateHandler._item2DeltaX);
						rect.y += (idxScrollList * _cangKuScrollList._listItemDetail._nextItemDeltaY);
						drawBlinkTexture(rect, tex0);
						
						GUI.EndGroup();
						
						// tips
						Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
						
						drawTips(rcTipsArea,
							TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 24), tex1);
					}
				}
			}
		}
		else if(_tutorState == 1){
			// qiangFaShengJi 0
			if(_tutorSubStep == 0){
				GUI.BeginGroup(_qiangFaShengJi._groupRect);
				
				GUIMain.Instance.drawGUIComponentGroup(_qiangFaShengJi);
				
				// The highlight is a fixed 150 by 60 box anchored at the radio's position rather
				// than the radio's own size.
				Rect rect = new Rect(
					_radNormalCuiLian._rect.x, _radNormalCuiLian._rect.y, 150, 60);
				
				drawBlinkTexture(rect, tex0);
				
				GUI.EndGroup();
				
				// tips
				Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 25), tex1);
			}
			// qiangFaShengJi 1
			else if(_tutorSubStep == 1){
				GUI.BeginGroup(_qiangFaShengJi._groupRect);
				
				GUIMain.Instance.drawGUIComponentGroup(_qiangFaShengJi);
				
				drawBlinkTexture(_btnChooseCard._rect, tex0);
				
				GUI.EndGroup();
				
				// tips
				Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 26), tex1);
			}
			// jiSiScrollList 2
			else if(_tutorSubStep == 2){
				GUI.BeginGroup(_jiSiScrollList._groupRect);
				
				// Only list row 0 is drawn and highlighted.
				for(int j=0;j<_jiSiScrollList._guiComponentList.Length;++j){
					GUIMain.Instance.drawGUIComponent(_jiSiScrollList, 0,
						_jiSiScrollList._guiComponentList[j], j);
				}
				
				drawBlinkTexture(_jiSiScrollListBg._rect, tex0);
				
				GUI.EndGroup();

				// tips
				Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 27), tex1);
			}
			// jiSiA 3
			else if(_tutorSubStep == 3){
				GUI.BeginGroup(_jiSiA._groupRect);
				
				GUIMain.Instance.drawGUIComponent(_jiSiA, 0, _desc, 0);
				
				drawBlinkTexture(_desc._rect, tex0);
				
				GUI.EndGroup();
				
				// tips
				Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 28), tex1);
				
				// Called every frame at this sub-step. The advance comes from the timed wait
				// rather than a press, since no press handler reacts to desc.
				waitTimeNextSubStep();
			}
			// jiSiA 4
			else if(_tutorSubStep == 4){
				GUI.BeginGroup(_jiSiA._groupRect);
				
				GUIMain.Instance.drawGUIComponent(_jiSiA, 0, _btnConfirm, 0);
				
				drawBlinkTexture(_btnConfirm._rect, tex0);
				
				GUI.EndGroup();
				
				// tips
				Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 29), tex1);
			}
			// qiangFaShengJi 5
			else if(_tutorSubStep == 5){
				GUI.BeginGroup(_qiangFaShengJi._groupRect);
				
				GUIMain.Instance.drawGUIComponentGroup(_qiangFaShengJi);
				
				drawBlinkTexture(_btnUpLevel._rect, tex0);

				GUI.EndGroup();
				
				// tips
				Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 30), tex1);
			}
		}
		
		// Both flags belong to the base class; when either is set, the dummy button covers the
		// whole _screenRect.
		if(_enableDummyButtonNextState || _enableDummyButtonNextSubStep){
			drawDummyButton(_screenRect, string.Empty);
		}
		
		// must be after draw
		updatePending();
		
		// Returns true in every case, whatever was drawn.
		return true;
	}

	/// <summary>
	/// Offline mirror of onButtonPressed. It has no menu branch, because offline sub-step 0
	/// advances through waitTimeNextSubStep while drawing, and btnUpLevel simply advances.
	/// </summary>
	public bool onButtonOfflinePressed(	
		GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		
		// qiangFaLeftPanelMenu
		if(groupName == "qiangFaLeftPanelMenu"){
			if(componentName == "btnWuQi"){
				if(_tutorState == 0){
					nextTutorSubStep();
					return false;
				}
			}
		}
		
		// cangKuScrollList
		else if(groupName == "cangKuScrollList"){
			if(componentName == "btnQiangHua"){
				if(_tutorState == 0){
					nextTutorState();
					return false;
				}
			}
		}
		
		// qiangFaShengJi
		else if(groupName == "qiangFaShengJi"){
			if(componentName == "radNormalCuiLian"){
				if(_tutorState == (int)TutorState.JI_SI &&
				   _tutorSubStep == 0)
				{
					nextTutorSubStep();
					return false;
				}
			}
			else if(componentName == "btnChooseCard"){
				if(_tutorState == (int)TutorState.JI_SI &&
				   _tutorSubStep == 1)
				{
					nextTutorSubStep();
					return false;
				}
			}
			else if(componentName == "btnUpLevel"){
				if(_tutorState == (int)TutorState.JI_SI &&
				   _tutorSubStep == 5)
				{
					// Moves to sub-step 6, for which the offline draw method draws nothing;
					// nothing in this method ends the tutorial.
					nextTutorSubStep();
					return false;
				}
			}
		}
		// jiSiA
		else if(groupName == "jiSiA"){
			if(componentName == "btnConfirm"){
				nextTutorSubStep();
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Offline draw pass. It differs from the online one at sub-step 0 (tip only, timed advance),
	/// in the item lookup (findTutorItemEquipedIndex with 4026) and in the lower tip area for the
	/// storage step.
	/// </summary>
	public bool onDummyDrawOfflineComponent(
		GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		Texture2D tex0 = component._texture2DList[0];
		Texture2D tex1 = component._texture2DList[1];
		
		if(_tutorState == (int)TutorState.SELECT_QIANG_FA_CARD){
			// step 0
			if(_tutorSubStep == 0){
				// tips
				Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 22), tex1);
				
				// Called each frame at sub-step 0; offline, btnQiangFa is never highlighted.
				waitTimeNextSubStep();
			}
			// step 1
			else if(_tutorSubStep == 1){
				GUI.BeginGroup(_qiangFaLeftPanelMenu._groupRect);
				
				GUIMain.Instance.drawGUIComponent(_qiangFaLeftPanelMenu, 0, _btnWuQi, 0);
				drawBlinkTexture(_btnWuQi._rect, tex0);
				
				GUI.EndGroup();
				
				// tips
				Rect rcTipsArea = new Rect(200.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 23), tex1);
			}
			//  step 2, 3(drag)
			else if(_tutorSubStep == 2 || _tutorSubStep == 3){
				GUICangKuStateHandler guiCangKuStateHandler =
					GUIStateHandler.attachComponentTo<GUICangKuStateHandler>(gameObject);
				
				if(guiCangKuStateHandler != null) {
					int idxEquiped = guiCangKuStateHandler.findTutorItemEquipedIndex(4026);
					
					if(idxEquiped != -1) {
						// 0 1 2 3 4 5 ...  idx
						// 0 0 1 1 2 2 ...  idxScrollList
						// 0 1 0 1 0 1 ...  idxItemList
						
						int idxItemList = (idxEquiped % 2);
						int idxScrollList = (idxEquiped / 2);
						
						if(_tutorSubStep == 2) {
							guiCangKuStateHandler.scrollPos(idxScrollList);
						}
						
						// let step 2 finished
						_tutorSubStep = 3;
						
						GUI.BeginGroup(_cangKuScrollList._groupRect);
						
						guiCangKuStateHandler.tutorDrawComponent(idxEquiped);
						
						for(int i=0;i<_cangKuScrollList._guiComponentList.Length;++i){
							GUIMain.Instance.drawGUIComponent(
								_cangKuScrollList, idxScrollList,
								_cangKuScrollList._guiComponentList[i], i);
						}
						
						guiCangKuStateHandler.tutorDrawComponent(-1);
						
						Rect rect = _btnQiangHua._rect;
						
						rect.x += (idxItemList * guiCangKuStateHandler._item2DeltaX);
						rect.y += (idxScrollList * _cangKuScrollList._listItemDetail._nextItemDeltaY);
						drawBlinkTexture(rect, tex0);
						
						GUI.EndGroup();
						
						// tips
						Rect rcTipsArea = new Rect(100.0f, 300.0f, 400.0f, 120.0f);
						
						// The tip area sits at y 300 here, against 200 in the online storage step.
						drawTips(rcTipsArea,
							TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 24), tex1);
					}
				}
			}
		}
		else if(_tutorState == 1){
			// qiangFaShengJi 0
			if(_tutorSubStep == 0){
				GUI.BeginGroup(_qiangFaShengJi._groupRect);
				
				GUIMain.Instance.drawGUIComponentGroup(_qiangFaShengJi);
				
				Rect rect = new Rect(
					_radNormalCuiLian._rect.x, _radNormalCuiLian._rect.y, 150, 60);
				
				drawBlinkTexture(rect, tex0);
				
				GUI.EndGroup();
				
				// tips
				Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 25), tex1);
			}
			// qiangFaShengJi 1
			else if(_tutorSubStep == 1){
				GUI.BeginGroup(_qiangFaShengJi._groupRect);
				
				GUIMain.Instance.drawGUIComponentGroup(_qiangFaShengJi);
				
				drawBlinkTexture(_btnChooseCard._rect, tex0);
				
				GUI.EndGroup();
				
				// tips
				Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 26), tex1);
			}
			// jiSiScrollList 2
			else if(_tutorSubStep == 2){
				GUI.BeginGroup(_jiSiScrollList._groupRect);
				
				for(int j=0;j<_jiSiScrollList._guiComponentList.Length;++j){
					GUIMain.Instance.drawGUIComponent(_jiSiScrollList, 0,
						_jiSiScrollList._guiComponentList[j], j);
				}
				
				drawBlinkTexture(_jiSiScrollListBg._rect, tex0);
				
				GUI.EndGroup();

				// tips
				Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 27), tex1);
			}
			// jiSiA 3
			else if(_tutorSubStep == 3){
				GUI.BeginGroup(_jiSiA._groupRect);
				
				GUIMain.Instance.drawGUIComponent(_jiSiA, 0, _desc, 0);
				
				drawBlinkTexture(_desc._rect, tex0);
				
				GUI.EndGroup();
				
				// tips
				Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 28), tex1);
				
				waitTimeNextSubStep();
			}
			// jiSiA 4
			else if(_tutorSubStep == 4){
				GUI.BeginGroup(_jiSiA._groupRect);
				
				GUIMain.Instance.drawGUIComponent(_jiSiA, 0, _btnConfirm, 0);
				
				drawBlinkTexture(_btnConfirm._rect, tex0);
				
				GUI.EndGroup();
				
				// tips
				Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 29), tex1);
			}
			// qiangFaShengJi 5
			else if(_tutorSubStep == 5){
				GUI.BeginGroup(_qiangFaShengJi._groupRect);
				
				GUIMain.Instance.drawGUIComponentGroup(_qiangFaShengJi);
				
				drawBlinkTexture(_btnUpLevel._rect, tex0);

				GUI.EndGroup();
				
				// tips
				Rect rcTipsArea = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
				
				drawTips(rcTipsArea,
					TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 30), tex1);
			}
			else if(_tutorSubStep == 6){
			}
		}
		
		if(_enableDummyButtonNextState || _enableDummyButtonNextSubStep){
			drawDummyButton(_screenRect, string.Empty);
		}
		
		// must be after draw
		updatePending();
		
		return true;
	}
	
	/// <summary>
	/// Handler for qiangFaUpLevelEvent, subscribed in enterState; expAdded and newLevel are not
	/// used. Offline it does nothing, because offline presses never start a wait.
	/// </summary>
	private void upLevelResult(bool result, int expAdded, int newLevel)
	{
		if(GameConfig.OnlineMode) {
			// Cleared on every reply, so after a failed level-up the next btnUpLevel press starts
			// a new wait.
			_waitServerResult = false;

			// A failure, or a reply that arrives outside JI_SI sub-step 5, leaves the tutorial
			// where it is.
			if(result && 
			   _tutorState == (int)TutorState.JI_SI &&
			   _tutorSubStep == 5)
			{
				_radHighCuiLian._disabled = false;
				
				GUITutorStateHandler.Instance.finishedTutorMode(
					GUITutorStateHandler.TutorFlag.UP_LEVEL, true);
			}
		}
	}
	
	/// <summary>
	/// Re-enables radHighCuiLian, marks UP_LEVEL finished and then switches the GUI to a
	/// GUIQiangFaStateHandler obtained on this gameObject.
	/// </summary>
	public void endTutorMode()
	{
		_radHighCuiLian._disabled = false;
		
		GUITutorStateHandler.Instance.finishedTutorMode(
			GUITutorStateHandler.TutorFlag.UP_LEVEL, true);

		GUIStateHandler guiStateHandler =
			GUIStateHandler.attachComponentTo<GUIQiangFaStateHandler>(gameObject);
		
		if(guiStateHandler != null) {
			// Skipped when attachComponentTo returns null; the tutorial is still marked finished
			// above.
			GUIMainEventHandler.Instance.updateState(guiStateHandler, null);
		}
	}
}
