using System;
using UnityEngine;

// A texture kept as its Resources path and loaded when first asked for.
[Serializable]
public class ResourcesLoadedInlineTexture2D
{
	public string assetPath;
	[NonSerialized]
	Texture2D _loaded;

	public string assetName
	{
		// With no slash, LastIndexOf gives -1, so the whole path is used.
		get { return string.IsNullOrEmpty(assetPath) ? string.Empty : assetPath.Substring(assetPath.LastIndexOf('/') + 1); }
	}

	public Texture2D getResLoaded()
	{
		// A failed load leaves _loaded null, so the next call tries Resources.Load again.
		if (_loaded == null && !string.IsNullOrEmpty(assetPath))
			_loaded = Resources.Load(assetPath) as Texture2D;
		return _loaded;
	}
}
