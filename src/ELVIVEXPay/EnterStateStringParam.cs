// LanriLio (not a GUIStateHandler) names the string parameter without the GUIStateHandler qualifier.
public class EnterStateStringParam : GUIStateHandler.EnterStateStringParam {}
