/// <summary>
/// Hand a tool is held in; right is the only member.
/// </summary>
public enum EToolHand {
	RIGHT
}
