/*
 * The rules and branches the jobs rest on, each once.
 */
using System.Linq;
using ThighHighsRevamped;
using ThighHighsRevamped.Example;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks, once each, the rules the jobs rely on: the price floor, clamping of thigh coverage, the
/// back-thigh option, drawing from non-readable limb textures, and how the item loader chains to,
/// forwards to and survives other loaders. Game.Start runs before every test, so each can set
/// settings and overrideAPI freely.
/// </summary>
public class RuleTests
{
    public RuleTests() => Game.Start();

    [Fact]
    public void TraderPrice_NeverGoesBelowOne()
    {
        // Even a pink price of 0 and a negative cap give a price of 1.
        Plugin.PinkPrice.Value = 0;
        Plugin.PriceCap.Value = -5;
        Assert.Equal(1, Host.Trader.ItemPrice(new TraderItem { id = "thighhighs_pink", value = 8 }));
        Assert.Equal(1, Host.Trader.ItemPrice(new TraderItem { id = "thighhighs_red", value = 8 }));
    }

    [Fact]
    public void ThighCoverage_IsClampedTo10To100()
    {
        Palette p = Socks.Get("thighhighs_red");
        // The placeholder thigh has 14 leg rows.
        Plugin.ThighCoverage.Value = 50f;
        Assert.Equal(7, Game.Rows(Socks.WornSprite(p, Host.LimbSprite("ThighF", 16, true), false, false)));
        // 5% is clamped up to 10%, leaving 1 of the 14 rows. 500% is clamped to 100%, giving all
        // 14.
        Plugin.ThighCoverage.Value = 5f;
        Assert.Equal(1, Game.Rows(Socks.WornSprite(p, Host.LimbSprite("ThighF", 16, true), false, false)));
        Plugin.ThighCoverage.Value = 500f;
        Assert.Equal(14, Game.Rows(Socks.WornSprite(p, Host.LimbSprite("ThighF", 16, true), false, false)));
    }

    [Theory]
    [InlineData(true, 14)]
    [InlineData(false, 7)]
    public void BackThighFull_CoversTheBackThighWholeOrByCoverage(bool full, int backRows)
    {
        Plugin.ThighCoverage.Value = 50f;
        Plugin.BackThighFull.Value = full;
        Body body = Host.MakeBody(true);
        Utils.Create("thighhighs_white", body.limbs[0].transform);
        Host.Run(Host.Frame);
        // Limb 4, the front thigh, always follows coverage: 50% of 14 rows is 7. Limb 5 follows
        // coverage only when BackThighFull is off.
        Assert.Equal(7, Game.Rows(Game.Over(body.limbs[4])));
        Assert.Equal(backRows, Game.Rows(Game.Over(body.limbs[5])));
    }

    [Fact]
    public void WornLook_OfANonReadableLimbIsDrawnThroughTheRenderTexture()
    {
        Color32[][] pieces = new[] { true, false }.Select(readable =>
        {
            Body body = Host.MakeBody(readable);
            Utils.Create("thighhighs_yellow", body.limbs[0].transform);
            Host.Run(Host.Frame);
            return Game.Over(body.limbs[4]).texture.GetPixels32();
        }).ToArray();
        // The non-readable body must give the same pixels as the readable one. The opaque-pixel
        // check keeps two empty pieces from passing.
        Assert.Equal(pieces[0], pieces[1]);
        Assert.Contains(pieces[1], c => c.a == 255);
    }

    [Fact]
    public void ItemLoader_ForwardsOtherPathsAndSpriteRequestsToThePreviousLoader()
    {
        // Clearing first makes PassingLoader capture null as its predecessor, so it falls back to
        // the game's own loading.
        ResourcesAPI.overrideAPI = null;
        var previous = new PassingLoader();
        ResourcesAPI.overrideAPI = previous;
        SockResources.Install();
        Assert.NotNull(Resources.Load<GameObject>("armwarmers"));
        Assert.Null(Resources.Load<Sprite>("thighhighs_red"));
        // Only these two loads reach the previous loader: a sock path asked for as a Sprite is
        // forwarded, not answered with the template.
        Assert.Equal(new[] { "armwarmers GameObject", "thighhighs_red Sprite" }, previous.Seen);
    }

    [Fact]
    public void ItemLoader_FallsBackToTheGameWhenThePreviousLoaderThrows()
    {
        ResourcesAPI.overrideAPI = new ThrowingLoader();
        SockResources.Install();
        Assert.NotNull(Resources.Load<GameObject>("armwarmers"));
        Assert.Contains("failed for armwarmers: broken loader", Game.Output.ToString());
    }

    [Fact]
    public void ItemLoader_DoesNotRecurseThroughALoaderThatLoadsBackIntoOurs()
    {
        ResourcesAPI.overrideAPI = new LoopingLoader();
        SockResources.Install();
        Assert.NotNull(Resources.Load<GameObject>("armwarmers"));
        // A loader that loads back into ours must neither recurse nor fail, and a missing path
        // still yields null.
        Assert.Null(Resources.Load("nothing/here"));
    }

    [Fact]
    public void LoaderGuard_LeavesALoaderThatPassesTheSocksAlong()
    {
        // Built after Game.Start, this loader wraps SockResources and passes sock loads through to
        // it, so the guard has no reason to replace it.
        var other = new PassingLoader();
        ResourcesAPI.overrideAPI = other;
        Host.Run(3.1f);
        Assert.Same(other, ResourcesAPI.overrideAPI);
    }
}
