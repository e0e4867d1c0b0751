/// <summary>
/// A GUI state whose visible component group is named "Ally"; it adds no behaviour.
/// </summary>
public class GUIAllyStateHandler : GUIStateHandler
{
	public override string getName()
	{
		return "Ally";
	}
}
