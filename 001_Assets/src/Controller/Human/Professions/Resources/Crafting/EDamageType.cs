/// <summary>
/// Kinds of damage: slashing, crushing and fire, one member each.
/// </summary>
public enum EDamageType {
	SLASHING,
	CRUSHING,
	FIRE
}
