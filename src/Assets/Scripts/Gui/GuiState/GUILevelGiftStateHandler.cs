/*
 * Shows level-reward gifts as a scrolling list, with one row per LevelGiftObj giving the required
 * king level, up to five reward icons and a claim button. loadGiftListResult refills
 * _levelGiftObjList from the offline resource loader. Drawing and button handling index both that
 * list and Inventory.levelGiftCount by the same listItemIndex, so the two must line up row for
 * row. A claim goes to OfflineManager.addLevelGift only when the row is unclaimed, the king level
 * is high enough and the bag has room. With a full bag a popup appears instead, and its OK leads
 * to the shop state.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class GUILevelGiftStateHandler : GUIStateHandler, PopupHandler {
   /// <summary>
   /// Row data in list order. Row i corresponds to character i of levelGiftCount.
   /// </summary>
   private List<OfflineResourceLoader.LevelGiftObj> _levelGiftObjList;
   /// <summary>
   /// Cleared together with _levelGiftObjList on each reload.
   /// </summary>
   private List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> _giftList;
   private OfflineResourceLoader _resourceLoader;
   /// <summary>
   /// Bitmap font used for the quantity numbers drawn over reward icons.
   /// </summary>
   private GuiTextureFont _guiTextureFont;
   
   private float _maxScrollY;
   private Vector3 _scrollPos = Vector3.zero;
   
   public override string getName() {
      return "LevelGift";
   }

   public override void init() {
      _guiTextureFont = GUIMainEventHandler.Instance.getGUITextureFont("fontCardNum");
      _levelGiftObjList = new List<OfflineResourceLoader.LevelGiftObj>();
      _giftList = new List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo>();
   }

   public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
      string groupName = componentGroup._groupName;
      string componentName = component._name;
      
      // Presses anywhere in the giftLevel group are consumed with no action.
      if (groupName == "giftLevel") {
         return true;
      } else if (groupName == "giftLevelScroll") {
         if (componentName == "btn") {
            // The character '0' marks an unclaimed gift. The claim also requires the king level to
            // be at least the row's level, otherwise the press does nothing.
            if (Inventory.mainInstance.levelGiftCount[listItemIndex] == '0') {  //available
               if (Inventory.mainInstance.kingLevel >= _levelGiftObjList[listItemIndex].level) {
                  // isInvBagSizeFull(1) checks for room for one more item. The popup passes this
                  // handler, so its buttons reach onPopupButtonPressed.
                  if (Inventory.mainInstance.isInvBagSizeFull(1)) {
                     PopupInfo info = PopupInfo.Create(this, "invSizeFull", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 62) + "\n" + TextResLang.get(GameConfig.TextResGroupEnum.Popup, 93), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL);
                     GUIPopupStateHandler.Instance.addPopup(info);
                  } else {
                     OfflineManager.Instance.addLevelGift(listItemIndex);
                  }
               }
            }
         }
         return true;
      }

      return false;
   }
   
   public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
      string groupName = componentGroup._groupName;
      string componentName = component._name;
      Rect rect = component._rect;
      
      if (groupName == "giftLevelScroll") {
         // All rows share one layout, and each component is shifted by the row index times the
         // per-item delta. With a delta of 80, row 2 moves down 160.
         rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
         rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
         if (componentName == "bgBar") {
            GUI.DrawTexture(rect, component._texture2DList[0]);
         } else if (componentName == "txt") {
            GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 18) + " " + _levelGiftObjList[listItemIndex].level, GUIMain._middleLeftLabel);
         } else if (componentName == "icon") {
            // Draws five slots spaced 1.35 component widths apart, each with the common background
            // first. With an empty gift list, only the first background is drawn before the loop
            // stops.
            for (int i = 0; i < 5; i++) {
               GUI.DrawTexture(rect, component._texture2DList[0]); //common bg
               if (_levelGiftObjList.Count == 0) {break;}
               //icon
               GUI.BeginGroup(rect);
               Rect r = rect;
               r.x = 2;
               r.y = 2;
               r.width = 62;
               r.height = 62;
               // The index i runs to 4, so each row needs at least five GiftList entries.
               GUIGiftStateHandler.ListItemCharSupporterResourceInfo giftResourceInfo = _levelGiftObjList[listItemIndex].GiftList[i];
               // An invisible button over the icon opens the card popup, but only for character or
               // supporter rewards.
               if (GUIMain.Instance.drawDummyButton(r)) {
                  if (giftResourceInfo._itemCharSupporterInfo != null) {
                     GUIPopupCardStateHandler.Instance.display(giftResourceInfo._itemCharSupporterInfo, false);
                  }
               }
               if (giftResourceInfo._itemCharSupporterInfo != null) {
                  GUI.DrawTexture(r, giftResourceInfo._itemCharSupporterInfo.getDisplayIcon());
                  Rect r2 = r;
                  if (giftResourceInfo._itemCharSupporterInfo.canDisplayQuality()) {
                     r2.x = 0;
                     r2.y = 47;
                     r2.width = 27;
                     r2.height = 24;
                     // Draws quality+1 stars 11 pixels apart, so quality 2 gives three stars at x
                     // 0, 11 and 22.
                     for (int starIndex = 0; starIndex <= giftResourceInfo._itemCharSupporterInfo.getQuality(); starIndex++) {
                        r2.x = starIndex * 11;
                        GUI.DrawTexture(r2, component._texture2DList[6]);
                     }
                  }
                  
                  if (giftResourceInfo._itemCharSupporterInfo.canDisplayRare()) {
                     r2.x = 25;
                     r2.y = 0;
                     r2.width = 48;
                     r2.height = 28;
                     int type = giftResourceInfo._itemCharSupporterInfo.getRare();
                     // The rare badge texture is picked by offset from index 7, so rare 0 uses
                     // texture 7 and rare 2 uses texture 9.
                     GUI.DrawTexture(r2, component._texture2DList[7 + type]);
                  }
               } else if (giftResourceInfo._cash > 0) {
                  r.x = 22;
                  r.y = 14;
                  r.width = 24;
                  r.height = 24;
                  GUI.DrawTexture(r, component._texture2DList[3]);
               } else if (giftResourceInfo._fame > 0) {
                  r.x = 8;
                  r.y = 11;
                  r.width = 52;
                  r.height = 30;
                  GUI.DrawTexture(r, component._texture2DList[5]);
               } else if (giftResourceInfo._goldcoin > 0) {
                  r.x = 19;
                  r.y = 15;
                  r.width = 31;
                  r.height = 22;
                  GUI.DrawTexture(r, component._texture2DList[2]);
               } else if (giftResourceInfo._exp > 0) {
                  r.x = 8;
                  r.y = 11;
                  r.width = 52;
                  r.height = 35;
                  GUI.DrawTexture(r, component._texture2DList[4]);
               }
               
               // The quantity label is drawn only for quantities above 1.
               if (giftResourceInfo._qty > 1) {
                  r.x = 0;
                  r.y = 44;
                  r.width = 65;
                  r.height = 26;
                  _guiTextureFont.drawString(r, giftResourceInfo._qty.ToString(), 1, 1, TextAnchor.MiddleCenter);
               }

               GUI.EndGroup();
               
               rect.x += component._rect.width * 1.35f;
            }
         } else if (componentName == "btn") {
            // Unclaimed rows draw an active button when the level is reached and a greyed one
            // otherwise, and a click on either is passed to GUIMain.onButtonPressed. Claimed rows
            // draw only a texture.
            if (Inventory.mainInstance.levelGiftCount[listItemIndex] == '0') {
               GUIStyle style = GUIMain.Instance.getGUIStyle();
               if (Inventory.mainInstance.kingLevel >= _levelGiftObjList[listItemIndex].level) {  //available
                  style.normal.background = component._texture2DList[0];
                  style.active.background = component._texture2DList[1];
               } else {
                  style.normal.background = component._texture2DList[2];
                  style.active.background = component._texture2DList[2];
               }
               if (GUI.Button(rect, string.Empty, style)) {
                  GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
               }
            } else {
               GUI.DrawTexture(rect, component._texture2DList[3]);
            }
         }

         return true;
      }
      return false;
   }
   
   /// <summary>
   /// Only OK on the full-bag popup acts: it switches to GUIShangChengStateHandler with the string
   /// parameter chargeEnergy. Every popup id is reported as handled.
   /// </summary>
   public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType) {
      if (popupId == "invSizeFull") {
         if (buttonType == PopupButtonType.OK) {
            GUIStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(base.gameObject);
            if (stateHandler != null) {
               EnterStateStringParam param = new EnterStateStringParam();
               param._stringParam = "chargeEnergy";
               GUIMainEventHandler.Instance.updateState(stateHandler, param);
            }
         }
         return true;
      } else {
         return true;
      }
   }
   
   /// <summary>
   /// The ContextMenu attribute lets this run from the Unity editor. Both lists are cleared before
   /// the loader fills the one passed to it, so repeated loads do not duplicate rows.
   /// </summary>
   [ContextMenu("Test_LoadGiftList")]
   public void loadGiftListResult() {
      _levelGiftObjList.Clear();
      _giftList.Clear();
      OfflineManager.Instance.ResourceLoader.loadResourceLevelGift(_levelGiftObjList);
   }
}
