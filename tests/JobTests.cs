/*
 * Drives the game through the Game helpers: each test resets to the main menu and usually starts
 * play. Tests then paint a small patch of cells where ClearArea found no boulders, put the player
 * there, and hold keys or call UI handlers for a counted number of frames. After that they check
 * tiles, inventory, sprites and the sounds printed to Game.Output. Frames run at 1/60 s unless a
 * test passes a longer step, so 60 frames are one second. Grid rows count down from the surface
 * while world y is their negative, so row r sits at y = -r.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job the game offers, played from the main menu with keys and UI clicks.</summary>
public class JobTests
{
    static IEnumerable<string> Texts()
    {
        // Texts of every floating text still alive, so a test can see which messages a dig
        // produced.
        return Engine.Objects.Where(o => o.GetComponent<TextFloatUp>() != null).Select(o => o.GetComponent<Text>().text);
    }

    /// <summary>A cell of copper at (x, y + 1) left of the player, swung at until it breaks.</summary>
    static (int x, int y) DigCopper()
    {
        var (x, y) = Game.ClearArea(3, 3);
        // Stone above and below, copper in the cells left and right of the middle cell, where the
        // player starts; the right copper waits at (x + 2, y + 1).
        Game.Paint(x, y, "###", "$ $", "###");
        Game.Put(x + 1, y + 1);
        Game.Hold(KeyCode.LeftArrow, 30);
        // Half a second of swinging left gives the first crack, drawn with the Crack1 sprite.
        Assert.Equal(1, Game.Level.GetCrackLevelAt(x, y + 1));
        Assert.Contains(Engine.Objects, o => o.name == "Crack" && Game.Sprite(o) == "Crack1");
        Game.Hold(KeyCode.LeftArrow, 125);
        return (x, y);
    }

    [Fact]
    public void KeyboardLayoutSetsThePanelsAndTheKeysThatMoveThePlayer()
    {
        MenuScript menu = Game.Menu();
        menu.SetAzerty();
        Assert.Equal((Color.green, Color.red), (menu.AzertyPanel.color, menu.QwertyPanel.color));
        Assert.True(menu.AzertyKeyPanel.activeSelf && !menu.QwertyKeyPanel.activeSelf);
        menu.SetQwerty();
        Assert.Equal((Color.red, Color.green), (menu.AzertyPanel.color, menu.QwertyPanel.color));
        Assert.True(!menu.AzertyKeyPanel.activeSelf && menu.QwertyKeyPanel.activeSelf);
        // Each layout button played one Button sound, and Game.Menu cleared the output first, so
        // there are exactly two.
        Assert.Equal(2, Game.Played("Button"));

        menu.SetAzerty();
        menu.StartGame();
        Game.Frames(40);
        float x = Game.Player.Location.x;
        // On AZERTY the A key does not walk left, so the player stays; Q, which sits where QWERTY
        // has A, moves it one cell in 20 frames.
        Game.Hold(KeyCode.A, 20);
        Assert.Equal(x, Game.Player.Location.x);
        Game.Hold(KeyCode.Q, 20);
        Assert.Equal(x - 1, Game.Player.Location.x, 0.05);
    }

    [Fact]
    public void StartLoadsTheDrawnLevelAndQuitAsksToQuit()
    {
        MenuScript menu = Game.Menu();
        // Quit sets Application.QuitRequested and plays no Button sound, as the count of one after
        // StartGame shows.
        menu.Quit();
        Assert.True(Application.QuitRequested);
        menu.StartGame();
        Assert.Equal(1, Game.Played("Button"));
        Game.Frames(1);
        Assert.Null(Game.Find<MenuScript>());
        Game.Frames(1);
        Dictionary<Vector2, GameObject> tiles = Engine.Objects.Where(o => o.name == "Tile").ToDictionary(o => (Vector2)o.transform.position);
        // 64 columns by 203 rows, rows -3 to 199, give 12,992 tiles, keyed by world position (x,
        // -row).
        Assert.Equal(64 * 203, tiles.Count);
        Assert.True(Enumerable.Range(-3, 203).All(y => Enumerable.Range(0, 64).All(x => tiles.ContainsKey(new Vector2(x, -y)))));
        // World y 2 is row -2, above the surface, with no sprite; y 0 is the grass row, unlit, and
        // row 1 below it is lit.
        Assert.Null(Game.Sprite(tiles[new Vector2(31, 2)]));
        Assert.Equal(("Grass", "Unlit"), (Game.Sprite(tiles[new Vector2(31, 0)]), tiles[new Vector2(31, 0)].GetComponent<SpriteRenderer>().material.name));
        Assert.Equal("Lit", tiles[new Vector2(31, -1)].GetComponent<SpriteRenderer>().material.name);
        Assert.Contains(Engine.Objects, o => o.name == "Boulder" && Game.Sprite(o) == "Boulder");

        Game.Frames(30);
        // The player lands at start column 31 with its feet at 0.95, the bottom of row -1 by
        // Game.Put's formula.
        Assert.Equal(31, Game.Player.Location.x, 0.05);
        Assert.Equal(0.95, Game.Player.Location.y, 0.05);
    }

    [Fact]
    public void VolumesReachSettingsThePlayingSoundsAndTheMusic()
    {
        MenuScript menu = Game.Menu();
        SoundManager sounds = SoundManager.Instance;
        AudioSource music = Game.Private<SoundSource>(sounds, "musicSource").Source;
        menu.SetAzerty();
        sounds.SetSoundVolume(0.5f);
        Assert.Equal(0.5f, SettingsManager.SoundVolume);
        // Every source in the private usedSources list takes the new sound volume at once.
        Assert.All(Game.Private<List<SoundSource>>(sounds, "usedSources"), s => Assert.Equal(0.5f, s.Source.volume));
        // The music is still fading in: the new volume becomes the fade's target.
        sounds.SetMusicVolume(0.4f);
        Game.Frames(70);
        Assert.Equal(0.4f, music.volume, 3);
        sounds.SetMusicVolume(0.2f);
        // With the fade over, a new music volume applies at once.
        Assert.Equal(0.2f, music.volume);

        menu.StartGame();
        Game.Frames(2);
        Game.Level.ShowPauseMenu();
        Game.Frames(2);
        PauseMenu pause = Game.Find<PauseMenu>();
        Assert.Equal((0.5f, 0.2f), (pause.soundSlider.value, pause.musicSlider.value));
        pause.SetSoundVolume(0.7f);
        pause.SetMusicVolume(0.6f);
        // The pause sliders write through to the settings and to the same music source that played
        // on the menu.
        Assert.Equal((0.7f, 0.6f), (SettingsManager.SoundVolume, music.volume));
        Game.Level.MainMenu();
        Game.Frames(2);
        menu = Game.Find<MenuScript>();
        Assert.Equal((0.7f, 0.6f), (menu.soundSlider.value, menu.musicSlider.value));
    }

    [Fact]
    public void PlayerNearTheBottomGetsFiftyMoreRowsDrawn()
    {
        Game.Play();
        Game.Player.transform.position = new Vector2(31, -194);
        Game.Frames(1);
        Assert.Equal(200, Game.Level.level.MaxLevel);
        // At -194 the 200 starting rows suffice; at -196.5 the level grows to 250, as LevelTests
        // shows with CheckGenerate at 195 and 196.
        Game.Player.transform.position = new Vector2(31, -196.5f);
        Game.Frames(1);
        Assert.Equal(250, Game.Level.level.MaxLevel);
        List<GameObject> row = Engine.Objects.Where(o => o.name == "Tile" && o.transform.position.y == -249).ToList();
        Assert.Equal(64, row.Count);
        // The check reads the tile type by grid row 249, not by world y.
        Assert.All(row.Where(o => Game.Level.GetTileTypeAt((int)o.transform.position.x, 249) == TileType.Dirt),
            o => Assert.Equal("Dirt150", Game.Sprite(o)));
    }

    [Fact]
    public void PlayerWalksJumpsAndSteersInTheAir()
    {
        Game.Play();
        Game.Frames(30);
        Game.Hold(KeyCode.A, 30);
        // Half a second of walking takes the player from column 31 to 29.5.
        Assert.Equal(29.5, Game.Player.Location.x, 0.05);
        Assert.StartsWith("WalkLeft", Game.Sprite(Game.Player.gameObject));
        Assert.True(Game.Played("Footstep") >= 1);

        float x = Game.Player.Location.x;
        Game.Hold(KeyCode.Space, 1);
        Game.Hold(KeyCode.A, 20);
        Assert.True(Game.Player.Location.y > 1.5f);
        Assert.True(Game.Player.Location.x < x - 0.6f);
        Assert.StartsWith("JumpLeft", Game.Sprite(Game.Player.gameObject));
        Game.Frames(60);
        // One more second brings the player back to the standing height 0.95.
        Assert.Equal(0.95, Game.Player.Location.y, 0.05);

        // Out of a pit two rows deep with one jump and a step sideways, but no jump again from
        // against its wall.
        var (px, py) = Game.ClearArea(3, 5);
        // Two blank rows, a two-row pit between stone walls at px and px + 2, and a stone floor;
        // the player starts on that floor.
        Game.Paint(px, py, "   ", "   ", "# #", "# #", "###");
        Game.Put(px + 1, py + 3);
        Game.Frames(5);
        Game.Hold(KeyCode.Space, 1);
        Game.Hold(KeyCode.A, 12);
        Rigidbody2D body = Game.Player.GetComponent<Rigidbody2D>();
        float rising = body.velocity.y;
        Game.Hold(KeyCode.Space, 1);
        // A second Space against the wall is no jump: vertical speed keeps falling under gravity.
        Assert.True(body.velocity.y < rising);
        Game.Hold(KeyCode.A, 30);
        Game.Frames(30);
        // The player ends on top of the left wall, in row py + 1, whose bottom is -(py + 1) -
        // 0.05.
        Assert.Equal(-py - 1.05, Game.Player.Location.y, 0.05);
        Assert.InRange(Game.Player.Location.x, px - 0.2f, px + 0.5f);
    }

    [Fact]
    public void SwingsCrackACellAndTheSixthBreaksItIntoTheBackpack()
    {
        Game.Play();
        var (x, y) = DigCopper();
        Assert.Equal(TileType.Blank, Game.Level.GetTileTypeAt(x, y + 1));
        Assert.Equal(1, Game.Inventory.ItemCount(ItemType.Copper));
        Assert.Equal(6, Game.Played("Dig"));
        // No crack or mineral overlay stays at the cell's world position (x, -(y + 1)).
        Assert.DoesNotContain(Engine.Objects, o => (o.name == "Crack" || o.name == "Mineral") && o.transform.position == new Vector3(x, -y - 1, 0));
        Assert.Equal(new[] { "Copper" }, Texts());

        // Stone only rings metal and stays.
        Game.Hold(KeyCode.DownArrow, 50);
        Assert.Equal(TileType.Stone, Game.Level.GetTileTypeAt(x + 1, y + 2));
        Assert.Equal(0, Game.Level.GetCrackLevelAt(x + 1, y + 2));
        Assert.Equal(2, Game.Played("DigMetal"));

        // With the backpack full the mineral is lost.
        Game.Inventory.AddItems(ItemType.Flint, 19);
        Game.Hold(KeyCode.RightArrow, 150);
        Assert.Equal((TileType.Blank, MineralType.None), (Game.Level.GetTileTypeAt(x + 2, y + 1), Game.Level.GetMineralTypeAt(x + 2, y + 1)));
        Assert.Contains("Backpack Full!", Texts());
        Assert.Equal(20, Game.Inventory.inventory.Count);
    }

    [Fact]
    public void LaddersFromTheBackpackArePlacedAndClimbed()
    {
        Game.Play();
        var (x, y) = Game.ClearArea(3, 4);
        // The box's inside is (x + 1, y + 1) and (x + 1, y + 2); the player starts in the lower
        // one.
        Game.Paint(x, y, "###", "# #", "# #", "###");
        Game.Put(x + 1, y + 2);
        Game.Frames(5);
        Game.Hold(KeyCode.L, 1);
        Assert.Equal(TileType.Blank, Game.Level.GetTileTypeAt(x + 1, y + 2));

        // 40 pays for two ladders at 20 each.
        Game.Inventory.money = 40;
        Game.Inventory.BuyLadder();
        Game.Inventory.BuyLadder();
        Game.Hold(KeyCode.L, 1);
        Game.Hold(KeyCode.L, 1);
        Assert.Equal(TileType.Ladder, Game.Level.GetTileTypeAt(x + 1, y + 2));
        Assert.Equal(TileType.Ladder, Game.Level.GetTileTypeAt(x + 1, y + 1));
        Assert.Equal(0, Game.Inventory.ItemCount(ItemType.Ladder));

        float bottom = Game.Player.Location.y;
        Game.Hold(KeyCode.W, 20);
        // Climbing turns gravity off and lifts the player one cell in 20 frames; S brings it back
        // as far.
        Assert.Equal(0, Game.Player.GetComponent<Rigidbody2D>().gravityScale);
        Assert.Equal(bottom + 1, Game.Player.Location.y, 0.05);
        Game.Hold(KeyCode.S, 20);
        Assert.Equal(bottom, Game.Player.Location.y, 0.05);
    }

    [Fact]
    public void LongFallKillsLosesTheMineralsAndRespawnsAtTheStart()
    {
        Game.Play();
        var (x, y) = Game.ClearArea(3, 12);
        // Open cells are rows y + 1 to y + 10 at x + 1, with a stone floor at y + 11.
        Game.Paint(x, y, new[] { "###" }.Concat(Enumerable.Repeat("# #", 10)).Append("###").ToArray());
        // Five rows are survived.
        Game.Paint(x + 1, y + 7, "#");
        Game.Put(x + 1, y + 1);
        Game.Frames(90);
        Assert.False(Game.Player.IsDead);
        // The stone at y + 7 stops the fall in row y + 6, five rows down.
        Assert.Equal(-y - 6.05, Game.Player.Location.y, 0.05);

        // Without it the player falls ten rows to the floor, dies and loses the copper.
        Game.Paint(x + 1, y + 7, " ");
        Game.Inventory.AddItems(ItemType.Copper);
        Game.Put(x + 1, y + 1);
        Assert.True(Game.Within(100, () => Game.Player.IsDead));
        Assert.Equal(0, Game.Inventory.ItemCount(ItemType.Copper));
        Assert.StartsWith("Dead", Game.Sprite(Game.Player.gameObject));

        // Four seconds later the player is back at column 31 and walks again.
        Game.Frames(240);
        Assert.False(Game.Player.IsDead || Game.Player.IsRespawning);
        Assert.Equal(31, Game.Player.Location.x, 0.05);
        Game.Hold(KeyCode.A, 20);
        Assert.Equal(30, Game.Player.Location.x, 0.05);

        // Catching a ladder after such a fall kills too.
        Game.Paint(x + 1, y + 10, "H");
        Game.Put(x + 1, y + 1);
        Assert.True(Game.Within(100, () => Game.Player.IsDead));
    }

    [Fact]
    public void BoulderShakesFallsThroughALadderLandsAndKills()
    {
        Game.Play();
        var (x, y) = Game.ClearArea(3, 4);
        // The boulder at (x + 1, y) rests on dirt, with a ladder below it and a floor at y + 3;
        // the player digs from the blank cell to its left.
        Game.Paint(x, y, "#O#", " .#", "#H#", "###");
        Boulder boulder = Engine.Objects.Select(o => o.GetComponent<Boulder>()).First(b => b != null && b.Position == new Vector2(x + 1, y));
        Game.Put(x, y + 1);
        Game.Hold(KeyCode.RightArrow, 150);
        Assert.Equal(TileType.Blank, Game.Level.GetTileTypeAt(x + 1, y + 1));
        Game.Frames(30);
        Assert.NotEqual(Quaternion.identity, boulder.transform.rotation);
        Game.Frames(100);
        // The boulder fell through the ladder to (x + 1, y + 2), world (x + 1, -y - 2), and the
        // level moved its mark from row y.
        Assert.Equal(new Vector2(x + 1, y + 2), boulder.Position);
        Assert.Equal(new Vector3(x + 1, -y - 2, 0), boulder.transform.position);
        Assert.True(Game.Level.level.BoulderAt(x + 1, y + 2) && !Game.Level.level.BoulderAt(x + 1, y));
        Assert.Equal(TileType.Dirt, Game.Level.GetTileTypeAt(x + 1, y + 2));
        Assert.Equal(TileType.Blank, Game.Level.GetTileTypeAt(x + 1, y));
        Assert.False(Game.Player.IsDead);

        (x, y) = Game.ClearArea(1, 3);
        // A boulder directly above the player falls on it and kills.
        Game.Paint(x, y, "O", " ", "#");
        Game.Put(x, y + 1);
        Assert.True(Game.Within(100, () => Game.Player.IsDead));
    }

    [Fact]
    public void LanternBurnsOilUndergroundAndTheHudShowsTheInventory()
    {
        Game.Play();
        Game.Inventory.money = 1234;
        Game.Inventory.AddItems(ItemType.Iron, 3);
        Game.Frames(10);
        Light light = Game.Player.GetComponent<Light>();
        Assert.False(light.enabled);
        var (x, y) = Game.ClearArea(1, 3);
        Game.Paint(x, y, "#", " ", "#");
        Game.Put(x, y + 1);
        // About three seconds underground burn oil down to 118 and turn the lantern on.
        Game.Frames(181);
        Assert.Equal(118, Game.Inventory.oil);
        Assert.True(light.enabled);
        // Range grows with the share of oil left: 1 + 24 × 118 / 120 = 24.6.
        Assert.Equal(1 + 24 * 118 / 120f, light.range, 3);
        Game.Frames(1);
        Assert.Equal(("1,234", 118f, 120f, "3/20"), (Game.Inventory.moneyUI.text, Game.Inventory.oilUI.value,
            Game.Inventory.oilUI.maxValue, Game.Inventory.inventoryUsageUI.text));
    }

    [Fact]
    public void ShopShowsNearItStopsThePlayerAndTrades()
    {
        Game.Play();
        InventoryManager shop = Game.Inventory;
        Game.Frames(30);
        Game.Hold(KeyCode.A, 60);
        Assert.True(shop.StoreMenuButton.activeSelf);
        shop.money = 1000;
        shop.oil = 100;
        shop.AddItems(ItemType.Copper);
        shop.AddItems(ItemType.Iron);
        shop.ShowShop();
        Assert.True(shop.ShopWindow.activeSelf);
        // The mineral value 60 is what the copper and iron sell for.
        Assert.Equal(new[] { "$20", "$20", "$200", "$360", "$60" },
            new[] { shop.LadderCost, shop.RefillCost, shop.BackpackCost, shop.LanternCost, shop.MineralValue }.Select(t => t.text));
        float x = Game.Player.Location.x;
        Game.Hold(KeyCode.D, 10);
        Assert.Equal(x, Game.Player.Location.x);

        shop.SellAllMinerals();
        // Then: ladder 20, refill from 100 to 120 for 20, backpack to 40 for 200, lantern to 240
        // for 360; 1060 - 600 = 460.
        Assert.Equal((1060, 0), (shop.money, shop.inventory.Count));
        shop.BuyLadder();
        Assert.Equal((1040, 1), (shop.money, shop.ItemCount(ItemType.Ladder)));
        shop.RefillLantern();
        Assert.Equal((1020, 120), (shop.money, shop.oil));
        shop.UpgradeBackpack();
        Assert.Equal((820, 40), (shop.money, shop.inventoryCapacity));
        shop.UpgradeLantern();
        Assert.Equal((460, 240), (shop.money, shop.oilCapacity));

        shop.HideShop();
        Game.Hold(KeyCode.D, 60);
        Assert.False(shop.StoreMenuButton.activeSelf);
    }

    [Fact]
    public void PurchasesThatCannotBePaidOrCarriedAreRefused()
    {
        Game.Play();
        InventoryManager shop = Game.Inventory;
        // A new game starts with no money, so all four purchases are refused and change nothing.
        shop.oil = 70;
        shop.BuyLadder();
        shop.RefillLantern();
        shop.UpgradeBackpack();
        shop.UpgradeLantern();
        Assert.Equal(4, Game.Played("DeniedPurchase"));
        Assert.Equal((0, 70, 20, 120), (shop.money, shop.oil, shop.inventoryCapacity, shop.oilCapacity));

        // A refill buys only what the money pays for.
        shop.money = 30;
        shop.RefillLantern();
        // 30 money buys 30 oil at one per unit, from 70 to 100.
        Assert.Equal((0, 100), (shop.money, shop.oil));

        shop.money = 100;
        // The refused 21 add none, since 20 still fit afterwards.
        Assert.False(shop.AddItems(ItemType.Flint, 21));
        Assert.True(shop.AddItems(ItemType.Flint, 20));
        // With the backpack full a ladder is refused, though 100 pays for it.
        shop.BuyLadder();
        Assert.Equal(5, Game.Played("DeniedPurchase"));
        Assert.Equal((100, 0), (shop.money, shop.ItemCount(ItemType.Ladder)));
    }

    [Fact]
    public void PauseStopsThePlayerResumesAndGoesBackToTheMenu()
    {
        Game.Play();
        Game.Frames(30);
        Game.Level.ShowPauseMenu();
        Assert.True(Game.Level.pauseMenu.activeSelf);
        float x = Game.Player.Location.x;
        Game.Hold(KeyCode.A, 10);
        Assert.Equal(x, Game.Player.Location.x);
        Game.Level.HidePauseMenu();
        Assert.False(Game.Level.pauseMenu.activeSelf);
        Game.Hold(KeyCode.A, 10);
        Assert.True(Game.Player.Location.x < x);

        // Refused while the shop window has the player stopped.
        Game.Inventory.ShowShop();
        Game.Level.ShowPauseMenu();
        Assert.False(Game.Level.pauseMenu.activeSelf);
        Game.Inventory.HideShop();

        // Leaving for the menu clears the player singleton.
        Game.Level.MainMenu();
        Game.Frames(2);
        Assert.NotNull(Game.Find<MenuScript>());
        Assert.Null(PlayerController.Instance);
    }

    [Fact]
    public void MusicFadesInThenLoopsOrIsFollowedByAnotherSong()
    {
        Game.Menu();
        SoundManager sounds = SoundManager.Instance;
        AudioSource music = Game.Private<SoundSource>(sounds, "musicSource").Source;
        int Songs() => Game.Played("Song1") + Game.Played("Song2");
        Assert.Equal(1, Songs());
        Game.Frames(28);
        Assert.InRange(music.volume, 0.3f, 0.7f);
        Game.Frames(40);
        Assert.Equal(1, music.volume);

        sounds.LoopMusic = true;
        // 120 half-second steps are a minute, in which the looping song starts once more.
        Game.Frames(120, 0.5f);
        Assert.Equal(2, Songs());
        Assert.True(music.isPlaying);

        sounds.LoopMusic = false;
        int finished = 0;
        // The handler is removed afterwards because the event is static and would outlive this
        // test.
        SoundManager.MusicFinished count = () => finished++;
        SoundManager.OnMusicFinished += count;
        Game.Frames(122, 0.5f);
        SoundManager.OnMusicFinished -= count;
        // Without looping, the song ends once in 61 seconds and no new song starts until the next
        // 61.
        Assert.Equal((1, 2), (finished, Songs()));
        Game.Frames(122, 0.5f);
        Assert.Equal(3, Songs());
    }

    [Fact]
    public void ParallaxLayersMoveOppositeThePlayerEachHalfAsFar()
    {
        Game.Play();
        Game.Player.transform.position = new Vector2(33, 0.95f);
        Game.Frames(1);
        // At x 33, two right of start, the layers sit at -2, -1 and -0.5, each moving half as far
        // as the one before.
        Assert.Equal(new[] { -2f, -1f, -0.5f }, Game.Find<ParallaxManager>().parallaxBackgrounds.Select(b => b.transform.position.x));
    }

    [Fact]
    public void FloatingTextRisesAndIsRemovedAfterItsLifetime()
    {
        Game.Play();
        DigCopper();
        GameObject text = Engine.Objects.Single(o => o.GetComponent<TextFloatUp>() != null);
        float start = text.transform.position.y;
        Game.Frames(60);
        // The text rises half a cell in a second and is removed five seconds later.
        Assert.Equal(start + 0.5f, text.transform.position.y, 0.05);
        Game.Frames(300);
        Assert.DoesNotContain(text, Engine.Objects);
    }
}
