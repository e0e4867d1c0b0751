using System;

// A versus opponent's character as the server reports it.
[Serializable]
public class SoldierAttrib
{
	public int spMax;
	public int phyAtkLow;
	public int phyAtkHigh;
	public int phyDef;
	public int critical;
	public int orderSpeed;
}
