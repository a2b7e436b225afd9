/*
 * Runs the game with no window, driven by text commands. Scenes.Register gives SceneManager one
 * builder per scene name, so it must come before LoadScene. A load itself happens only at the end
 * of the next Engine.Frame. Run turns each command into held keys, idle frames or a reflective
 * call on a scene script, and always runs frames afterwards. Print then reads the menu or game
 * state back, partly from private fields through reflection, so each command's output shows the
 * state after its frames. Application.QuitRequested ends both the frame loop and the input loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the host's part: loads "MainMenu", then takes one command a line from standard input
/// (KEY [frames], wait [frames], Type.Method [number]), runs frames of 1/60 s and prints what the
/// screen would show.
/// </summary>
public static class Program
{
    /// <summary>
    /// Every frame gets this fixed step, so game time depends only on the frame count: 60 frames
    /// are one second.
    /// </summary>
    const float FrameTime = 1 / 60f;

    /// <summary>A number given as the argument seeds the random numbers, so a run can be played again.</summary>
    public static void Main(string[] args)
    {
        if (args.Length > 0) UnityEngine.Random.InitState(int.Parse(args[0]));
        Scenes.Register();
        SceneManager.LoadScene("MainMenu");
        // The first frame has no scripts yet and ends by building MainMenu; the second gives its
        // scripts Awake, Start and one Update before the first Print.
        Frames(2);
        Print();
        string line;
        while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            // Words after the second are ignored, so "D 10 x" runs as "D 10".
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (Run(words[0], words.Length > 1 ? words[1] : null)) Print();
            else Console.WriteLine("unknown command: " + line);
        }
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count && !Application.QuitRequested; i++) Engine.Frame(FrameTime);
    }

    static bool Run(string command, string argument)
    {
        // With no argument the count is 1. The int casts below truncate, so "wait 2.9" runs 2
        // frames, and 0 or a negative count runs none.
        float number = 1;
        // An argument that is not an invariant-culture number (dot as decimal point) makes the
        // whole line an unknown command.
        if (argument != null && !float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return false;
        if (command == "wait")
        {
            Frames((int)number);
            return true;
        }
        // Key names must match KeyCode exactly and by case; "space" falls through to the
        // Type.Method case and fails there.
        if (Enum.GetNames(typeof(KeyCode)).Contains(command))
        {
            KeyCode key = Enum.Parse<KeyCode>(command);
            // Input.EndFrame clears the pressed set, so GetKeyDown holds only in the first frame
            // and GetKey in every frame. With a count of 0 the key is released before any frame
            // sees it.
            Input.Hold(key);
            Frames((int)number);
            Input.Release(key);
            return true;
        }
        // A click on a UI handler: the public method of the scene's script of that type.
        string[] parts = command.Split('.');
        // The type name is looked up without a namespace in the game scripts' assembly. Any other
        // count of dots, or an unknown type, gives an unknown command.
        Type type = parts.Length == 2 ? typeof(LevelManager).Assembly.GetType(parts[0]) : null;
        MethodInfo method = type?.GetMethod(parts[1], BindingFlags.Public | BindingFlags.Instance);
        Component target = type == null ? null : Engine.Find(type);
        if (method == null || target == null) return false;
        // A slider moves before it calls its handler.
        if (Scenes.Sliders.TryGetValue(command, out Slider slider)) slider.value = number;
        // Every parameter gets the same number converted to its type. Convert.ChangeType rounds a
        // float to an int with ties to even, so 2.5 passes 2.
        object[] args = method.GetParameters().Select(p => Convert.ChangeType(number, p.ParameterType)).ToArray();
        method.Invoke(target, args);
        // One frame for the click, one for a scene it loads to start.
        Frames(2);
        return true;
    }

    static void Print()
    {
        if (Application.QuitRequested)
        {
            Console.WriteLine("quit");
            return;
        }
        // A scene load destroys the menu object and drops it from Engine's list, so in the game
        // Find returns null and the game branch runs.
        if (Engine.Find(typeof(MenuScript)) is MenuScript menu)
        {
            Console.WriteLine("main menu: Azerty panel {0}, Qwerty panel {1}, key panel {2}, sound {3}, music {4}",
                Name(menu.AzertyPanel.color), Name(menu.QwertyPanel.color),
                menu.AzertyKeyPanel.activeSelf ? "Azerty" : menu.QwertyKeyPanel.activeSelf ? "Qwerty" : "none",
                menu.soundSlider.value, menu.musicSlider.value);
        }
        else if (PlayerController.Instance != null)
        {
            PrintGame();
        }
        AudioSource music = ((SoundSource)typeof(SoundManager).GetField("musicSource", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(SoundManager.Instance)).Source;
        Console.WriteLine(music.isPlaying ? "music: " + music.clip.name + ", volume " + music.volume.ToString("0.##") : "music: none");
    }

    static void PrintGame()
    {
        PlayerController player = PlayerController.Instance;
        InventoryManager inventory = InventoryManager.Instance;
        Vector3 p = player.Location;
        // The player's cell, as PlayerController reckons it.
        int cx = (int)(p.x + 0.5f), cy = -(int)(p.y + (p.y > 0 ? 0.5f : -0.5f));
        Light light = player.GetComponent<Light>();
        Console.WriteLine("player ({0:0.00}, {1:0.00}) cell ({2}, {3}) sprite {4}{5}", p.x, p.y, cx, cy,
            player.GetComponent<SpriteRenderer>().sprite?.name, player.IsActive ? "" : " stopped");
        Console.WriteLine("money {0}  oil {1}/{2}  backpack {3}  light {4}", inventory.moneyUI.text, inventory.oilUI.value,
            inventory.oilUI.maxValue, inventory.inventoryUsageUI.text, light.enabled ? "on, range " + light.range.ToString("0.0") : "off");
        ParallaxManager parallax = (ParallaxManager)Engine.Find(typeof(ParallaxManager));
        Console.WriteLine("backgrounds at x " + string.Join(", ", parallax.parallaxBackgrounds.Select(b => b.transform.position.x.ToString("0.00"))));
        if (inventory.StoreMenuButton.activeSelf) Console.WriteLine("store button shows");
        if (inventory.ShopWindow.activeSelf)
        {
            Console.WriteLine("shop window: ladder {0}, refill {1}, backpack {2}, lantern {3}, sell minerals {4}", inventory.LadderCost.text,
                inventory.RefillCost.text, inventory.BackpackCost.text, inventory.LanternCost.text, inventory.MineralValue.text);
        }
        if (LevelManager.Instance.pauseMenu.activeSelf)
        {
            PauseMenu pause = LevelManager.Instance.pauseMenu.GetComponent<PauseMenu>();
            Console.WriteLine("pause menu: sound {0}, music {1}", pause.soundSlider.value, pause.musicSlider.value);
        }
        // Prefabs are never in Engine.Objects, so only copies the game instantiated are listed.
        foreach (GameObject text in Engine.Objects.Where(o => o.GetComponent<TextFloatUp>() != null))
        {
            Console.WriteLine("floating text: {0} at y {1:0.0}", text.GetComponent<Text>().text, text.transform.position.y);
        }
        var tiles = Layer("tileGOs");
        var minerals = Layer("mineralGOs");
        var boulders = Layer("boulderGOs");
        // Draws a 9-by-5 window, columns cx-4 to cx+4 and rows cy-2 to cy+2. The TileManager maps
        // are looked up with the same column and row numbering as cx and cy.
        for (int y = cy - 2; y <= cy + 2; y++)
        {
            StringBuilder row = new StringBuilder("  |");
            for (int x = cx - 4; x <= cx + 4; x++)
            {
                Vector2 cell = new Vector2(x, y);
                string sprite = tiles.TryGetValue(cell, out GameObject tile) ? tile.GetComponent<SpriteRenderer>().sprite?.name : null;
                // Priority per cell: player, boulder, mineral, then the tile's sprite name. No
                // tile, or a sprite name not listed, prints a space.
                row.Append(x == cx && y == cy ? '@' : boulders.ContainsKey(cell) ? 'O' : minerals.ContainsKey(cell) ? '$'
                    : sprite == "Stone" ? '#' : sprite == "Grass" ? '"' : sprite == "Ladder" ? 'H'
                    : sprite != null && sprite.StartsWith("Dirt") ? '.' : ' ');
            }
            Console.WriteLine(row.Append('|').Append(y == cy ? " row " + y : ""));
        }
    }

    /// <summary>One of TileManager's maps from cell to the object drawn there.</summary>
    static Dictionary<Vector2, GameObject> Layer(string field)
    {
        // A wrong field name makes GetField return null and this line throw.
        return (Dictionary<Vector2, GameObject>)typeof(TileManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(TileManager.Instance);
    }

    static string Name(Color color)
    {
        // Colours are compared with ==, so any colour other than these two, not only white, prints
        // as white.
        return color == Color.green ? "green" : color == Color.red ? "red" : "white";
    }
}
