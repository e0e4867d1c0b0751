/// <summary>
/// Battle stats that UnitAttribCPN.CurAttrib rebuilds and caches.
/// </summary>
public class UnitBattleAttrib {
	public int hpMax;
	public int mpMax;
	public float phyAtk;
	public float phyDef;
	public float moveSpeed;
	public float atkSpeed;
}
