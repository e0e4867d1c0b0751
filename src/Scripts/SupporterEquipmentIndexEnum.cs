/// <summary>
/// The supporter equipment slot count, two, which sizes SupporterAttrib.equipment.
/// </summary>
public enum SupporterEquipmentIndexEnum
{
	EQUIPMENT_COUNT = 2,
}
