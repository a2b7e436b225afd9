/*
 * Keeps scene objects for tiles, minerals, cracks and boulders in step with the level data held by
 * LevelManager. In Awake the single instance registers three callbacks on LevelManager. Each
 * callback takes grid coordinates, creates that cell's object on first use and stores it in a
 * dictionary for its kind. It then reads the current tile, mineral, crack level or boulder from
 * LevelManager.Instance and sets the sprite, material and collider. Grid y grows downward, so
 * objects are placed at world (x, -y).
 */
using System.Collections.Generic;
using UnityEngine;

public class TileManager : MonoBehaviour
{
    public GameObject tileHolder;
    public GameObject mineralHolder;
    public GameObject crackHolder;
    public GameObject boulderHolder;

    public GameObject tilePrefab;
    public GameObject mineralPrefab;
    public GameObject crackPrefab;
    public GameObject boulderPrefab;

    public Material litSprite;
    public Material unlitSprite;

    /// <summary>
    /// Maps grid coordinates, not world positions, to scene objects; the change callbacks fill
    /// these lazily.
    /// </summary>
    private Dictionary<Vector2, GameObject> tileGOs = new Dictionary<Vector2, GameObject>();
    private Dictionary<Vector2, GameObject> mineralGOs = new Dictionary<Vector2, GameObject>();
    private Dictionary<Vector2, GameObject> crackGOs = new Dictionary<Vector2, GameObject>();
    private Dictionary<Vector2, GameObject> boulderGOs = new Dictionary<Vector2, GameObject>();

    public List<Sprite> TileSprites;
    public List<Sprite> MineralSprites;
    public List<Sprite> BreakSprites;
    public Sprite BoulderSprite;

    private static TileManager _instance;
    public static TileManager Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        // A second copy destroys itself and returns before it can overwrite the singleton or the
        // LevelManager callbacks.
        if (_instance != null)
        {
            Destroy(gameObject);
            enabled = false;
            return;
        }

        _instance = this;

        // Plain assignment replaces any handlers set earlier instead of adding to them.
        LevelManager.OnTileChanged = TileChanged;
        LevelManager.OnCrackChanged = CrackChanged;
        LevelManager.OnBoulderChanged = BoulderChanged;
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    private void Start()
    {
    }

    private void TileChanged(int x, int y)
    {
        Vector2 loc = new Vector2(x, y);

        if (!tileGOs.ContainsKey(loc))
        {
            GameObject go = Instantiate(tilePrefab, tileHolder.transform);

            go.transform.position = new Vector2(loc.x, -loc.y);
            tileGOs[loc] = go;
        }

        GameObject tile = tileGOs[loc];
        SpriteRenderer sprite = tile.GetComponent<SpriteRenderer>();

        TileType type = LevelManager.Instance.GetTileTypeAt(x, y);
        // Rows with y of 0 or less get unlitSprite, and every deeper row gets litSprite.
        if (y <= 0)
        {
            sprite.material = unlitSprite;
        }
        else
        {
            sprite.material = litSprite;
        }

        if (type == TileType.Dirt)
        {
            // Dirt changes sprite every 50 rows. At y 120 the index is Dirt (5) + 120/50 (2) = 7.
            // The clamp keeps it between Dirt and the last sprite, so negative rows use Dirt and
            // very deep rows reuse the final sprite.
            sprite.sprite = TileSprites[Mathf.Clamp((int)type + (y / 50), (int)TileType.Dirt, TileSprites.Count - 1)];
        }
        else
        {
            sprite.sprite = TileSprites[(int)type];
        }

        // Blank cells with negative y show no sprite at all; blank cells at y 0 or more keep
        // sprite 0.
        if (type == TileType.Blank && y < 0) sprite.sprite = null;

        BoxCollider2D collider = tile.GetComponent<BoxCollider2D>();
        // Blank cells have no collider, and ladders become triggers, so they are detected without
        // blocking movement.
        if (type == TileType.Blank) collider.enabled = false;
        else collider.enabled = true;

        if (type == TileType.Ladder) collider.isTrigger = true;
        else collider.isTrigger = false;

        MineralType mtype = LevelManager.Instance.GetMineralTypeAt(x, y);
        // A mineral object exists only while the cell reports a mineral; otherwise any existing
        // one is unmapped and destroyed.
        if (mtype != MineralType.None)
        {
            if (!mineralGOs.ContainsKey(loc))
            {
                GameObject mineral = Instantiate(mineralPrefab, mineralHolder.transform);
                mineral.transform.position = new Vector2(loc.x, -loc.y);
                mineralGOs[loc] = mineral;
            }

            SpriteRenderer msprite = mineralGOs[loc].GetComponent<SpriteRenderer>();
            msprite.sprite = MineralSprites[(int)mtype];
        }
        else
        {
            if (mineralGOs.ContainsKey(loc))
            {
                GameObject mineral = mineralGOs[loc];
                mineralGOs.Remove(loc);

                Destroy(mineral);
            }
        }
    }

    private void CrackChanged(int x, int y)
    {
        Vector2 loc = new Vector2(x, y);
        int level = LevelManager.Instance.GetCrackLevelAt(x, y);

        // A level above 5 clears the crack: an existing object is destroyed and no new one is
        // made. Levels 0 to 5 index BreakSprites directly.
        if (crackGOs.ContainsKey(loc) && level > 5)
        {
            Destroy(crackGOs[loc]);
            crackGOs.Remove(loc);

            return;
        }

        if (level > 5)
        {
            return;
        }

        if (!crackGOs.ContainsKey(loc))
        {
            GameObject go = Instantiate(crackPrefab, crackHolder.transform);

            go.transform.position = new Vector2(loc.x, -loc.y);
            crackGOs[loc] = go;
        }

        SpriteRenderer sprite = crackGOs[loc].GetComponent<SpriteRenderer>();
        sprite.sprite = BreakSprites[level];
    }

    private void BoulderChanged(int x, int y)
    {
        Vector2 loc = new Vector2(x, y);

        if (!boulderGOs.ContainsKey(loc))
        {
            GameObject go = Instantiate(boulderPrefab, boulderHolder.transform);

            go.transform.position = new Vector2(loc.x, -loc.y);
            boulderGOs[loc] = go;
        }

        GameObject boulderGO = boulderGOs[loc];

        Boulder boulder = boulderGO.GetComponent<Boulder>();
        // Adds a Boulder component when the prefab lacks one, so that Position can be set.
        if(boulder == null)
        {
            boulder = boulderGO.AddComponent<Boulder>();
        }

        boulder.Position = loc;
        
        SpriteRenderer sprite = boulderGO.GetComponent<SpriteRenderer>();
        sprite.material = litSprite;
        sprite.sprite = BoulderSprite;
    }

    /// <summary>
    /// Moves the boulder object's dictionary entry from start to end and mirrors the move in
    /// LevelManager. It does not reposition the object. It does nothing when no boulder is mapped
    /// at start, and it replaces any entry already at end.
    /// </summary>
    public void MoveBoulder(Vector2 start, Vector2 end)
    {
        if (!boulderGOs.ContainsKey(start)) return;

        GameObject boulder = boulderGOs[start];

        boulderGOs.Remove(start);
        boulderGOs[end] = boulder;

        LevelManager.Instance.MoveBoulder((int)start.x, (int)start.y, (int)end.x, (int)end.y);
    }
}
