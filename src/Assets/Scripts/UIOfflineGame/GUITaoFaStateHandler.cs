/// <summary>
/// A GUI state whose visible component group is named "TaoFa"; it adds no behaviour.
/// </summary>
public class GUITaoFaStateHandler : GUIStateHandler
{
	public override string getName()
	{
		return "TaoFa";
	}
}
