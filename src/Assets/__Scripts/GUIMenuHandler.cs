/*
 * Provides the shared bottom menu: it rearranges the menu layout when offline, turns menu and
 * currency button presses into switches to other GUI state handlers, and custom-draws blinking
 * notice badges and a spinning shop icon. onButtonPressed and onDummyDrawComponent are callbacks
 * that return true when they have handled the named component. The blink effect is split across
 * two calls sharing two fields: drawBlinkTexture, called while drawing, starts and shows the
 * visible phase. updateBlinkTime, called every frame from Update, ends that phase and schedules
 * the next one, so every badge blinks in step.
 */
using UnityEngine;


public class GUIMenuHandler : GUIStateHandler
{
	// 用于首页按钮闪烁效果
	protected float _nextDrawBlinkTextureTime;
	/// <summary>
	/// True while the badge is in its visible phase; set only by drawBlinkTexture and cleared only
	/// by updateBlinkTime.
	/// </summary>
	protected bool _drawBlink;
	/// <summary>
	/// Length in seconds of the hidden gap between two visible phases.
	/// </summary>
	protected float _drawBlinkTextureInterval = 0.4f;

	public GUIMenuHandler ()
	{
	}
	
	/// <summary>
	/// Layout changes run only offline: the ranking and ally buttons are hidden and the remaining
	/// buttons are repositioned. Online, the layout is left as loaded.
	/// </summary>
	public override void init ()
	{
		if (!GameConfig.OnlineMode) {
			GUIMain.GUIComponentGroup componentGroup = GUIMain.Instance.getGUIComponentGroup ("menu");
				
			GUIMain.GUIComponent component = GUIMain.Instance.getGUIComponent (componentGroup, "btnPaiHang");
			component._visible = false;
			component = GUIMain.Instance.getGUIComponent (componentGroup, "btnAlly");
			component._visible = false;
			// Each button in the list moves right by its index times 24: btnMain by 0, btnBuZheng
			// by 24, and so on up to btnRenWu by 120.
			int deltaX = 24;
			string[] names = new string[] {
				"btnMain", "btnBuZheng", "btnCangKu", "btnQiangFa", "btnShangCheng", "btnRenWu"
			};
			for (int i = 0; i < names.Length; ++i) {
				component = GUIMain.Instance.getGUIComponent (componentGroup, names [i]);
				component._rect.x += i * deltaX;
			}
			string[] achievementNames = new string[] {
				"btnChengJiu", "achievementTips"
			};
			// The achievement button and its badge move left together by 24, so the badge stays
			// aligned with its button.
			for (int i = 0; i < achievementNames.Length; ++i) {
				component = GUIMain.Instance.getGUIComponent (componentGroup, achievementNames [i]);
				component._rect.x -= deltaX;
			
			}
			string[] names2 = new string[] {
				"btnXiaoXi"
				};
			// Shifts the message button 1000 units to the right, well beyond where the other
			// buttons sit.
			for (int i = 0; i < names2.Length; ++i) {
				component = GUIMain.Instance.getGUIComponent (componentGroup, names2 [i]);
				component._rect.x += 1000;
			}
		}
	}
	
    public override string getName()
    {
        return "Menu";
    }
	
	/// <summary>
	/// Dispatches on group name, then component name. Most buttons attach the target state handler
	/// to this game object and hand it to the event handler. A null handler leaves the current
	/// state unchanged, but the press is still reported as handled.
	/// </summary>
	public override bool onButtonPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string toGroupName = componentGroup._groupName;
		string toComponentName = component._name;
		
		// Both currency buttons open the shop state. The string parameter picks which charge page
		// it opens on. Any other name in this group is still reported as handled.
		if (toGroupName == "charCashGold") { // 金币和钻石的增加按钮
			if (toComponentName == "cashAdd") {
				GUIStateHandler state = attachComponentTo<GUIShangChengStateHandler> (this.gameObject);
				if (state != null) {
					EnterStateStringParam param = new EnterStateStringParam ();
					param._stringParam = "chargeCash";
					GUIMainEventHandler.Instance.updateState (state, param);
				}
			} else if (toComponentName == "goldAdd") {
				GUIStateHandler state = attachComponentTo<GUIShangChengStateHandler> (this.gameObject);
				if (state != null) {
					EnterStateStringParam param = new EnterStateStringParam ();
					param._stringParam = "chargeGoldcoin";
					GUIMainEventHandler.Instance.updateState (state, param);
				}
			}
			return true;
		} else if (toGroupName == "menu") { // 中下方按钮
			GUIMainEventHandler handler = GUIMainEventHandler.Instance;
			if (toComponentName == "btnMain") {
				GUIStateHandler state = attachComponentTo<GUIMainStateHandler> (this.gameObject);
				if (state != null) {
					handler.updateState (state, null);
				}
				return true;
			} else if (toComponentName == "btnBuZheng") {
				GUIStateHandler state = attachComponentTo<GUIBuZhengStateHandler> (this.gameObject);
				if (state != null) {
					handler.updateState (state, null);
				}
				return true;
			} else if (toComponentName == "btnCangKu") {
				GUIStateHandler state = attachComponentTo<GUICangKuStateHandler> (this.gameObject);
				if (state != null) {
					handler.updateState (state, null);
				}
				return true;
			} else if (toComponentName == "btnQiangFa") {
				GUIStateHandler state = attachComponentTo<GUIQiangFaStateHandler> (this.gameObject);
				if (state != null) {
					handler.updateState (state, null);
				}
				return true;
			} else if (toComponentName == "btnShangCheng") {
				GUIStateHandler state = attachComponentTo<GUIShangChengStateHandler> (this.gameObject);
				if (state != null) {
					handler.updateState (state, null);
				}
				return true;
			} else if (toComponentName == "btnRenWu") {
				GUIStateHandler state = attachComponentTo<GUIRenWuStateHandler> (this.gameObject);
				if (state != null) {
					handler.updateState (state, null);
				}
				return true;
			} else if (toComponentName == "btnPaiHang") {
				GUIStateHandler state = attachComponentTo<GUIPaiHangStateHandler> (this.gameObject);
				if (state != null) {
					handler.updateState (state, null);
				}
				return true;
			} else if (toComponentName == "btnChengJiu") {
				GUIStateHandler state = attachComponentTo<GUIChengJiuStateHandler> (this.gameObject);
				if (state != null) {
					handler.updateState (state, null);
				}
				return true;
			} else if (toComponentName == "btnXiaoXi") {
				GUIStateHandler state = attachComponentTo<GUIXiaoXiStateHandler> (this.gameObject);
				if (state != null) {
					handler.updateState (state, null);
				}
				return true;
			} else if (toComponentName == "btnAlly") {
				// When ally support is disabled, a one-button "notOpen" popup using Popup text 16
				// is shown instead, and no state change happens.
				if (!GameConfig.EnableAllyBacking) {
					PopupInfo popupInfo = PopupInfo.Create (null, "notOpen", TextResLang.get (GameConfig.TextResGroupEnum.Popup, 16),
					PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
					GUIPopupStateHandler.Instance.addPopup (popupInfo);
					return true;
				}
				GUIStateHandler state = attachComponentTo<GUIAllyStateHandler> (this.gameObject);
				if (state != null) {
					handler.updateState (state, null);
				}
				return true;
			} else if (toComponentName == "btnZhengTao") { // 征讨按钮
				GUIStateHandler state = attachComponentTo<GUIZhengTaoStateHandler> (this.gameObject);
				if (state != null) {
					// The expedition state is entered with "progressStage" as its entry parameter.
					EnterStateStringParam param = new EnterStateStringParam ();
					param._stringParam = "progressStage";
					GUIMainEventHandler.Instance.updateState (state, param);
				}
				return true;
			} else if (toComponentName == "btnSetting") {
				// The settings popup opens only in offline mode. Online, the press is swallowed
				// without any visible effect.
				if (!GameConfig.OnlineMode) {
					GUIPopupSettingStateHandler.Instance.display (GUIPopupSettingStateHandler.Mode.OFFLINE);
				}
				return true;
			}
		}
		// Returning false for unknown groups and names lets the caller treat the press as not
		// handled.
		return false;
	}
	
	/// <summary>
	/// Takes over drawing for three badge components and the shop animation and returns true for
	/// them. Badges are drawn through drawBlinkTexture only while their condition holds. Every
	/// other component returns false.
	/// </summary>
	public override bool onDummyDrawComponent (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string toComponentName = component._name;
		Rect componentRect = component._rect;
		if (toComponentName == "xiaoXiTips") { // 绘制消息小标志
			if (Inventory.mainInstance.MessageFlagXiaoXi) {
				drawBlinkTexture (componentRect, component._texture2DList [0]);
			}
			return true;
		} else if (toComponentName == "achievementTips") { // 绘制成就小标志
			if (!GameConfig.OnlineMode) {
				if (Inventory.mainInstance.showAchievementTips ()) {
					drawBlinkTexture (componentRect, component._texture2DList [0]);
				}
			} else {
				// Online, the achievement badge is driven by the bit with value 4 in the server
				// message flags instead of local inventory data.
				if ((Inventory.mainInstance.serverMsgFlag & 4u) > 0u) {
					drawBlinkTexture (componentRect, component._texture2DList [0]);
				}
			}
			return true;
		} else if (toComponentName == "LevelGiftTips") { // 绘制礼包标志
			Inventory inventory = Inventory.mainInstance;
			// A single badge covers three gift conditions. It shows if any one of them is true.
			if (inventory.LevelGiftFlag () || inventory.canGetVIPGift () || inventory.canGetDayLoginGift ()) {
				drawBlinkTexture (componentRect, component._texture2DList [0]);
			}
			return true;
		} else if (toComponentName == "btnShangChengAnim") { // 绘制商城奖杯动画
			// Center of the component, offset by the group's origin; the rotation turns around
			// this point.
			Vector2 pivot = new Vector2 (componentGroup._groupRect.x + componentRect.x + componentRect.width / 2, componentGroup._groupRect.y + componentRect.y + componentRect.height / 2);
			float angle = Time.time * 360.0f;
			
			Matrix4x4 oldMatrix = GUI.matrix;
			
			// The radian value grows by π/2 per second. At Time.time = 1 it equals π/2.
			float radian = angle / 360.0f * Mathf.PI / 2;
			// The quaternion (0,0,sin r,cos r) rotates by 2r about the z axis, which is 180° per
			// second. At Time.time = 1 that gives (0,0,1,0), a half turn. Translating to the
			// pivot, rotating, then translating back spins the texture in place.
			GUI.matrix = GUI.matrix * Matrix4x4.TRS (pivot, new Quaternion (0, 0, Mathf.Sin (radian), Mathf.Cos (radian)), Vector3.one) * Matrix4x4.TRS (-pivot, Quaternion.identity, Vector3.one);
			GUI.DrawTexture (componentRect, component._texture2DList [0]);
			// Restoring the saved matrix keeps later GUI drawing from inheriting the rotation.
			GUI.matrix = oldMatrix;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Unity's per-frame Update advances the shared blink timer independently of how often drawing
	/// happens.
	/// </summary>
	void Update ()
	{
		updateBlinkTime ();
	}
	
	// 闪烁时间
	public void updateBlinkTime ()
	{
		// Ends a visible phase 1 second after it started and hides badges for the interval. Trace:
		// shown at t=5.0, so next=5.0. At t=6.0 _drawBlink becomes false and next becomes 6.4.
		// Badges reappear at 6.4. If no badge was drawn, nothing changes.
		if (_drawBlink && Time.time >= _nextDrawBlinkTextureTime + 1.0f) {
			_drawBlink = false;
			_nextDrawBlinkTextureTime = Time.time + _drawBlinkTextureInterval;
		}
	}
	
	// 绘制闪烁贴图
	public void drawBlinkTexture (Rect drawRect, Texture2D texture)
	{
		// Draws only once the hidden gap has passed. The first draw of a new visible phase records
		// its start time, so later badges drawn in the same phase do not reset it.
		if (Time.time >= _nextDrawBlinkTextureTime) {
			if (!_drawBlink) {
				_nextDrawBlinkTextureTime = Time.time;
			}
			GUI.DrawTexture (drawRect, texture);
			_drawBlink = true;
		}
	}
}
