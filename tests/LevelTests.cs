/*
 * Checks the level generator directly. Columns outside 12 to 51 are stone and the sky is blank.
 * Column 32 is open through the grass and dirt rows, and a stone cap lies under it. Minerals start
 * at row 1, and boulders never sit near the top or on a mineral.
 */
using System.Linq;
using Xunit;

public class LevelTests
{
    [Fact]
    public void GenerateFollowsTheLevelRules()
    {
        Level level = new Level();
        level.Generate(64, 200);

        Assert.Equal(200, level.MaxLevel);
        for (int y = -3; y < 200; y++)
        {
            for (int x = 0; x < 64; x++)
            {
                TileType t = level.GetTileTypeAt(x, y);
                if (x < 12 || x > 51) Assert.Equal(TileType.Stone, t);
                else if (y < 0) Assert.Equal(TileType.Blank, t);
                else if (y == 0) Assert.Equal(x == 32 ? TileType.Blank : TileType.Grass, t);
                else if (y == 1) Assert.Equal(x == 32 ? TileType.Blank : TileType.Dirt, t);
                else if (y == 2 && x >= 31 && x <= 33) Assert.Equal(TileType.Stone, t);
                else Assert.Contains(t, new[] { TileType.Dirt, TileType.Blank });
                MineralType m = level.GetMineralTypeAt(x, y);
                Assert.True(m == MineralType.None || (y >= 1 && m <= MineralType.Emerald), $"{m} at {x},{y}");
                Assert.False(level.BoulderAt(x, y) && (y < 5 || m != MineralType.None), $"boulder at {x},{y}");
            }
        }
        Assert.True(Enumerable.Range(5, 195).Sum(y => Enumerable.Range(12, 40).Count(x => level.BoulderAt(x, y))) > 300);

        int added = 0;
        // 195 leaves 200 rows; 196 adds rows 200 to 249, counting at least 50 × 64 = 3,200 new
        // cells.
        level.CheckGenerate(195, (x, y) => added++);
        Assert.Equal(200, level.MaxLevel);
        level.CheckGenerate(196, (x, y) => added++);
        Assert.Equal(250, level.MaxLevel);
        Assert.True(level.DepthExists(249) && !level.DepthExists(250));
        Assert.True(added >= 50 * 64);
    }
}
