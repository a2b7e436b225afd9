/*
 * Owns the single Level, forwards tile, mineral and crack queries to it, and raises static change
 * events so other components can redraw cells. Start builds a 64-by-200 level and places the
 * player. CheckGenerate lets the level grow as the player descends, sending each new cell and
 * boulder through the same events. CrackBlock turns a dig into sounds, crack growth, mineral
 * pickup and finally a blank tile.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelManager : MonoBehaviour
{

    private static LevelManager _instance;

    public GameObject textPrefab;
    public Canvas textCanvas;

    public GameObject pauseMenu;

    public Level level;

    public delegate void TileChanged(int x, int y);
    public delegate void CrackLevelChanged(int x, int y);
    public delegate void BoulderChanged(int x, int y);
    

    public static LevelManager Instance
    {
        get
        {
            return _instance;
        }
    }


    
    public static TileChanged OnTileChanged;
    public static CrackLevelChanged OnCrackChanged;
    /// <summary>
    /// These are static, so subscribers added after GenerateLevel miss the initial broadcast.
    /// </summary>
    public static BoulderChanged OnBoulderChanged;

    // Use this for initialization
    void Awake()
    {
        if (_instance != null)
        {
            // A duplicate destroys its whole game object and is disabled, so its Start never
            // generates a second level.
            Destroy(this.gameObject);
            this.enabled = false;
            return;
        }
        _instance = this;
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    // Use this for initialization
    void Start()
    {
        GenerateLevel();
        {
            // Put player in starting location
            PlayerController.Instance.gameObject.transform.position = new Vector2(31, 1);
        }
    }

    public bool DepthExists(int Depth)
    {
        return level.DepthExists(Depth);
    }

    public void CheckGenerate(int playerLevel)
    {
        level.CheckGenerate(playerLevel, this.DoCallback, this.DoBoulderCallback);
    }

    public void GenerateLevel()
    {
        level = new Level();
        // A width of 64 and 200 rows, which Generate processes as four 50-row passes.
        level.Generate(64, 200);

        if (OnTileChanged != null)
        {
            // Generate raises no tile events itself, so every cell from the sky down is announced
            // here.
            for (int y = -3; y < level.MaxLevel; y++)
            {
                for (int x = 0; x < level.Width; x++)
                {
                    OnTileChanged(x, y);
                }
            }
        }

        if (OnBoulderChanged != null)
        {
            // Only rows from 5 down carry boulders, and Generate was given no boulder callback, so
            // the boulders are announced here.
            for (int y = 5; y < level.MaxLevel; y++)
            {
                for (int x = 0; x < level.Width; x++)
                {
                    if (level.BoulderAt(x, y))
                    {
                        OnBoulderChanged(x, y);
                    }
                }
            }
        }
    }

    public bool PlaceLadderAt(int x, int y)
    {
        if (level.PlaceLadder(x, y))
        {
            DoCallback(x, y);
            return true;
        }
        return false;
    }

    public int GetCrackLevelAt(int x, int y)
    {
        return level.GetCrackLevelAt(x, y);
    }

    public TileType GetTileTypeAt(int x, int y)
    {
        return level.GetTileTypeAt(x, y);
    }

    public MineralType GetMineralTypeAt(int x, int y)
    {
        return level.GetMineralTypeAt(x, y);
    }

    public void SetTileTypeAt(int x, int y, TileType type)
    {
        Debug.Log(x + " " + y);
        level.SetTileTypeAt(x, y, type);
        DoCallback(x, y);
    }

    public void SetMineralTypeAt(int x, int y, MineralType type)
    {
        level.SetMineralTypeAt(x, y, type);
        DoCallback(x, y);
    }

    public void DoCallback(int x, int y)
    {
        if (OnTileChanged != null)
        {
            // Any tile change also refreshes that cell's crack display.
            OnTileChanged.Invoke(x, y);
        }
        if (OnCrackChanged != null)
        {
            OnCrackChanged.Invoke(x, y);
        }
    }

    public void DoBoulderCallback(int x, int y)
    {
        if (OnBoulderChanged != null)
        {
            OnBoulderChanged.Invoke(x, y);
        }
    }

    public void MoveBoulder(int startX, int startY, int endX, int endY)
    {
        level.MoveBoulder(startX, startY, endX, endY);
    }

    public void CrackBlock(int blockx, int blocky)
    {
        TileType t = LevelManager.Instance.GetTileTypeAt(blockx, blocky);
        MineralType m = LevelManager.Instance.GetMineralTypeAt(blockx, blocky);
        // Open space is ignored; grass, stone, ladders and boulders clang and stay intact.
        if (t == TileType.Blank)
        {
            return;
        }
        if (t == TileType.Grass || t == TileType.Stone)
        {
            SoundManager.Instance.PlaySound("DigMetal");
            return;
        }
        if (t == TileType.Ladder)
        {
            SoundManager.Instance.PlaySound("DigMetal");
            return;
        }
        if (level.BoulderAt(blockx, blocky))
        {
            SoundManager.Instance.PlaySound("DigMetal");
            return;
        }
        SoundManager.Instance.PlaySound("Dig");
        bool willBreak = level.CrackBlock(blockx, blocky);
        if (willBreak)
        {
            // The mineral is cleared before the pickup, so it is lost even when the backpack is
            // full. The cast to ItemType maps by number, so the two enums must share values.
            if (m != MineralType.None)
            {
                LevelManager.Instance.SetMineralTypeAt(blockx, blocky, MineralType.None);
                GameObject newText = Instantiate(textPrefab);
                newText.transform.SetParent(textCanvas.transform);
                newText.GetComponent<RectTransform>().position = new Vector2(Screen.width / 2, Screen.height / 2);
                Text tc = newText.GetComponent<Text>();
                if (InventoryManager.Instance.AddItems((ItemType)m))
                {
                    tc.text = m.ToString();
                }
                else
                {
                    tc.text = "Backpack Full!";
                }
            }
            LevelManager.Instance.SetTileTypeAt(blockx, blocky, TileType.Blank);
        }
        // This also runs for hits that don't break the block, so the growing crack is redrawn.
        DoCallback(blockx, blocky);
    }

    public void ShowPauseMenu()
    {
        if (!PlayerController.Instance.IsActive)
        {
            // Does nothing while the player is already inactive, for example with the shop open;
            // HidePauseMenu reactivates the player unconditionally.
            return;
        }
        pauseMenu.SetActive(true);
        PlayerController.Instance.IsActive = false;
    }

    public void HidePauseMenu()
    {
        pauseMenu.SetActive(false);
        PlayerController.Instance.IsActive = true;
    }

    public void MainMenu()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
    }
}
