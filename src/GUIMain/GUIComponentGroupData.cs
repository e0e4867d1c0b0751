/*
 * Holds GUI component group definitions and offers an editor context menu command that sets each
 * component's rect size to its first texture's pixel size.
 */
using UnityEngine;

public class GUIComponentGroupData : MonoBehaviour {
	public GUIMain.GUIComponentGroup[] _componentGroupdList;
	[ContextMenu("autoFillTextureSize")]
	void autoFillTextureSize() {
		for (int i=0,icnt=_componentGroupdList.Length; i<icnt; ++i) {
			GUIMain.GUIComponentGroup componentGroup=_componentGroupdList[i];
			for (int j=0,jcnt=componentGroup._guiComponentList.Length; j<jcnt; ++j) {
				GUIMain.GUIComponent component=componentGroup._guiComponentList[j];
				if (component._type==GUIMain.GUIComponent.ComponentType.SCALABLE_TEXTURE
					|| component._type==GUIMain.GUIComponent.ComponentType.STRETCH_TEXTURE) {
					// Scalable and stretch textures keep their authored rect size; others need a
					// non-null first texture, e.g. a 64x32 texture gives a 64 by 32 rect.
					continue;
				}
				if (component._texture2DList.Length>0 && component._texture2DList[0]!=null) {
					component._rect.width=component._texture2DList[0].width;
					component._rect.height=component._texture2DList[0].height;
				}
			}
		}
	}
	[UnityEngine.ContextMenu("ExGuicomponentgrouplist")]
	public void  ExGuicomponentgrouplist (){

	}
}
