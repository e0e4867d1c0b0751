// An ItemCharSupporterInfo with how many of it a box gives.
public class QtyItemCharSupporterInfo : ItemCharSupporterInfo
{
	public int _qty;
}
