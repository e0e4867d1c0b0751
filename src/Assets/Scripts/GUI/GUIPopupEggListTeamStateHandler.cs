/// <summary>
/// A state handler that adds nothing to GUIStateHandler.
/// </summary>
public class GUIPopupEggListTeamStateHandler : GUIStateHandler {}
