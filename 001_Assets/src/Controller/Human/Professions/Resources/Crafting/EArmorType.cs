/// <summary>
/// Kinds of armor: helmet, chest piece, boots and shield, one member each.
/// </summary>
public enum EArmorType {
	HELMET,
	CHEST,
	BOOTS,
	SHIELD
}
