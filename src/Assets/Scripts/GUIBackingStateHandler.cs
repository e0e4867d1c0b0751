/// <summary>
/// A GUI state handler that only reports its name, "Backing".
/// </summary>
public class GUIBackingStateHandler : GUIStateHandler
{
	public override string getName()
	{
		return "Backing";
	}
}
