/*
 * Builds each scene's objects in code. Register hands SceneManager one builder per scene name, and
 * SceneManager runs that builder after destroying the previous scene's objects. Each builder
 * creates in-scene objects and fills their scripts' fields at once, before the next Engine.Frame
 * gives those scripts Awake and Start. Objects from Engine.Prefab stay out of the scene and serve
 * only as templates for Instantiate. Sliders records which slider each volume handler is tied to,
 * and Program.Run moves that slider before calling the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds in code the objects that the game's two scenes hold, with the values their Inspector
/// fields need. Placeholder art is blank: sprites and clips named after what they stand for.
/// </summary>
public static class Scenes
{
    /// <summary>The layer of the tiles, the one the player's ground raycasts look at.</summary>
    public const int GroundLayer = 8;

    /// <summary>The slider each volume handler is wired to, by "Type.Method".</summary>
    public static readonly Dictionary<string, Slider> Sliders = new Dictionary<string, Slider>();

    public static void Register()
    {
        SceneManager.Register("MainMenu", MainMenu);
        SceneManager.Register("GameScene", GameScene);
    }

    static void MainMenu()
    {
        // Sounds runs first, so SoundManager's script comes earlier in Engine's list and gets
        // Awake, Start and Update before the menu within each frame.
        Sounds();
        MenuScript menu = Add<MenuScript>("Menu");
        menu.AzertyPanel = Add<Image>("AzertyPanel");
        menu.AzertyPanel.color = Color.red;
        menu.QwertyPanel = Add<Image>("QwertyPanel");
        menu.QwertyPanel.color = Color.green;
        menu.soundSlider = Add<Slider>("SoundSlider");
        menu.musicSlider = Add<Slider>("MusicSlider");
        // The keys are the commands Program.Run accepts. Each load overwrites them, so they point
        // at that scene's sliders.
        Sliders["SoundManager.SetSoundVolume"] = menu.soundSlider;
        Sliders["SoundManager.SetMusicVolume"] = menu.musicSlider;
        menu.QwertyKeyPanel = new GameObject("QwertyKeyPanel");
        menu.AzertyKeyPanel = new GameObject("AzertyKeyPanel");
        // Only the Qwerty key panel starts active, so the first Print reports the key panel as
        // Qwerty.
        menu.AzertyKeyPanel.SetActive(false);
    }

    static void GameScene()
    {
        Sounds();

        // The prefab is outside the scene, so its components are never registered and its
        // TextFloatUp never runs. The RectTransform replaces the plain Transform.
        GameObject text = Engine.Prefab("FloatingText");
        text.AddComponent<RectTransform>();
        text.AddComponent<Text>();
        text.AddComponent<TextFloatUp>();
        PauseMenu pause = Add<PauseMenu>("PauseMenu");
        pause.soundSlider = Add<Slider>("PauseSoundSlider");
        pause.musicSlider = Add<Slider>("PauseMusicSlider");
        Sliders["PauseMenu.SetSoundVolume"] = pause.soundSlider;
        Sliders["PauseMenu.SetMusicVolume"] = pause.musicSlider;
        // An inactive object's scripts get no Awake or Start from Engine.Frame until the game
        // activates it.
        pause.gameObject.SetActive(false);
        LevelManager levelManager = Add<LevelManager>("LevelManager");
        levelManager.textPrefab = text;
        levelManager.textCanvas = Add<Canvas>("TextCanvas");
        levelManager.pauseMenu = pause.gameObject;

        TileManager tiles = Add<TileManager>("TileManager");
        tiles.tileHolder = new GameObject("Tiles");
        tiles.mineralHolder = new GameObject("Minerals");
        tiles.crackHolder = new GameObject("Cracks");
        tiles.boulderHolder = new GameObject("Boulders");
        tiles.tilePrefab = Prefab("Tile", typeof(SpriteRenderer), typeof(BoxCollider2D));
        // Tag and layer go on the prefab because every tile copy clones them. The layer matches
        // the mask given to PlayerController below (1 << 8 = 256).
        tiles.tilePrefab.tag = "Ground";
        tiles.tilePrefab.layer = GroundLayer;
        tiles.mineralPrefab = Prefab("Mineral", typeof(SpriteRenderer));
        tiles.crackPrefab = Prefab("Crack", typeof(SpriteRenderer));
        tiles.boulderPrefab = Prefab("Boulder", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Boulder));
        tiles.litSprite = new Material { name = "Lit" };
        tiles.unlitSprite = new Material { name = "Unlit" };
        // TileType order, then Dirt's deeper looks.
        tiles.TileSprites = Sprites(Enum.GetNames(typeof(TileType)).Concat(new[] { "Dirt50", "Dirt100", "Dirt150" }));
        // A Sprite carries only its name. Program.PrintGame tells tiles apart by names such as
        // Stone, Grass, Ladder or a Dirt prefix, which come from the TileSprites list above.
        tiles.MineralSprites = Sprites(Enum.GetNames(typeof(MineralType)));
        tiles.BreakSprites = Sprites(Enumerable.Range(0, 6).Select(i => "Crack" + i));
        tiles.BoulderSprite = new Sprite { name = "Boulder" };

        GameObject player = new GameObject("Player");
        player.tag = "Player";
        player.AddComponent<SpriteRenderer>();
        player.AddComponent<CapsuleCollider2D>().size = new Vector2(0.6f, 0.9f);
        player.AddComponent<Rigidbody2D>();
        Light light = player.AddComponent<Light>();
        PlayerController controller = player.AddComponent<PlayerController>();
        controller.walkTilesPerSecond = 3;
        // Thirteen animations with four frames each, named like WalkLeft0 to WalkLeft3. Flipped is
        // set only for names ending in Left, and Program prints the current frame's name.
        controller.Animations = new[] { "IdleLeft", "IdleRight", "WalkLeft", "WalkRight", "JumpLeft", "JumpRight", "Climb",
            "SwingLeft", "SwingRight", "SwingUp", "SwingDown", "Dead", "Blank" }
            .Select(n => new PlayerAnimation { AnimationName = n, FrameTime = 100, Flipped = n.EndsWith("Left"),
                Frames = Sprites(Enumerable.Range(0, 4).Select(i => n + i)) }).ToList();
        // Serialized private fields, set as the scene file sets them: a jump of about two rows.
        Serialized(controller, "layerMask", (LayerMask)(1 << GroundLayer));
        Serialized(controller, "jumpForce", 330f);

        InventoryManager inventory = Add<InventoryManager>("InventoryManager");
        // This is the same Light the player carries, so InventoryManager's changes show in
        // Program's light column.
        inventory.playerLight = light;
        inventory.moneyUI = Add<Text>("Money");
        inventory.oilUI = Add<Slider>("Oil");
        inventory.inventoryUsageUI = Add<Text>("Backpack");
        inventory.StoreMenuButton = new GameObject("StoreMenuButton");
        // Both start hidden. Program lists them only after the game activates them.
        inventory.StoreMenuButton.SetActive(false);
        inventory.ShopWindow = new GameObject("ShopWindow");
        inventory.ShopWindow.SetActive(false);
        inventory.LadderCost = Add<Text>("LadderCost");
        inventory.RefillCost = Add<Text>("RefillCost");
        inventory.BackpackCost = Add<Text>("BackpackCost");
        inventory.LanternCost = Add<Text>("LanternCost");
        inventory.MineralValue = Add<Text>("MineralValue");

        ParallaxManager parallax = Add<ParallaxManager>("Parallax");
        // Plain objects starting at x = 0; Program prints their x as ParallaxManager moves them.
        parallax.parallaxBackgrounds = Enumerable.Range(0, 3).Select(i => new GameObject("Background" + i)).ToList();

        // The shop stands on the surface left of the start.
        BoxCollider2D shop = Add<BoxCollider2D>("Shop");
        shop.isTrigger = true;
        shop.size = new Vector2(3, 2);
        shop.transform.position = new Vector3(27, 1, 0);
        shop.gameObject.AddComponent<ShopScript>();
    }

    static void Sounds()
    {
        SoundManager sounds = Add<SoundManager>("SoundManager");
        foreach (string name in new[] { "Button", "Dig", "DigMetal", "Footstep", "Boulder", "DeniedPurchase" })
        {
            // Effects last 0.5 s (30 frames) and songs 60 s. AudioSource.isPlaying counts a
            // non-looping clip as playing only for its length, so these lengths decide Program's
            // music line.
            sounds.soundFiles.Add(new SoundFile { Name = name, audioClip = new AudioClip { name = name, length = 0.5f } });
        }
        foreach (string name in new[] { "Song1", "Song2" })
        {
            sounds.musicFiles.Add(new SoundFile { Name = name, audioClip = new AudioClip { name = name, length = 60 } });
        }
    }

    static T Add<T>(string name) where T : Component, new()
    {
        // The object is in the scene, so the component is registered with Engine and gets Awake on
        // the next frame.
        return new GameObject(name).AddComponent<T>();
    }

    static GameObject Prefab(string name, params Type[] components)
    {
        GameObject prefab = Engine.Prefab(name);
        foreach (Type type in components)
        {
            // The type is known only at run time, so the generic AddComponent is closed over it by
            // reflection. On a prefab the component is attached but not registered.
            typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(prefab, null);
        }
        return prefab;
    }

    static List<Sprite> Sprites(IEnumerable<string> names)
    {
        return names.Select(n => new Sprite { name = n }).ToList();
    }

    static void Serialized(object target, string field, object value)
    {
        // A missing or renamed field makes GetField return null, and then this call throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
