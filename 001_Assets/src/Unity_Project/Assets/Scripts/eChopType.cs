/// <summary>
/// Two chop kinds, MATURE = 0 and CLEARCUT = 1, in declaration order.
/// </summary>
public enum eChopType {
    MATURE,
    CLEARCUT
}
