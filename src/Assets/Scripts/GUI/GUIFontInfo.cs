using System;
using UnityEngine;
//-----------------------------------------------------------------------------

/// <summary>
/// 字体定义信息
/// </summary>
[Serializable]
public class GUIFontInfo{
	/// <summary>
	/// 字体名称
	/// </summary>
	public string _fontName;
	/// <summary>
	/// 字体变量类型
	/// </summary>
	public GuiTextureFont _font;
}
//-----------------------------------------------------------------------------
