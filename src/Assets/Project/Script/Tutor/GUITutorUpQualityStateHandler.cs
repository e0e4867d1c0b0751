/// <summary>
/// A tutorial handler that adds nothing to the base state and sub-step machinery.
/// </summary>
public class GUITutorUpQualityStateHandler : GUITutorBaseHandler {}
