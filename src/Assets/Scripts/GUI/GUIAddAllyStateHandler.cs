/// <summary>
/// A state handler whose only behaviour is naming itself AddAlly.
/// </summary>
public class GUIAddAllyStateHandler : GUIStateHandler
{
	public override string getName()
	{
		return "AddAlly";
	}
}
