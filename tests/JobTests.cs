/*
 * One test a job of the mod, through the game's own methods, so the Harmony patches fire.
 */
using System.IO;
using System.Linq;
using ThighHighsRevamped;
using ThighHighsRevamped.Example;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test drives one job of the mod through the game's own entry points (Item.SetupItems,
/// Locale.GetItem, Utils.Create, the trader, Resources.Load and the host's frame loop), so the
/// mod's hooks run as they would in play. xUnit builds a new instance for every test, so the
/// constructor's Game.Start puts the six settings and the item loader back before each one. Tests
/// may change settings freely without affecting later tests.
/// </summary>
public class JobTests
{
    public JobTests() => Game.Start();

    [Fact]
    public void Load_WritesTheSettingsReadsTheEditedOneAndLogs()
    {
        string cfg = File.ReadAllText(Game.ConfigPath);
        // The .cfg held only MaxPrice = 12, so after loading it must also hold every other setting
        // at its default, with description and default comments, while the edited value survives.
        foreach (string line in new[] { "PinkLootChance = 1.5", "PinkTraderChance = 5", "MaxPrice = 12", "# Default value: 10",
                                        "PinkPrice = 30", "ThighCoverage = 100", "BackThighFull = True", "## Fully cover the back thigh" })
            Assert.Contains(line, cfg);
        Assert.Equal(12, Plugin.PriceCap.Value);
        Assert.Contains("Thigh Highs Revamped 1.0.1 loaded.", Game.Output.ToString());
    }

    [Fact]
    public void Items_AreInTheTableAndThePlainPairOnceInTheUtilityPool()
    {
        Item.SetupItems();
        // Ten ids carry the prefix: the plain pair plus its colorways.
        Assert.Equal(10, Item.GlobalItems.Keys.Count(k => k.StartsWith("thighhighs")));
        Assert.Equal("Red Thigh Highs", Item.GlobalItems["thighhighs_red"].fullName);
        Assert.Equal("FootF", Item.GlobalItems["thighhighs"].desiredWearLimb);
        Assert.Contains("armwarmers", Item.GlobalItems.Keys);
        // Assert.Single with an expected value counts matching entries, so registering a second
        // time must not add a duplicate plain pair to the pool.
        Assert.Single(ItemLootPool.pool["utility"], "thighhighs");
        SetupPatch.Register();
        Assert.Single(ItemLootPool.pool["utility"], "thighhighs");
    }

    [Fact]
    public void Names_ComeFromTheModForOurKeysAndFromTheGameForOthers()
    {
        Assert.Equal("Pink Thigh Highs", Locale.GetItem("thighhighs_pink"));
        // Lookup ignores case, as the upper-case key shows, and an unknown key under our prefix
        // comes back unchanged rather than null.
        Assert.StartsWith("Black & white striped", Locale.GetItem("thighhighs_blackwhitedsc"));
        Assert.Equal("Thigh Highs", Locale.GetItem("THIGHHIGHS"));
        Assert.Equal("Arm Warmers", Locale.GetItem("armwarmers"));
        Assert.Equal("thighhighs_nope", Locale.GetItem("thighhighs_nope"));
    }

    [Fact]
    public void Spawn_GivesACopyOfTheColorwaysTemplate()
    {
        GameObject a = Utils.Create("thighhighs_blue", new Vector2(1f, 2f), 90f);
        Assert.Equal("thighhighs_blue", a.GetComponent<Item>().id);
        Assert.Equal(90f, a.transform.rotation.eulerAngles.z);
        Assert.Equal(16f, a.GetComponent<SpriteRenderer>().sprite.rect.height);
        // A sock's ground object uses SockLook instead of the game's sprite swap, while a game
        // item such as armwarmers keeps it.
        Assert.Null(a.GetComponent<WearableSpriteSwap>());
        Assert.NotNull(a.GetComponent<SockLook>());

        Transform parent = new GameObject("box").transform;
        GameObject b = Utils.Create("thighhighs", parent);
        Assert.Same(parent, b.transform.parent);
        // Spawning the plain pair gives one of the colorways in Socks.All, not the plain id.
        Assert.Contains(Socks.All, p => p.Id == b.GetComponent<Item>().id);
        Assert.NotNull(Utils.Create("armwarmers", parent).GetComponent<WearableSpriteSwap>());
    }

    [Fact]
    public void Loot_OfThePlainPairIsPinkAtAHundredPercentAndNeverAtZero()
    {
        // Taking the id from the pool checks that it really is the plain pair the loot roll sees.
        string plain = ItemLootPool.pool["utility"].Single(id => id == "thighhighs");
        Plugin.PinkLootChance.Value = 100f;
        Assert.Equal("thighhighs_pink", Utils.Create(plain, new Vector2(0f, 0f), 0f).GetComponent<Item>().id);
        Plugin.PinkLootChance.Value = 0f;
        // At 0%, fifty spawns give a good chance of catching any roll that still picks pink.
        for (int i = 0; i < 50; i++)
            Assert.NotEqual("thighhighs_pink", Utils.Create(plain, new Vector2(0f, 0f), 0f).GetComponent<Item>().id);
    }

    [Fact]
    public void Console_SpawnAutofillListsOurIds()
    {
        var names = Host.DevConsole.SearchExact("spawn").argAutofill[0];
        Assert.Contains("thighhighs", names);
        Assert.All(Socks.All, p => Assert.Contains(p.Id, names));
    }

    [Fact]
    public void TraderStock_SwapsThePlainPairForAPickedColorwayAndItsValue()
    {
        Plugin.PinkTraderChance.Value = 100f;
        Host.Trader.GenerateInventory();
        Assert.DoesNotContain(Host.Trader.items, it => it.id == "thighhighs");
        Assert.Contains(Host.Trader.items, it => it.id == "thighhighs_pink" && it.value == 30);

        Plugin.PinkTraderChance.Value = 0f;
        Host.Trader.GenerateInventory();
        // With pink ruled out, the plain pair still becomes some other colorway, priced at value
        // 8.
        Assert.Contains(Host.Trader.items, it => it.id.StartsWith("thighhighs_") && it.id != "thighhighs_pink" && it.value == 8);
    }

    [Fact]
    public void TraderPrice_IsThePinkPriceOrCappedForOurIds()
    {
        // The pink pair costs PinkPrice (30) whatever its value. Red at 80 is capped at MaxPrice
        // 12, red at 4 is expected to come out as 5, and armwarmers go through the game's own
        // pricing to 100.
        Assert.Equal(30, Host.Trader.ItemPrice(new TraderItem { id = "thighhighs_pink", value = 8 }));
        Assert.Equal(12, Host.Trader.ItemPrice(new TraderItem { id = "thighhighs_red", value = 80 }));
        Assert.Equal(5, Host.Trader.ItemPrice(new TraderItem { id = "thighhighs_red", value = 4 }));
        Assert.Equal(100, Host.Trader.ItemPrice(new TraderItem { id = "armwarmers", value = 80 }));
    }

    [Fact]
    public void ItemLoader_AnswersSockPathsWithTheTemplateAndOthersFromTheGame()
    {
        UnityEngine.Object green = Resources.Load("thighhighs_green");
        Assert.Equal("thighhighs_green", green.name);
        // Both loads return the same template object, so repeated loads do not build new ones.
        Assert.Same(green, Resources.Load<GameObject>("thighhighs_green"));
        Assert.Equal("armwarmers", Resources.Load<GameObject>("armwarmers").GetComponent<Item>().id);
    }

    [Fact]
    public void LoaderGuard_ChainsOursBehindALoaderThatLostTheSocks()
    {
        // ForgetfulLoader replaces ours without passing sock paths along, so the pink pair stops
        // loading.
        ResourcesAPI.overrideAPI = new ForgetfulLoader();
        Assert.Null(Resources.Load("thighhighs_pink"));
        Host.Run(3.1f);
        // After running the host for 3.1, the guard has put SockResources back in front, and
        // armwarmers still load through the loader it now chains to.
        Assert.IsType<SockResources>(ResourcesAPI.overrideAPI);
        Assert.NotNull(Resources.Load("thighhighs_pink"));
        Assert.NotNull(Resources.Load("armwarmers"));
    }

    [Fact]
    public void GroundLook_IsA7By16StripedSprite()
    {
        Palette p = Socks.Get("thighhighs_purple");
        Sprite s = Socks.GroundSprite(p);
        Assert.Equal(7, s.texture.width);
        Assert.Equal(16, s.texture.height);
        Color32[] px = s.texture.GetPixels32();
        // Row r from the top is texture row 15 - r: row 2 is a light stripe, row 3 a dark one.
        Assert.Equal(p.Light, px[(15 - 2) * 7 + 3]);
        Assert.Equal(p.Dark, px[(15 - 3) * 7 + 3]);
        Assert.Equal(0, px[0].a);
    }

    [Fact]
    public void WornLook_DrawsTheSockOnTheLegLimbsAndRedrawsOnANewSprite()
    {
        Body body = Host.MakeBody(true);
        GameObject sock = Utils.Create("thighhighs_teal", body.limbs[0].transform);
        Host.Run(Host.Frame);
        Assert.Equal("thighhighs_tealshin", sock.GetComponent<SpriteRenderer>().sprite.name);
        for (int i = 1; i < body.limbs.Length; i++)
            Assert.Equal(i < 4 ? "thighhighs_tealshin" : "thighhighs_tealthigh", Game.Over(body.limbs[i]).name);

        // Swapping in a 24-row thigh sprite must trigger a redraw on the next frame that replaces
        // the old piece, leaving one child, rather than stacking a second piece.
        body.limbs[4].GetComponent<SpriteRenderer>().sprite = Host.LimbSprite("ThighF", 24, true);
        Host.Run(Host.Frame);
        Assert.Equal(1, body.limbs[4].transform.childCount);
        Assert.Equal(24f, Game.Over(body.limbs[4]).rect.height);
    }
}
