/// <summary>
/// A GUI state whose visible component group is named "XiaoXi"; it adds no behaviour.
/// </summary>
public class GUIXiaoXiStateHandler : GUIStateHandler
{
	public override string getName()
	{
		return "XiaoXi";
	}
}
