/// <summary>
/// Ten design kinds, numbered 0 (BUILD) to 9 (PATROL) in declaration order.
/// </summary>
public enum eDesignType {
    BUILD,
    MINE,
    ROAD,
    CHOP,
    FARM,
    HALL,
    LIVESTOCK,
    STRUCTURE,
    GUARD,
    PATROL
}
