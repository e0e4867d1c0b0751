/// <summary>
/// Its only member is the character equipment slot count, five.
/// </summary>
public enum EquipmentIndexEnum
{
	EQUIPMENT_COUNT = 5,
}
