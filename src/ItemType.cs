/// <summary>
/// Item kinds a player can hold. Each mineral item reuses its MineralType number, so casting
/// between the two enums keeps the same kind. Ladder sits apart at 32, and LASTITEM follows at 33.
/// </summary>
public enum ItemType
{
    None = 0,
    Flint = (int)MineralType.Flint,
    Copper = (int)MineralType.Copper,
    Coal = (int)MineralType.Coal,
    Iron = (int)MineralType.Iron,
    Aluminum = (int)MineralType.Aluminum,
    Tin = (int)MineralType.Tin,
    Gold = (int)MineralType.Gold,
    Lead = (int)MineralType.Lead,
    Topaz = (int)MineralType.Topaz,
    Silver = (int)MineralType.Silver,
    Ruby = (int)MineralType.Ruby,
    Amethyst = (int)MineralType.Amethyst,
    Emerald = (int)MineralType.Emerald,
    Uranium = (int)MineralType.Uranium,
    Diamond = (int)MineralType.Diamond,

    Ladder = 32,

    LASTITEM
}
