public class GUIPopupEggListTeamStateHandler : GUIStateHandler {}
