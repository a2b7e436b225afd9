/*
 * Stores and generates the mine as rows keyed by depth, each row a width-long array of packed tile
 * bytes, with matching per-row arrays of crack counts and boulder flags. Generate builds three sky
 * rows, a grass surface and the first underground rows, then carves crags and scatters boulders in
 * 50-row passes. CheckGenerate appends 50 more rows whenever the player nears the bottom. Generate
 * gives rows 0–4 no boulder array and gives row 0 and the sky no crack array, so lookups on those
 * rows return defaults.
 */
using UnityEngine;
using System.Collections.Generic;

public class Level
{
    // Backing dictionary
    Dictionary<int, byte[]> levelData = new Dictionary<int, byte[]>();
    Dictionary<int, byte[]> crackData = new Dictionary<int, byte[]>();
    Dictionary<int, bool[]> boulderData = new Dictionary<int, bool[]>();

    int mapWidth;

    int numGeneratedLevels;
    /// <summary>
    /// Counts rows from depth 0 down; the three sky rows are not included.
    /// </summary>
    public int MaxLevel { get { return numGeneratedLevels; } }

    public int Width { get { return mapWidth; } }

    const int mineralBandSize = 10;
    const int minMineralChance = 4;
    const int maxMineralChance = 9;
    const int levelForMinChance = 20;
    const int minCragHeight = 3;
    const int maxCragHeight = 10;
    /// <summary>
    /// Columns 0–11 and the last 12 columns are solid stone; on a 64-wide map the diggable columns
    /// are 12–51.
    /// </summary>
    const int margin = 12;

    const float boulderPercent = 0.05f;

    public byte GetTile(TileType type, MineralType mineral)
    {
        // The type is shifted into bits 5–7 and the mineral fills bits 0–4, so up to 8 tile types
        // and 32 mineral values fit.
        return (byte)(((int)type << 5) | ((int)mineral));
    }

    public void CheckGenerate(int playerLevel, CallbackCheck callback, CallbackBoulder boulderCallback = null)
    {
        // Generation starts once the player is within 5 rows of the end: with 200 rows made,
        // reaching depth 196 creates rows 200–249.
        if (playerLevel > numGeneratedLevels - 5)
        {
            for (int i = numGeneratedLevels; i < numGeneratedLevels + 50; i++)
            {
                byte[] level = new byte[mapWidth];
                byte[] cracks = new byte[mapWidth];
                bool[] boulders = new bool[mapWidth];
                levelData[i] = level;
                crackData[i] = cracks;
                boulderData[i] = boulders;
                for (int x = 0; x < mapWidth; x++)
                {
                    if (x < margin || x > mapWidth - 1 - margin)
                    {
                        level[x] = GetTile(TileType.Stone, MineralType.None);
                    }
                    else
                    {
                        level[x] = GetTile(TileType.Dirt, ChooseMineralType(i));
                    }
                    cracks[x] = 0;
                    // Reports every new cell so listeners can draw it.
                    callback(x, i);
                }

            }
            GenerateCrags(numGeneratedLevels, numGeneratedLevels + 50, callback);
            GenerateBoulders(numGeneratedLevels, numGeneratedLevels + 50, boulderCallback);

            numGeneratedLevels += 50;
        }
    }

    void GenerateBoulders(int minDepth, int maxDepth, CallbackBoulder callback = null)
    {
        // Boulders are never placed above row 5, which matches the rows Generate gives boulder
        // arrays.
        if (minDepth < 5)
        {
            minDepth = 5;
        }
        // The 24 is the two margins, so the count is 5% of the playable cells; 45 rows × 40
        // columns starting from depth 5 give 90 boulders.
        int numBoulders = (int)((maxDepth - minDepth) * (mapWidth - 24) * boulderPercent);
        for (int i = 0; i < numBoulders; i++)
        {
            int x = UnityEngine.Random.Range(margin, mapWidth - margin);
            int y = UnityEngine.Random.Range(minDepth, maxDepth);
            // Picks a new position until it finds a cell with no mineral, so a boulder never
            // covers one.
            while (GetMineralTypeAt(x, y) != MineralType.None)
            {
                x = UnityEngine.Random.Range(margin, mapWidth - margin);
                y = UnityEngine.Random.Range(minDepth, maxDepth);
            }
            boulderData[y][x] = true;

            if (callback != null)
                callback(x, y);
        }
    }

    void GenerateCrags(int minDepth, int maxDepth, CallbackCheck callback = null)
    {
        if (minDepth < 3)
        {
            minDepth = 3;
        }
        // Integer Random.Range excludes its upper bound, so this gives 0–4 crags, each 3–9 tall.
        int numCrags = UnityEngine.Random.Range(0, 5);
        for (int i = 0; i < numCrags; i++)
        {
            int cragX = UnityEngine.Random.Range(margin, mapWidth - margin);
            int height = UnityEngine.Random.Range(minCragHeight, maxCragHeight);
            int top = UnityEngine.Random.Range(minDepth, maxDepth - height);
            int bottom = top + height;
            if (bottom >= maxDepth)
            {
                bottom = maxDepth;
            }
            // The bound is inclusive, so a crag of height 3 starting at row 10 clears rows 10–13
            // in one column.
            for (int j = top; j <= bottom; j++)
            {
                if (levelData.ContainsKey(j))
                {
                    levelData[j][cragX] = GetTile(TileType.Blank, MineralType.None);
                    if (callback != null)
                        callback(cragX, j);
                }
            }
        }
    }

    MineralType ChooseMineralType(int depth)
    {
        float maxMinChanceDif = maxMineralChance - minMineralChance;
        // The percentage falls linearly from 9 at depth 0 to 4 at depth 20 and stays there; depth
        // 10 gives 6.5.
        float levelDelta = 1f - Mathf.Clamp01(depth / (float)levelForMinChance);
        float mineralChance = minMineralChance + (maxMinChanceDif * levelDelta);

        if (depth == 0 || UnityEngine.Random.Range(0f, 100f) > mineralChance)
        {
            return MineralType.None;
        }

        int tier = Mathf.Clamp(depth / mineralBandSize, 0, (int)MineralType.Emerald - 1);

        float randomValue = UnityEngine.Random.Range(0f, 1f);
        // Squaring and then inverting pushes the value toward 1, so results lean to the higher end
        // of the tier range.
        randomValue = randomValue * randomValue;
        randomValue = 1 - randomValue;
        // This gives a value from 1 to tier + 1: at depth 35 the tier is 3, and r = 0.5 yields
        // round(0.75 × 3) + 1 = 3. Below depth 10 the tier is 0, so the value is always 1.
        int mineralValue = (int)System.Math.Round((randomValue * tier)) + 1;

        return (MineralType)(mineralValue);
    }

    public bool DepthExists(int Depth)
    {
        return levelData.ContainsKey(Depth);
    }

    public bool PlaceLadder(int x, int y)
    {
        if (GetTileTypeAt(x, y) != TileType.Blank)
        {
            return false;
        }

        SetTileTypeAt(x, y, TileType.Ladder);

        return true;
    }

    public bool BoulderAt(int x, int y)
    {
        if (!boulderData.ContainsKey(y))
        {
            return false;
        }
        // Rows without a boulder array, such as the sky, report no boulder.
        return boulderData[y][x];
    }

    /// <summary>
    /// Increments crack level for this block
    /// </summary>
    /// <param name="x">X coordinate</param>
    /// <param name="y">Y coordinate</param>
    public bool CrackBlock(int x, int y)
    {
        crackData[y][x]++;
        // The sixth hit on a block returns true.
        return (crackData[y][x] > 5);
    }

    public int GetCrackLevelAt(int x, int y)
    {
        if (!crackData.ContainsKey(y))
        {
            // Rows without crack data, including the surface and sky, report 10.
            return 10;
        }
        return crackData[y][x];
    }

    public void SetTileType(ref byte tile, TileType type)
    {
        // Keeps the mineral bits (mask 0x1F) and replaces the top three bits.
        tile = (byte)((tile & 0x1F) | ((byte)type << 5));
    }

    public TileType GetTileType(byte tile)
    {
        return (TileType)(tile >> 5);
    }

    public void SetMineralType(ref byte tile, MineralType type)
    {
        // Keeps the type bits (mask 0xE0) and replaces the low five bits.
        tile = (byte)((tile & 0xE0) | ((byte)type));
    }

    public MineralType GetMineralTypeAt(int x, int y)
    {
        // Unlike GetTileTypeAt, this does no row check, so y must be a generated row.
        return GetMineralType(levelData[y][x]);
    }

    internal void SetTileTypeAt(int x, int y, TileType type)
    {
        SetTileType(ref levelData[y][x], type);
    }

    internal void SetMineralTypeAt(int x, int y, MineralType type)
    {
        SetMineralType(ref levelData[y][x], type);
    }

    public TileType GetTileTypeAt(int x, int y)
    {
        if (!levelData.ContainsKey(y))
        {
            // Missing rows read as open space.
            return TileType.Blank;
        }
        return GetTileType(levelData[y][x]);
    }

    public MineralType GetMineralType(byte tile)
    {
        return (MineralType)(tile & 31);
    }

    public delegate void CallbackBoulder(int x, int y);

    public void MoveBoulder(int startX, int startY, int endX, int endY)
    {
        boulderData[startY][startX] = false;
        boulderData[endY][endX] = true;
    }

    public delegate void CallbackCheck(int x, int y);

    public void Generate(int width, int numLevels, CallbackBoulder boulderCallback = null)
    {
        levelData.Clear();

        mapWidth = width;

        // Generate Negative levels (sky)

        for (int y = -3; y < 0; y++)
        {
            byte[] level = new byte[mapWidth];
            for (int x = 0; x < mapWidth; x++)
            {
                // Add margins
                if (x < margin || x > mapWidth - 1 - margin)
                {
                    level[x] = GetTile(TileType.Stone, MineralType.None);
                }
                else
                {
                    level[x] = GetTile(TileType.Blank, MineralType.None);
                }
            }
            levelData[y] = level;
        }

        // Generate positive levels
        
        for (int i=0;i<numLevels;i++)
        {
            byte[] level = new byte[mapWidth];
            for (int x = 0; x < mapWidth; x++)
            {
                if (i == 0)
                {
                    if (x < margin || x > mapWidth - 1 - margin)
                    {
                        level[x] = GetTile(TileType.Stone, MineralType.None);
                    }
                    else
                    {
                        level[x] = GetTile(TileType.Grass, MineralType.None);
                    }
                }
                else
                {
                    // Add margins
                    if (x < margin || x > mapWidth - 1 - margin)
                    {
                        level[x] = GetTile(TileType.Stone, MineralType.None);
                    }
                    else
                    {
                        level[x] = GetTile(TileType.Dirt, ChooseMineralType(i));
                    }
                }
                
            }

            // Level 1 has an opening
            if (i == 1)
            {
                // Together with the blank centre tile on row 0, this forms the first shaft at
                // column width / 2.
                level[mapWidth / 2] = GetTile(TileType.Blank, MineralType.None);
            }

            // Level 2 has a huge boulder
            if (i == 2)
            {
                level[(mapWidth / 2) - 1] = GetTile(TileType.Stone, MineralType.None);
                level[(mapWidth / 2) + 0] = GetTile(TileType.Stone, MineralType.None);
                level[(mapWidth / 2) + 1] = GetTile(TileType.Stone, MineralType.None);
            }

            // Level 0 is special
            if (i == 0)
            {
                level[mapWidth / 2] = GetTile(TileType.Blank, MineralType.None);
            }
            else
            {
                byte[] cracks = new byte[mapWidth];
                for (int x = 0; x < mapWidth; x++)
                {
                    cracks[x] = 0;
                }
                crackData[i] = cracks;
            }

            if (i > 4)
            {
                bool[] boulders = new bool[mapWidth];
                boulderData[i] = boulders;
            }

            levelData[i] = level;
        }

        // Do generation passes

            int numPasses = numLevels / 50;
            // Each 50-row pass gets its own crags and boulders, so 200 rows give four passes;
            // crags carved here raise no callback.
            for (int currentPass = 0; currentPass < numPasses; currentPass++)
            {
                GenerateCrags(50 * currentPass, 50 * (currentPass + 1));
                GenerateBoulders(50 * currentPass, 50 * (currentPass + 1), boulderCallback);
            }

        numGeneratedLevels = numLevels;
    }
}
