/// <summary>
/// A GUI state whose visible component group is named "360Friend"; it adds no behaviour.
/// </summary>
public class GUI360FriendStateHandler : GUIStateHandler
{
	public override string getName()
	{
		return "360Friend";
	}
}
