public class GUIQiangFaStateHandler : GUIStateHandler
{
	public override string getName()
	{
		return "QiangFa";
	}
}
