/*
 * display stores the key, the list and the callback and restores the last choice saved for that
 * key. A sort button sorts a copy, saves its name under the key, closes the popup and calls the
 * callback. btnClose only closes. The saved choices live on this instance.
 */
using System.Collections.Generic;

// Sort choices for a list in the non-freezable group "PopupSort": by rare, high first or low first.
// The last choice is kept per list key and shown selected.
public class GUIPopupSortStateHandler : GUIStateHandler
{
	public enum FilterMethod
	{
		/// <summary>
		/// display takes a filterMethod but does not read it.
		/// </summary>
		CANG_KU_JIANG_FU,
	}

	public delegate void SortDelegate(List<ItemCharSupporterInfo> sortedList);

	static GUIPopupSortStateHandler _instance;

	Dictionary<int, string> _lastChoice = new Dictionary<int, string>();
	int _key;
	List<ItemCharSupporterInfo> _list;
	SortDelegate _sortDelegate;

	public static GUIPopupSortStateHandler Instance
	{
		get { return _instance; }
	}

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public void display(FilterMethod filterMethod, int key, List<ItemCharSupporterInfo> list, SortDelegate sortDelegate)
	{
		_key = key;
		_list = list;
		_sortDelegate = sortDelegate;
		GUIMain.GUIComponentGroup group = GUIPopupStateHandler.getPopupGroup("PopupSort", 0);
		string choice;
		// The selection is cleared first, so a key with no saved choice shows nothing selected.
		group._selectedComponentIndex = -1;
		if (_lastChoice.TryGetValue(key, out choice))
		{
			GUIMain.Instance.selectGUIComponent(group, choice);
		}
		GUIMain.Instance.setNonFreezableComponentGroup("PopupSort");
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName != "popupSort" || _list == null)
		{
			return false;
		}
		IComparer<ItemCharSupporterInfo> comparer = null;
		if (component._name == "btnRareDesc")
		{
			comparer = new ItemCharSupporterInfo.RareDecendingComparer();
		}
		else if (component._name == "btnRareAsc")
		{
			comparer = new ItemCharSupporterInfo.RareAscendingComparer();
		}
		else if (component._name != "btnClose")
		{
			// Any other button in the group is consumed, and the popup stays open.
			return true;
		}
		GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
		if (comparer != null)
		{
			// A copy is sorted, so the caller's list keeps its order.
			List<ItemCharSupporterInfo> sortedList = new List<ItemCharSupporterInfo>(_list);
			ItemCharSupporterInfo.Sort(sortedList, comparer);
			_lastChoice[_key] = component._name;
			_sortDelegate(sortedList);
		}
		// With _list null, later presses return false until display is called again.
		_list = null;
		return true;
	}
}
