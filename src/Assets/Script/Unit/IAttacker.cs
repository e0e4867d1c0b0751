/// <summary>
/// Damage dealer contract: its side plus callbacks after damage and kills.
/// </summary>
public interface IAttacker {
	int SideId { get; }
	void onMakeDamage(IAttacked target, int damage);
	void onKill(IAttacked target);
}
