/*
 * Draws a data-driven immediate-mode GUI made of named component groups, scaled from a fixed
 * design resolution to the real screen, and passes presses to a handler. Each OnGUI pass applies
 * the uniform scale-and-center matrix built by screenSizeChanged. drawGUI then walks the group
 * list: it runs handleScrollEvent to track drags over list groups, then draws each visible group's
 * shared sub-groups and its components, with drawGUIComponent switching on the component type.
 * Presses go through onButtonPressed or onListItemPressed to the GUIStateHandler, followed by a
 * sound. setVisibleComponentGroup switches screens and loads their textures at once, and the next
 * Update releases textures of unlisted groups; freezing swallows input for the main groups so only
 * the overlay groups respond.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class GUIMain : MonoBehaviour {

	public bool _enalbeGUILayout = false;
	public bool _freezeGUI = false;
	/// <summary>
	/// Every style-based component type shares this one skin style, so each draw path sets its
	/// backgrounds (and drawScaleTexture its border) before drawing, because the previous component
	/// leaves its values behind.
	/// </summary>
	GUIStyle _guiStyle { get { return _guiSkin.customStyles[0]; } }

	// 绘制时的资源
	public GUISkin _guiSkin;
	/// <summary>
	/// When set, dummy components that have no texture draw _dummyTexture, so their area is still
	/// visible.
	/// </summary>
	public bool _visibleDummyDraw = false;
	public Texture2D _dummyTexture;
	/// <summary>
	/// Receives button and list item presses, and can take over drawing of dummy components by
	/// returning true from onDummyDrawComponent.
	/// </summary>
	public GUIStateHandler _eventHandler;
	
		/// <summary>
		/// Main, freezable groups, drawn in array order so later groups paint over earlier ones;
		/// handleScrollEvent searches them from the end, so the topmost list under the pointer
		/// takes the drag.
		/// </summary>
		public GUIComponentGroup[] _guiComponentGroupList;
	public string _copySrcComponentGroupName;
	public string _insertAfterComponentGroupName;
	
	
	/// <summary>
	/// Pointer position where the current drag was last measured; Vector3.zero serves as the marker
	/// for no press.
	/// </summary>
	private Vector3 _touchPoint = Vector3.zero;
    private Vector3 _tmpScreenPositon = Vector3.zero;
	
	
	/// <summary>
	/// Named screens; setVisibleComponentGroup marks at most one of them visible.
	/// </summary>
	public visibleGUIComponentGroup[] _visibleComponentGroupList;
	/// <summary>
	/// Overlay groups that are drawn only while the GUI is frozen, and that still take input.
	/// </summary>
	public NonFreezableGUIComponentGroup[] _nonFreezableComponentGroupList;
	


	/// <summary>
	/// Layout and scroll state of a list group: item i of every component is drawn offset by i
	/// times the item deltas, and _scrolledX/_scrolledY record how far onScroll has moved the
	/// component rects.
	/// </summary>
	[System.Serializable]
	public class ListItemDetail {
		public bool _verticalScroll = false;
		public float _nextItemDeltaX= 0;
		public float _nextItemDeltaY = 0;
		public int _maxDisplayItemCount = 0;
		/// <summary>
		/// Number of items drawn; drawGUIComponentGroup repeats every component this many times.
		/// </summary>
		public int _curItemCount = 0;
		/// <summary>
		/// x and y are the gaps onScroll keeps before the first item, and width and height the gaps
		/// it keeps after the last one.
		/// </summary>
		public Rect _padding;
		public float _scrolledX = 0;
		public float _scrolledY = 0;
	}
	
	[System.Serializable]
	public class GUIComponent {
		public string _name;
		public bool _selected = false;
		public bool _disabled = false;
		public bool _visible = true;
		public ComponentType _type = ComponentType.TEXTURE;
		/// <summary>
		/// Texture slots by type: index 0 is normal, 1 is pressed or selected, and for BUTTON an
		/// optional index 2 is used while disabled.
		/// </summary>
		public Texture2D[] _texture2DList;
		/// <summary>
		/// Resources paths matching _texture2DList by index; a non-empty path lets
		/// newVisibleComponentGroup load and release that slot.
		/// </summary>
		public string[] _texturePathList;
		public Rect _rect;
		
		[System.NonSerialized]
		public bool _checked = false;
		
		
		public enum ComponentType {
			TEXTURE,  // 拉伸换作
			BUTTON,		// 一般按钮 (2张贴图)
			OPTION_BUTTON,	// 选择类按钮
			LIST_ITEM,		// 区域内的选择类按钮
			DUMMY_TEXTURE,	// 内容可替换的texture (0或者1张贴图)
			TOGGLE_BUTTON,
			DUMMY_BUTTON,  // 内容可替换按钮 (跟TEXTURE一样, 但是能接受响应)
			SCALABLE_TEXTURE,
			STRETCH_TEXTURE,
			DUMMY_STRETCH_TEXTURE,
			FULL_SCREEN_TEXTURE,
			FULL_SCREEN_WIDTH_TEXTURE,
			FULL_SCREEN_HEIGHT_TEXTURE,
		}
	}

	[System.Serializable]
	public class GUIComponentGroup {
		public string _groupName;
		public Rect _groupRect;
		public bool _visible = true;
		/// <summary>
		/// Nested group list, drawn inside this group's clip before this group's own components.
		/// </summary>
		public GUIComponentGroupData _shareGUIComponentGroupData;
		/// <summary>
		/// -1 means nothing is selected. OPTION_BUTTON stores the component's list index, while
		/// LIST_ITEM packs the item index into the high 16 bits and the component index into the
		/// low bits.
		/// </summary>
		public int _selectedComponentIndex = -1;
		/// <summary>
		/// Marks a list group: its components repeat per item, and drags call onScroll.
		/// </summary>
		public bool _listItemGroup = false;
		/// <summary>
		/// Scroll-view group: drags change only _scrolledX/_scrolledY and leave the component rects
		/// in place.
		/// </summary>
		public bool _scrollViewlistItemGroup = false;
		public ListItemDetail _listItemDetail;
		public GUIComponent[] _guiComponentList;
	}

	[System.Serializable]
	public class visibleGUIComponentGroup {
		public string _name;
		public bool _visible = false;
		public string[] _guiComponentGroupNameList;
		/// <summary>
		/// Groups whose textures are loaded alongside the shown ones but which stay hidden.
		/// </summary>
		public string[] _pendingGuiComponentGroupNameList;
	}
	
	[System.Serializable]
	public class NonFreezableGUIComponentGroup {
		public string _name;
		public bool _visible = false;
		public GUIComponentGroupData _guiComponentGroupData;
	}
	
	///////////////////////////////////////////////////////////////////
	
	private int _preScreenWidth;
	private int _preScreenHeight;
	/// <summary>
	/// Design resolution in which all rects are laid out; screenSizeChanged scales it to fit the
	/// real screen.
	/// </summary>
	public int _defaultScreenWidth = 960;
	public int _defaultScreenHeight = 640;
	public float _guiRatio = 1.5f;
	private Rect _guiDrawRect;
	
	
	private GUISkin _oldGUISkin;
	private Matrix4x4 _matrix;
	private Matrix4x4 _oldMatrix;
	
	/// <summary>
	/// Design-to-screen scale and letterbox offset from the last screenSizeChanged, held statically
	/// so other code can convert positions.
	/// </summary>
	public static Vector3 _scale = Vector3.one;
	public static Vector3 _offset = Vector3.one;
	
	public static GUIStyle _defaultStyle = null;
	public static GUIStyle _middleLeftLabel = null;
	public static GUIStyle _middleCenterLabel = null;
	public static GUIStyle _upperLeftLabel = null;
	public static GUIStyle _popupTipLabel = null;
	public static GUIStyle _loadingLabel = null;
	public static GUIStyle _loadingCenterLabel = null;

	static GUIMain _instance = null;
	
	void Awake() {
		// Keeps the first instance as the singleton; any later one destroys its GameObject before
		// touching the shared statics.
		if (_instance != null) {
			Destroy(gameObject);
			return;
		}
		
		_instance = this;
		
		
		// 初始化style
		_defaultStyle = _guiStyle;
		// Requires _guiSkin to hold at least seven custom styles, indices 0 to 6.
		_middleLeftLabel = _guiSkin.customStyles[1];
		_middleCenterLabel = _guiSkin.customStyles[2];
		_upperLeftLabel = _guiSkin.customStyles[3];
		_popupTipLabel = _guiSkin.customStyles[4];
		_loadingLabel = _guiSkin.customStyles[5];
		_loadingCenterLabel = _guiSkin.customStyles[6];
		
		_screenRect = new Rect(0,0,Screen.width,Screen.height);
		
		// With this off, Unity skips the Layout event for OnGUI, so GUILayout calls cannot be used
		// here.
		base.useGUILayout = _enalbeGUILayout;
		
	}
	
	public static GUIMain Instance 
    { 
        get 
        { 
            return _instance; 
        } 
    }
	
	void Start() {
		_guiDrawRect.width = _defaultScreenWidth;
		_guiDrawRect.height = _defaultScreenHeight;
		
		// Builds _matrix before the first OnGUI so drawing starts out scaled.
		screenSizeChanged();
		
		// Only in offline mode and only on the object named GUIMain, resizes two horizontal lists
		// to the configured item count; both groups must exist, because getGUIComponentGroup
		// returns null otherwise.
		if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_OFFLINE && transform.name == "GUIMain")
		{
			int testVersionCode = GameConfig.OfflineVersionCode + 4;
			GUIComponentGroup mission = getGUIComponentGroup ("zhengTaoHScroll");
			mission._listItemDetail._maxDisplayItemCount = testVersionCode;
			mission._listItemDetail._curItemCount = testVersionCode;
			// Keeps the first two entries per item of the first component's texture and path
			// arrays; Array.Copy throws if a source array is shorter than that.
			Texture2D[] tmpTextures = new Texture2D[testVersionCode * 2];
			System.Array.Copy(mission._guiComponentList[0]._texture2DList, tmpTextures, testVersionCode * 2);
			mission._guiComponentList[0]._texture2DList = tmpTextures;
			string[] tmpTexturePaths = new string[testVersionCode * 2];
			System.Array.Copy(mission._guiComponentList[0]._texturePathList, tmpTexturePaths, testVersionCode * 2);
			mission._guiComponentList[0]._texturePathList = tmpTexturePaths;
				
			GUIComponentGroup missionExp = getGUIComponentGroup ("renWuExpHScroll");
			missionExp._listItemDetail._maxDisplayItemCount = testVersionCode;
			missionExp._listItemDetail._curItemCount = testVersionCode;
			Texture2D[] tmpTextures2 = new Texture2D[testVersionCode * 2];
			System.Array.Copy(missionExp._guiComponentList[0]._texture2DList, tmpTextures2, testVersionCode * 2);
			missionExp._guiComponentList[0]._texture2DList = tmpTextures2;
			string[] tmpTexturePaths2 = new string[testVersionCode * 2];
			System.Array.Copy(missionExp._guiComponentList[0]._texturePathList, tmpTexturePaths2, testVersionCode * 2);
			missionExp._guiComponentList[0]._texturePathList = tmpTexturePaths2;
		}
	}
	
	void OnDestroy() {
		// Clears the singleton only if this object holds it, so a destroyed duplicate leaves the
		// live instance registered.
		if (_instance == this) {
			_instance = null;
		}
	}
	

	public bool EnableGUILayout {
		set {
			// Keeps the serialized flag and MonoBehaviour.useGUILayout in step.
			base.useGUILayout = _enalbeGUILayout = value;
		}
		
		get {
			return _enalbeGUILayout;
		}
	}
	
	void Update() {
		// Polls every frame for a resolution or orientation change and rebuilds the matrix when
		// one occurs.
		if (_preScreenWidth != Screen.width || _preScreenHeight != Screen.height) {
			screenSizeChanged();
		}
		
		
		// Second half of setVisibleComponentGroup: one frame after the switch, textures of groups
		// outside the visible and pending lists are released.
		if (_delaySetUnusedResourceNull) {
			_delaySetUnusedResourceNull = false;
			newVisibleComponentGroup(true);
		}
	}
	
	private Rect _screenRect;
	bool _delaySetUnusedResourceNull = false;
	
	bool _reloadVisibleGroupResource = false;
	
	
	void OnGUI() {
		// Painted in raw screen pixels, before the scale matrix is applied.
		GUI.DrawTexture(_screenRect, _dummyTexture);
		
		// Saves the global skin and matrix and restores them at the end, so other OnGUI code is
		// unaffected.
		_oldGUISkin = GUI.skin;
		_oldMatrix = GUI.matrix;
		
		GUI.skin = _guiSkin;
		GUI.matrix = _matrix;
		
		
		if (!_freezeGUI) {
			drawFreezableGUI();
		} else {
			// 绘制内容不接受响应
			if (Event.current.type != EventType.Repaint) {
				// While frozen, input events are relabelled Used during the main pass so its
				// controls ignore them, then restored so the overlay drawn afterwards, on top,
				// receives them; Repaint passes through so the frozen GUI still shows.
				EventType oldType = Event.current.type;
				Event.current.type = EventType.Used;
				drawFreezableGUI();
				Event.current.type = oldType;
			} else {
				drawFreezableGUI();
			}
			drawNonFreezableGUI();
			
			
		}
		
		GUI.matrix = _oldMatrix;
		GUI.skin = _oldGUISkin;
	}
	
	
	void drawNonFreezableGUI() {
		// Any number of overlays can be drawn here, though setNonFreezableComponentGroup leaves at
		// most one visible.
		int count = _nonFreezableComponentGroupList.Length;
		for (int i = 0; i < count; i++) {
			if (!_nonFreezableComponentGroupList[i]._visible) {
				continue;
			}
			
			// sharedGroupdData
			if (_nonFreezableComponentGroupList[i]._guiComponentGroupData != null) {
				drawGUI(_nonFreezableComponentGroupList[i]._guiComponentGroupData._componentGroupdList);
			}
			
		}
	}
	
	void drawFreezableGUI() {
		drawGUI(_guiComponentGroupList);
	}
	
	/// <summary>
	/// Draws a group list recursively. Scroll handling runs first, so drag state is current before
	/// buttons test clicks; then each visible group draws inside a GUI group clip, shared
	/// sub-groups first and its own components after.
	/// </summary>
	void drawGUI(GUIComponentGroup[] guiComponentGroupList) {
		// check scroll event;
		handleScrollEvent(guiComponentGroupList);
		
		int groupCount = guiComponentGroupList.Length;
		for (int i = 0; i < groupCount; i++) {
			GUIComponentGroup componentGroup = guiComponentGroupList[i];
			if (!componentGroup._visible) {
				continue;
			}
			GUI.BeginGroup(componentGroup._groupRect);
			if (componentGroup._shareGUIComponentGroupData != null) {
				drawGUI(componentGroup._shareGUIComponentGroupData._componentGroupdList);
			}
			drawGUIComponentGroup(componentGroup);
			GUI.EndGroup();
			
		}	
	}
	
	/// <summary>
	/// Draws one instance of a component for item index and handles its input; componentListIndex
	/// is the component's position in the group's list and is used for selection.
	/// </summary>
	public void drawGUIComponent(GUIComponentGroup componentGroup, int index, GUIComponent component, int componentListIndex = 0) {
		// 绘制
		Rect drawRect = component._rect;
		// For list groups the rect moves by index times the item deltas; for example rect.y 10,
		// deltaY 50 and index 3 draw at y 160.
		if (componentGroup._listItemGroup) {
			drawRect.x += index * componentGroup._listItemDetail._nextItemDeltaX;
			drawRect.y += index * componentGroup._listItemDetail._nextItemDeltaY;
		}
		switch (component._type) {
		case GUIComponent.ComponentType.TEXTURE:

			GUI.DrawTexture(drawRect, component._texture2DList[0]);

			break;
			
		case GUIComponent.ComponentType.STRETCH_TEXTURE:
			GUI.DrawTexture(drawRect, component._texture2DList[0]);
			break;
		case GUIComponent.ComponentType.FULL_SCREEN_TEXTURE:
			// Leaves the group clip and the scale matrix to cover the whole physical screen,
			// letterbox bars included, then restores both so later components in the group still
			// draw in place.
			GUI.EndGroup();
			
			Matrix4x4 tmpMatrix = GUI.matrix;
			GUI.matrix = Matrix4x4.identity;
			
			Rect fullScreenRect = new Rect();
			fullScreenRect.x = fullScreenRect.y = 0;
			fullScreenRect.width = Screen.width;
			fullScreenRect.height = Screen.height;
			
			
			GUI.DrawTexture(fullScreenRect, component._texture2DList[0]);
			
			GUI.matrix = tmpMatrix;
			GUI.BeginGroup(componentGroup._groupRect);
			break;
			
		case GUIComponent.ComponentType.FULL_SCREEN_WIDTH_TEXTURE:
			GUI.EndGroup();
			
			Matrix4x4 tmpMatrix2 = GUI.matrix;
			GUI.matrix = Matrix4x4.identity;
			
			Rect widthScreenRect = drawRect;
			widthScreenRect.x = 0;
			// Maps design y and height to screen pixels; with scale 1.0667 and offset.y 42.67, y
			// 100 and height 60 become y 149.33 and height 64, spanning the full screen width.
			widthScreenRect.y = widthScreenRect.y * _scale.y + _offset.y;
			widthScreenRect.width = Screen.width;
			widthScreenRect.height = widthScreenRect.height * _scale.y;
			
			GUI.DrawTexture(widthScreenRect, component._texture2DList[0]);
			
			GUI.matrix = tmpMatrix2;
			GUI.BeginGroup(componentGroup._groupRect);
			break;
			
		case GUIComponent.ComponentType.FULL_SCREEN_HEIGHT_TEXTURE:
			GUI.EndGroup();
			
			Matrix4x4 tmpMatrix3 = GUI.matrix;
			GUI.matrix = Matrix4x4.identity;
			
			Rect heightScreenRect = drawRect;
			// Same mapping on the horizontal axis, spanning the full screen height.
			heightScreenRect.x = heightScreenRect.x * _scale.x + _offset.x;
			heightScreenRect.y = 0;
			heightScreenRect.width = heightScreenRect.width * _scale.x;
			heightScreenRect.height = Screen.height;
			
			GUI.DrawTexture(heightScreenRect, component._texture2DList[0]);
			
			GUI.matrix = tmpMatrix3;
			GUI.BeginGroup(componentGroup._groupRect);
			break;
		case GUIComponent.ComponentType.SCALABLE_TEXTURE:
			drawScaleTexture(drawRect, component._texture2DList[0]);
			break;
		case GUIComponent.ComponentType.BUTTON:
			_guiStyle.normal.background = component._texture2DList[0];
			_guiStyle.active.background = component._texture2DList[1];
			
			// When disabled without a third texture, the pressed image shows at rest; when a third
			// texture exists, it is used for both states.
			if (component._disabled) {
				if (component._texture2DList.Length < 3 || component._texture2DList[2] == null) {
					_guiStyle.normal.background = _guiStyle.active.background;
				} else {
					_guiStyle.normal.background = component._texture2DList[2];
					_guiStyle.active.background = component._texture2DList[2];
				}
			}
			
			// GUI.Button still consumes the click while disabled; only the callback is skipped.
			if (GUI.Button(drawRect, string.Empty, _guiStyle) && !component._disabled) {
				onButtonPressed(componentGroup, index, component);
			}
			break;
		case GUIComponent.ComponentType.TOGGLE_BUTTON:
			// Backgrounds are cleared so the toggle draws only its content texture, 1 when
			// selected and 0 otherwise, over the base texture drawn first.
			_guiStyle.normal.background = null;
			_guiStyle.active.background = null;
			
	
			GUI.DrawTexture(drawRect, component._texture2DList[0]);

			Texture selectTexture = component._selected ? component._texture2DList[1] : component._texture2DList[0];
			if (component._disabled) {
				// Disabled toggles are drawn, but their result is dropped, so a click never
				// changes _selected.
				GUI.Toggle(drawRect, component._selected, selectTexture, _guiStyle);
			} else {
				bool flag = GUI.Toggle(drawRect, component._selected, selectTexture, _guiStyle);
				if (flag != component._selected) {
					component._selected = flag;
					onButtonPressed(componentGroup, index, component);
				} else {
					component._selected = flag;
				}
			}
			
			break;			
		case GUIComponent.ComponentType.OPTION_BUTTON:
			// With nothing selected, every option shows its normal and pressed pair; once one is
			// chosen it shows texture 1 in both states and the others show texture 0.
			if (componentGroup._selectedComponentIndex == -1) {
				_guiStyle.normal.background = component._texture2DList[0];
				_guiStyle.active.background = component._texture2DList[1];
			} else if (componentGroup._selectedComponentIndex == componentListIndex) {
				_guiStyle.normal.background = component._texture2DList[1];
				_guiStyle.active.background = component._texture2DList[1];
			} else {
				_guiStyle.normal.background = component._texture2DList[0];
				_guiStyle.active.background = component._texture2DList[0];
			}
			
			
			if (GUI.Button(drawRect, string.Empty, _guiStyle) && !component._disabled) {
				// The stored index is the component's list position k, not combined with the item
				// index.
				componentGroup._selectedComponentIndex = componentListIndex;
				onButtonPressed(componentGroup, index, component);
			}
			
			break;
		case GUIComponent.ComponentType.LIST_ITEM:
			if (componentGroup._selectedComponentIndex == -1) {
				_guiStyle.normal.background = component._texture2DList[0];
				_guiStyle.active.background = component._texture2DList[1];
			} else if (componentGroup._selectedComponentIndex == (index << 16) + componentListIndex) {
				_guiStyle.normal.background = component._texture2DList[1];
				_guiStyle.active.background = component._texture2DList[1];
			} else {
				_guiStyle.normal.background = component._texture2DList[0];
				_guiStyle.active.background = component._texture2DList[0];
			}
			
			
			// Accepts the press only when the mouse-up did not end a drag and no scroll press is
			// held on this group; handleScrollEvent clears that hold on mouse-up before drawing,
			// so a plain tap still selects.
			if (GUI.Button(drawRect, string.Empty, _guiStyle) && (!_preFrameDragging) && (_curScrollGUIComponentGroup != componentGroup)) {
				componentGroup._selectedComponentIndex = (index << 16) + componentListIndex;
				onListItemPressed(componentGroup, index, component);
			}
			
			break;
		case GUIComponent.ComponentType.DUMMY_TEXTURE:
		case GUIComponent.ComponentType.DUMMY_STRETCH_TEXTURE:
			
			// The handler draws first; if it returns false, the component's own texture is drawn,
			// or the placeholder when there is none and _visibleDummyDraw is on.
			if ((_eventHandler == null) || (!_eventHandler.onDummyDrawComponent(componentGroup, index, component))) {
				if ((component._texture2DList.Length > 0) && (component._texture2DList[0] != null)) {
					GUI.DrawTexture(drawRect, component._texture2DList[0]);
				} else if (_visibleDummyDraw) {
					GUI.DrawTexture(drawRect, _dummyTexture);
				}
			}
			
			break;
		case GUIComponent.ComponentType.DUMMY_BUTTON:
			// 先绘制
			if ((_eventHandler == null) || (!_eventHandler.onDummyDrawComponent(componentGroup, index, component))) {
				if ((component._texture2DList.Length > 0) && (component._texture2DList[0] != null)) {
					GUI.DrawTexture(drawRect, component._texture2DList[0]);
				} else if (_visibleDummyDraw) {
					GUI.DrawTexture(drawRect, _dummyTexture);
				}
			}
			
			// 再响应
			if (drawDummyButton(drawRect)) {
				onButtonPressed(componentGroup, index, component);
			}
			
			break;
		}
		
		
	}
	
	
	/// <summary>
	/// Draws each visible component once for a plain group, or once per visible item for a list
	/// group, item by item with each item's components in list order.
	/// </summary>
	public void drawGUIComponentGroup(GUIComponentGroup componentGroup) {
		// init
		
		int componentListStartIndex = 0;
		int componentListEndIndex = 1;  // for非列表模式, 只需要绘制第一个图标, 其它的只是显示用
		
		int componentListCount = componentGroup._guiComponentList.Length;
		
		
		if (componentGroup._listItemGroup) {
			componentListEndIndex = componentGroup._listItemDetail._curItemCount;
			
			// 裁剪可显示区域
			if (componentGroup._listItemDetail._verticalScroll) {
				if (componentGroup._listItemDetail._nextItemDeltaY > 0) {
					// Culls items outside the group using the scroll offset; with scrolledY -120,
					// deltaY 50 and height 200, start is floor(2.4) = 2 and end is min(ceil(6.4) =
					// 7, count), so items 2 to 6 are drawn. A delta that is not positive leaves
					// every item drawn.
					componentListStartIndex = Mathf.Max(Mathf.FloorToInt(-componentGroup._listItemDetail._scrolledY/componentGroup._listItemDetail._nextItemDeltaY), 0);
					componentListEndIndex = Mathf.Min(Mathf.CeilToInt((componentGroup._groupRect.height-componentGroup._listItemDetail._scrolledY)/componentGroup._listItemDetail._nextItemDeltaY), componentListEndIndex);
				}
			} else if (!componentGroup._listItemDetail._verticalScroll) {
				if (componentGroup._listItemDetail._nextItemDeltaX > 0) {
					componentListStartIndex = Mathf.Max(Mathf.FloorToInt(-componentGroup._listItemDetail._scrolledX/componentGroup._listItemDetail._nextItemDeltaX), 0);
					componentListEndIndex = Mathf.Min(Mathf.CeilToInt((componentGroup._groupRect.width-componentGroup._listItemDetail._scrolledX)/componentGroup._listItemDetail._nextItemDeltaX), componentListEndIndex);
				}
				
			}
				
		}
		
		for (int j = componentListStartIndex; j < componentListEndIndex; j++) {
			for (int k = 0; k < componentListCount; k++) {
				GUIComponent component = componentGroup._guiComponentList[k];
				// 忽略不可视部分
				if (!component._visible) {
					continue;
				}
				
				drawGUIComponent(componentGroup, j, component, k);
			}
		}

	}
							
						
	bool _preFrameDragging = false;
	bool _dragging = false;
	GUIComponentGroup _curScrollGUIComponentGroup = null;
	
	/// <summary>
	/// Tracks a left-button press over a scrollable group and turns movement into scrolling; it
	/// runs on every non-Repaint event and clears _preFrameDragging first, so that flag lasts for
	/// one event only.
	/// </summary>
	void handleScrollEvent(GUIComponentGroup[] guiComponentGroupList) {
		_preFrameDragging = false;
		if (Event.current.type != EventType.Repaint) {
			// 开始按下鼠标的时候
			if (Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseDrag) {
				if (Event.current.button == 0) {
					// A new capture starts only when no group is held or no press point is
					// recorded; searching from the end makes the last matching group win.
					if (_curScrollGUIComponentGroup == null || _touchPoint == Vector3.zero) {
						for (int i = guiComponentGroupList.Length - 1; i >= 0; i--) {
							GUIComponentGroup group = guiComponentGroupList[i];
							// 忽略不可视的区域
							if (!group._visible) {
								continue;
							}
							
							if (!group._listItemGroup && !group._scrollViewlistItemGroup) {
								continue;
							}
							
							Vector3 mousePotition = Event.current.mousePosition;
							if (group._groupRect.Contains(mousePotition)) {
								_dragging = false;
								_touchPoint = mousePotition;
								_curScrollGUIComponentGroup = group;
								break;
							}
						}
					}
				}
			} else if (Event.current.type == EventType.MouseUp) {
				if (Event.current.button == 0) {
					_preFrameDragging = _dragging;	// 如果刚刚是在拖动, 说明鼠标刚刚抬起, 第一次抬起时候的Button鼠标之前是点击状态, 导致GUI.Button会误判。
					_dragging = false;
					_touchPoint = Vector3.zero;
					_curScrollGUIComponentGroup = null;
				}
			}
			
			// 判断拖动
			if ((_curScrollGUIComponentGroup != null) && (_touchPoint != Vector3.zero)) {
				Vector3 mousePotition = Event.current.mousePosition;
				
				float deltaX = mousePotition.x - _touchPoint.x;
				float deltaY = mousePotition.y - _touchPoint.y;
				
				// Movement under 5 pixels on both axes is not a drag, which lets taps reach
				// buttons; past that, the press point moves along so each later delta is
				// incremental.
				if ((Mathf.Abs(deltaY) > 5)
				    || (Mathf.Abs(deltaX) > 5)) {
					_dragging = true;
					_touchPoint = mousePotition;
					if (_curScrollGUIComponentGroup._listItemGroup) {
						onScroll(_curScrollGUIComponentGroup, deltaX, deltaY);
					} else if (_curScrollGUIComponentGroup._scrollViewlistItemGroup) {
						// Scroll-view groups store the inverted delta and leave their rects
						// untouched.
						_curScrollGUIComponentGroup._listItemDetail._scrolledX -= deltaX;
						_curScrollGUIComponentGroup._listItemDetail._scrolledY -= deltaY;
					}
				}
			} 
			
		}
	}
	
	#region 根据类型绘制

	
	/// <summary>
	/// Draws a two-texture button at the component's own rect, with no list offset and no disabled
	/// handling, and reports presses through onButtonPressed.
	/// </summary>
	public void drawNormalButton(GUIComponentGroup componentGroup, int listItemIndex, GUIComponent component) {
		_guiStyle.normal.background = component._texture2DList[0];
		_guiStyle.active.background = component._texture2DList[1];
		
		if (GUI.Button(component._rect, string.Empty, _guiStyle)) {
			onButtonPressed(componentGroup, listItemIndex, component);
		};
	}
	
	/// <summary>
	/// Plays the AudioSource on this object, if there is one, unless GameConfig has sound effects
	/// off.
	/// </summary>
	public void playButtonSound() {
		if (!GameConfig.EnableSoundEffect) {
			return;
		}
		if (audio != null) {
			audio.Play();
		}
	}
	
	/// <summary>
	/// Invisible button with empty backgrounds; returns true on the event where GUI.Button reports
	/// a click.
	/// </summary>
	public bool drawDummyButton(Rect drawRect) {
		_guiStyle.normal.background = null;
		_guiStyle.active.background = null;
		
		if (GUI.Button(drawRect, string.Empty, _guiStyle)) {
			return true;
		}
		
		return false;
	}
	
	
	
	/// <summary>
	/// Draws t as a nine-slice box whose borders sit near its center, so a 64x32 texture gets left
	/// 30, right 34, top 14 and bottom 18; nothing is drawn when t is null.
	/// </summary>
	public void drawScaleTexture(Rect drawRect, Texture2D t) {
		int borderLeft = 0;
		int borderTop = 0;
		
		if (t == null) {
			return;
		}
		
		borderLeft = t.width/2;
		borderTop = t.height/2;
		
		_guiStyle.border.left = borderLeft - 2;
		_guiStyle.border.top = borderTop - 2;
		_guiStyle.border.right = borderLeft + 2;
		_guiStyle.border.bottom = borderTop + 2;
			
		_guiStyle.normal.background = t;
		
		GUI.Box(drawRect, string.Empty, _guiStyle);
		
		// Clears the border so later components that share the style draw without slicing.
		_guiStyle.border = new RectOffset(0, 0, 0, 0);
	}
	#endregion
	

	#region 锟斤拷应锟斤拷
	private void screenSizeChanged() {
		// Fits the design resolution into the screen with one uniform scale and centers it,
		// comparing aspect ratios by cross-multiplying. For 1024x768 against 960x640, 737280 >=
		// 655360, so the scale is 1024/960 = 1.0667 and offset.y = (768 - 682.67)/2 = 42.67, with
		// bars at top and bottom.
		Vector3 scale = Vector3.one;
		Vector3 offset = Vector3.zero;
		
		// 这样计算出来的scale值, 只要有一个边填充了, 另外一个肯定填充了
		if (_defaultScreenWidth*Screen.height >= Screen.width*_defaultScreenHeight) {
			// 根据宽度缩放
			scale.x = scale.y = 1.0f * Screen.width/_defaultScreenWidth;
			offset.y = (Screen.height - _defaultScreenHeight * scale.y) / 2;
		} else {
			// 根据长度缩放
			scale.x = scale.y = 1.0f * Screen.height/_defaultScreenHeight;
			offset.x = (Screen.width - _defaultScreenWidth * scale.x) / 2;
		}
		_scale = scale;
		_offset = offset;
		
		// 修改绘制矩阵
		_matrix = Matrix4x4.TRS (offset, Quaternion.identity, scale);
		// Stored so Update can detect the next size change.
		_preScreenWidth = Screen.width;
		_preScreenHeight = Screen.height;
	
	}
	
	/// <summary>
	/// Passes the press to the handler, if one is set, then plays the click sound.
	/// </summary>
	public void onButtonPressed(GUIComponentGroup componentGroup, int index, GUIComponent component) {
		if (_eventHandler != null) {
			_eventHandler.onButtonPressed(componentGroup, index, component);
		}
		playButtonSound();
	}
	
	public void onListItemPressed(GUIComponentGroup componentGroup, int index, GUIComponent component) {
		EditorLog("[" + componentGroup._groupName + ":" +  index + ":" + component._name + "] pressed");
		if (_eventHandler != null) {
			_eventHandler.onListItemPressed(componentGroup, index, component);
		}
		playButtonSound();
	}
	
	/// <summary>
	/// Restores the scroll position after the item count or group size changes, by zeroing it and
	/// scrolling back by the old amount capped at the new maximum. With 10 items at deltaY 50 in a
	/// 200-high group the maximum is 300, so -400 becomes -300 and -100 stays -100; onScroll can
	/// still refuse the move at the padding limits.
	/// </summary>
	public void fixScrollPos(GUIComponentGroup componentGroup, bool forceReset) {
		ListItemDetail listItemDetail = componentGroup._listItemDetail;
		
		if (forceReset) {
			resetScrollPos(componentGroup);
		} else {
			float preSrollX = listItemDetail._scrolledX;
			float preSrollY = listItemDetail._scrolledY;
			float maxScrolledX = listItemDetail._curItemCount * listItemDetail._nextItemDeltaX - componentGroup._groupRect.width;
			float maxScrolledY = listItemDetail._curItemCount * listItemDetail._nextItemDeltaY - componentGroup._groupRect.height;
			
			resetScrollPos(componentGroup);
			
			onScroll(componentGroup, -Mathf.Min(maxScrolledX, -preSrollX), -Mathf.Min(maxScrolledY, -preSrollY));
		}
	}
	
	/// <summary>
	/// Reverses onScroll by subtracting the accumulated offsets from every component rect, then
	/// zeroes them, which puts the rects back at their layout positions.
	/// </summary>
	public void resetScrollPos(GUIComponentGroup componentGroup) {
		ListItemDetail listItemDetail = componentGroup._listItemDetail;
		int count = componentGroup._guiComponentList.Length;
		for (int i = 0; i < count; i++) {
			GUIComponent component = componentGroup._guiComponentList[i];
			component._rect.x -= listItemDetail._scrolledX;
			component._rect.y -= listItemDetail._scrolledY;
		}
		listItemDetail._scrolledX = 0;
		listItemDetail._scrolledY = 0;
	}
	

	/// <summary>
	/// Moves a list group by a drag delta along its scroll axis. The whole move is dropped, not
	/// clamped, if the first item would pass the leading padding or the end of the last item would
	/// come inside the trailing padding. Bounds come from the first component, so the group needs
	/// at least one component.
	/// </summary>
	public void onScroll(GUIComponentGroup componentGroup, float deltaX, float deltaY) {
		ListItemDetail listItemDetail = componentGroup._listItemDetail;
		int count = componentGroup._guiComponentList.Length;
		
		for (int j = 0; j < 1; j++) {
			GUIComponent component = componentGroup._guiComponentList[j];
			if (listItemDetail._verticalScroll) {
				if (component._rect.y + deltaY > listItemDetail._padding.y) {
					return;
				}
				// The list ends at the first rect plus count times delta; with y -250, 10 items at
				// 50, height 200 and no padding, a delta of -60 gives 190 < 200, so the move is
				// refused.
				if (component._rect.y + listItemDetail._curItemCount * listItemDetail._nextItemDeltaY + deltaY < componentGroup._groupRect.height - listItemDetail._padding.height) {
					return;
				}
			} else {
				if (component._rect.x + deltaX > listItemDetail._padding.x) {
					return;
				}
				if (component._rect.x + listItemDetail._curItemCount * listItemDetail._nextItemDeltaX + deltaX < componentGroup._groupRect.width - listItemDetail._padding.width) {
					return;
				}
			}
		}
		
		float deltaSecondAxis1 = 0;
		float deltaSecondAxis2 = 0;
		// The cross axis moves in proportion to the item deltas, so diagonally laid-out lists
		// scroll along their line; the item delta on the scroll axis must be non-zero for this
		// division.
		if (listItemDetail._verticalScroll) {
			deltaSecondAxis1 = deltaY/listItemDetail._nextItemDeltaY * listItemDetail._nextItemDeltaX;
		} else {
			deltaSecondAxis2 = deltaX/listItemDetail._nextItemDeltaX * listItemDetail._nextItemDeltaY;
		}
		
		if (listItemDetail._verticalScroll) {
			listItemDetail._scrolledY += deltaY;
			listItemDetail._scrolledX += deltaSecondAxis1;
		} else {
			listItemDetail._scrolledX += deltaX;
			listItemDetail._scrolledY += deltaSecondAxis2;
		}
		
		// Rects and scrolled totals move together, so resetScrollPos can reverse them exactly.
		for (int i = 0; i < count; i++) {
			GUIComponent component = componentGroup._guiComponentList[i];
			if (listItemDetail._verticalScroll) {
				component._rect.y += deltaY;
				component._rect.x += deltaSecondAxis1;
			} else {
				component._rect.x += deltaX;
				component._rect.y += deltaSecondAxis2;
			}
		}
	}
	
	
	Vector3 mousePositionToScreenPosition (Vector3 mousePosition) {
		_tmpScreenPositon.x = mousePosition.x;
		_tmpScreenPositon.y = Screen.height - mousePosition.y;
		_tmpScreenPositon.z = mousePosition.z;
		return _tmpScreenPositon;
	}
	#endregion
	
	/// <summary>
	/// Linear search by name over the main list only; the first match wins, and the result is null
	/// when there is none.
	/// </summary>
	public GUIComponentGroup getGUIComponentGroup(string name) {
		int count = _guiComponentGroupList.Length;
		for (int i = 0; i < count; i++) {
			GUIComponentGroup e = _guiComponentGroupList[i];
			if (e._groupName == name) {
				return e;
			}
		}
		return null;
	}
	
	public NonFreezableGUIComponentGroup getNonFreezableGUIComponentGroup(string name) {
		int count = _nonFreezableComponentGroupList.Length;
		for (int i = 0; i < count; i++) {
			NonFreezableGUIComponentGroup e = _nonFreezableComponentGroupList[i];
			if (e._name == name) {
				return e;
			}
		}
		return null;
	}
	
	public GUIComponent getGUIComponent(GUIComponentGroup componentGroup, string componentName) {
		// Returns null for a null group or when no component matches.
		if (componentGroup == null) {
			return null;
		}
		int count = componentGroup._guiComponentList.Length;
		for (int i = 0; i < count; i++) {
			GUIComponent e = componentGroup._guiComponentList[i];
			if (e._name == componentName) {
				return e;
			}
		}
		
		return null;
	}
	
	public void setGUIComponentSelectState(GUIComponentGroup componentGroup, string componentName, bool state) {
		if (componentGroup == null) {
			return;
		}
		int count = componentGroup._guiComponentList.Length;
		for (int i = 0; i < count; i++) {
			GUIComponent e = componentGroup._guiComponentList[i];
			if (e._name == componentName) {
				e._selected = state;
				return;
			}
		}
	}
	
	public void setGUIComponentDsiableState(GUIComponentGroup componentGroup, string componentName, bool state) {
		if (componentGroup == null) {
			return;
		}
		int count = componentGroup._guiComponentList.Length;
		for (int i = 0; i < count; i++) {
			GUIComponent e = componentGroup._guiComponentList[i];
			if (e._name == componentName) {
				e._disabled = state;
				return;
			}
		}
	}
	
	public void selectGUIComponent(GUIComponentGroup componentGroup, string componentName) {
		if (componentGroup == null) {
			return;
		}
		int count = componentGroup._guiComponentList.Length;
		for (int i = 0; i < count; i++) {
			GUIComponent e = componentGroup._guiComponentList[i];
			if (e._name == componentName) {
				// Stores the plain list index, which matches the OPTION_BUTTON selection key;
				// nothing changes when the name is not found.
				componentGroup._selectedComponentIndex = i;
				return;
			}
		}
	}
	
	public bool isDraging(GUIComponentGroup componentGroup) {
		// True for the one event after any drag ends, or while this group is being dragged.
		return _preFrameDragging || (_dragging && (_curScrollGUIComponentGroup == componentGroup));
	}
	
	public GUIStyle getGUIStyle() {
		return _guiStyle;	
	}

	/// <summary>
	/// Shows the named screen and hides the rest, loads its textures now, and flags Update to
	/// release unused ones next frame; when no name matches, every screen is hidden and nothing is
	/// loaded.
	/// </summary>
	public void setVisibleComponentGroup(string visibleComponentGroupName) {
		int count = _visibleComponentGroupList.Length;
		for (int i = 0; i < count; i++) {
			visibleGUIComponentGroup e = _visibleComponentGroupList[i];
			if (e._name == visibleComponentGroupName) {
				e._visible = true;
			} else {
				e._visible = false;
			}
		}
		
		_delaySetUnusedResourceNull = true;
		// 释放资源
		newVisibleComponentGroup(false);
	}
	
	public void setFreezeGUI(bool flag) {
		_freezeGUI = flag;
	}
	
	/// <summary>
	/// Shows only the named overlay and freezes the main GUI exactly when a name matched, so an
	/// unknown name unfreezes it.
	/// </summary>
	public void setNonFreezableComponentGroup(string nonFreezableComponentGroupName) {
		bool needFreeze = false;
		int count = _nonFreezableComponentGroupList.Length;
		for (int i = 0; i < count; i++) {
			NonFreezableGUIComponentGroup e = _nonFreezableComponentGroupList[i];
			if (e._name == nonFreezableComponentGroupName) {
				e._visible = true;
			} else {
				e._visible = false;
			}
			needFreeze |= e._visible;
		}
		
		_freezeGUI = needFreeze;
	}
	
	/// <summary>
	/// Acts on the first visible screen. In load mode (false) it forces a garbage collection, makes
	/// each main group visible only if listed, and loads missing textures for listed and pending
	/// groups from Resources. In release mode (true) it leaves visibility alone and nulls the
	/// textures of unlisted groups. Only slots with a non-empty path, up to the shorter of the two
	/// arrays, are touched.
	/// </summary>
	void newVisibleComponentGroup (bool setResourceUnusedNull = false) {
		visibleGUIComponentGroup visibleGroup = null;
		int visibleGroupCount = _visibleComponentGroupList.Length;
		for (int i = 0; i < visibleGroupCount; i++) {
			if (_visibleComponentGroupList[i]._visible) {
				visibleGroup = _visibleComponentGroupList[i];
				break;
			}
		}
		
		if (visibleGroup != null) {
			if (!setResourceUnusedNull) {
				System.GC.Collect();
			}
			
			int guiGroupCount = _guiComponentGroupList.Length;
			for (int i = 0; i < guiGroupCount; i++) {
				GUIComponentGroup guiGroup = _guiComponentGroupList[i];
				bool foundFlag = false;
				bool pendingFound = false;
				
				
				int tmpCount = visibleGroup._guiComponentGroupNameList.Length;
				for (int j = 0; j < tmpCount; j++) {
					if (visibleGroup._guiComponentGroupNameList[j] == guiGroup._groupName) {
						foundFlag = true;
						break;
					}
				}
				
				tmpCount = visibleGroup._pendingGuiComponentGroupNameList.Length;
				for (int j = 0; j < tmpCount; j++) {
					if (visibleGroup._pendingGuiComponentGroupNameList[j] == guiGroup._groupName) {
						pendingFound = true;
						break;
					}
				}
				
				if (!setResourceUnusedNull) {
					guiGroup._visible = foundFlag;
				}
				
				
				tmpCount = guiGroup._guiComponentList.Length;
				for (int j = 0; j < tmpCount; j++) {
					GUIComponent guiComponent = guiGroup._guiComponentList[j];
					for (int k = 0; (k < guiComponent._texture2DList.Length) && (k < guiComponent._texturePathList.Length); k++) {
						if (guiComponent._texturePathList[k] != null && guiComponent._texturePathList[k] != "") {
							if (foundFlag || pendingFound) {
								if (guiComponent._texture2DList[k] == null) {
									guiComponent._texture2DList[k] = Resources.Load(guiComponent._texturePathList[k], typeof(Texture2D)) as Texture2D;
								}
							} else if (setResourceUnusedNull) {
								guiComponent._texture2DList[k] = null;
							}
						}
					}
				}
			}
		}
		
		
	}
	
	/// <summary>
	/// Coroutine that waits one second, then reruns the load pass.
	/// </summary>
	IEnumerator reloadNewVisibleComponentGroup() {
		yield return new WaitForSeconds(1.0f);
		_reloadVisibleGroupResource = false;
		newVisibleComponentGroup();
	}
	
	void EditorLog(string msg) {
	}
	
	[ContextMenu ("ExGuicomponentgrouplist")]
	public void ExGuicomponentgrouplist() {
	}
}
