using System.Collections;

// Something that keeps asset paths and loads the assets, counted, before it is used.
public interface IStoreAssetPath
{
	IEnumerator loadRes();
	/// <summary>
	/// Each successful loadRes or addLoadResRefCount is matched by one freeRes, as UnitPreviewer
	/// does.
	/// </summary>
	void freeRes();
	void addLoadResRefCount();
	bool isLoadResSuccess();
	bool isLoadResFinish();
	bool isLoadResInProgress();
}
