using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The scripts keep singletons in static fields, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the game through the start program's scene builders and the stand-in's frames.</summary>
static class Game
{
    /// <summary>What the stand-in printed: sounds played and Debug.Log.</summary>
    public static StringWriter Output;

    static Game()
    {
        Scenes.Register();
    }

    /// <summary>The main menu as at the program's start, with nothing kept from another test.</summary>
    public static MenuScript Menu()
    {
        foreach (KeyCode key in Enum.GetValues<KeyCode>()) Input.Release(key);
        SettingsManager.SetQwertyKeys();
        SettingsManager.SoundVolume = SettingsManager.MusicVolume = 1;
        if (SoundManager.Instance != null)
        {
            UnityEngine.Object.Destroy(SoundManager.Instance.gameObject);
            typeof(SoundManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
        Console.SetOut(Output = new StringWriter());
        SceneManager.LoadScene("MainMenu");
        Frames(2);
        return Find<MenuScript>();
    }

    /// <summary>Starts a game from the main menu, as the Start button does.</summary>
    public static void Play()
    {
        Menu().StartGame();
        Frames(2);
    }

    public static void Frames(int count, float deltaTime = 1 / 60f)
    {
        for (int i = 0; i < count; i++) Engine.Frame(deltaTime);
    }

    /// <summary>Runs frames until the condition holds, at most that many.</summary>
    public static bool Within(int frames, Func<bool> condition)
    {
        for (int i = 0; i < frames; i++)
        {
            Frames(1);
            if (condition()) return true;
        }
        return false;
    }

    public static void Hold(KeyCode key, int frames)
    {
        Input.Hold(key);
        Frames(frames);
        Input.Release(key);
    }

    public static T Find<T>() where T : Component
    {
        return (T)Engine.Find(typeof(T));
    }

    public static T Private<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
    }

    public static int Played(string sound)
    {
        return Output.ToString().Split('\n').Count(l => l.StartsWith("sound: " + sound + ", volume "));
    }

    public static PlayerController Player { get { return PlayerController.Instance; } }
    public static InventoryManager Inventory { get { return InventoryManager.Instance; } }
    public static LevelManager Level { get { return LevelManager.Instance; } }

    public static string Sprite(GameObject go)
    {
        return go.GetComponent<SpriteRenderer>().sprite?.name;
    }

    /// <summary>The first place below the surface whose cells, and the row above them, hold no boulder.</summary>
    public static (int x, int y) ClearArea(int width, int height)
    {
        return (from y in Enumerable.Range(6, 180)
                from x in Enumerable.Range(12, 40 - width)
                where Enumerable.Range(x, width).All(cx => Enumerable.Range(y - 1, height + 1).All(cy => !Level.level.BoulderAt(cx, cy)))
                select (x, y)).First();
    }

    /// <summary>
    /// Paints cells from (x, y) on through LevelManager: '#' stone, '.' dirt, '$' dirt with
    /// copper, 'H' ladder, ' ' blank, 'O' dirt with a boulder.
    /// </summary>
    public static void Paint(int x, int y, params string[] rows)
    {
        for (int r = 0; r < rows.Length; r++)
        {
            for (int c = 0; c < rows[r].Length; c++)
            {
                char ch = rows[r][c];
                Level.SetMineralTypeAt(x + c, y + r, ch == '$' ? MineralType.Copper : MineralType.None);
                Level.SetTileTypeAt(x + c, y + r, ch == '#' ? TileType.Stone : ch == 'H' ? TileType.Ladder : ch == ' ' ? TileType.Blank : TileType.Dirt);
                if (ch == 'O')
                {
                    // Marks the cell as a boulder's, then TileManager draws it.
                    Level.MoveBoulder(x + c, y + r, x + c, y + r);
                    Level.DoBoulderCallback(x + c, y + r);
                }
            }
        }
    }

    /// <summary>Puts the player standing at the bottom of that cell, at rest.</summary>
    public static void Put(int x, int y)
    {
        Player.transform.position = new Vector2(x, -y - 0.05f);
        Player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
    }
}
