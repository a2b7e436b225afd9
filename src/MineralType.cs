/// <summary>
/// Mineral kinds from None at 0 through Diamond at 15; the values index MineralSprites.
/// </summary>
public enum MineralType
{
    None = 0,
    Flint,
    Copper,
    Coal,
    Iron,
    Aluminum,
    Tin,
    Gold,
    Lead,
    Topaz,
    Silver,
    Ruby,
    Amethyst,
    Emerald,
    Uranium,
    Diamond
}
