/// <summary>
/// Two enums of menu categories, each starting with NONE, which takes the default value zero.
/// </summary>
public enum eObjectsMenu {
    NONE,
    WORKSHOPS,
    DOORS,
    FURNITURE,
    MILITARY,
    SIEGECRAFT,
    LIGHTING,
    DECOR,
    STORAGE
}

public enum eStorageMenu {
    NONE, 
    FOOD,
    WOOD,
    MASONRY,
    METAL,
    WHEAT,
    TOOL,
    WEAPON,
    ARMOR,
    TREASURE,
    MISC
}
