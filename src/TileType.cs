/// <summary>
/// Tile kinds from Blank at 0 to Dirt at 5; each value indexes TileSprites.
/// </summary>
public enum TileType
{
    Blank = 0,
    Boulder,
    Stone,
    Grass,
    Ladder,
    Dirt
}
