/// <summary>
/// Weapon kinds: sword, polearm, bow and arrow, one member each.
/// </summary>
public enum EWeaponType {
	SWORD,
	POLEARM,
	BOW,
	ARROW
}
