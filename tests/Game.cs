/*
 * The host around the mod for every test, as the example plays it: once per run, a .cfg with one
 * edited value, Plugin loaded as BepInEx does and the game started, with the console output kept.
 * Start puts the six settings and the item loader back as they were after loading.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ThighHighsRevamped;
using ThighHighsRevamped.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Game
{
    public static readonly string ConfigPath = Path.Combine("BepInEx", "config", "thighhighsrevamped.cfg");
    public static readonly StringWriter Output = new StringWriter();
    private static readonly object[] loaded;

    static Game()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath, "[Prices]\nMaxPrice = 12\n");
        Console.SetOut(Output);
        Host.Load();
        Host.StartGame();
        loaded = new object[] { Plugin.PinkLootChance.Value, Plugin.PinkTraderChance.Value, Plugin.PriceCap.Value,
            Plugin.PinkPrice.Value, Plugin.ThighCoverage.Value, Plugin.BackThighFull.Value };
    }

    public static void Start()
    {
        Plugin.PinkLootChance.Value = (float)loaded[0];
        Plugin.PinkTraderChance.Value = (float)loaded[1];
        Plugin.PriceCap.Value = (int)loaded[2];
        Plugin.PinkPrice.Value = (int)loaded[3];
        Plugin.ThighCoverage.Value = (float)loaded[4];
        Plugin.BackThighFull.Value = (bool)loaded[5];
        ResourcesAPI.overrideAPI = null;
        SockResources.Install();
    }

    /// <summary>Rows of a drawn piece that hold any sock pixel.</summary>
    public static int Rows(Sprite s)
    {
        Color32[] px = s.texture.GetPixels32();
        int w = s.texture.width;
        return Enumerable.Range(0, s.texture.height).Count(y => Enumerable.Range(0, w).Any(x => px[y * w + x].a > 0));
    }

    /// <summary>The sprite put over a limb of the body.</summary>
    public static Sprite Over(Limb limb) => limb.transform.GetChild(limb.transform.childCount - 1).GetComponent<SpriteRenderer>().sprite;
}

/// <summary>Another mod's loader that passes every load on to the loader it replaced.</summary>
class PassingLoader : ResourcesAPI
{
    private readonly ResourcesAPI before = overrideAPI;
    public readonly System.Collections.Generic.List<string> Seen = new System.Collections.Generic.List<string>();

    protected override UnityEngine.Object Load(string path, Type systemTypeInstance)
    {
        Seen.Add(path + " " + systemTypeInstance.Name);
        return before == null ? base.Load(path, systemTypeInstance)
            : (UnityEngine.Object)typeof(ResourcesAPI).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(before, new object[] { path, systemTypeInstance });
    }
}

class ThrowingLoader : ResourcesAPI
{
    protected override UnityEngine.Object Load(string path, Type systemTypeInstance) => throw new InvalidOperationException("broken loader");
}

/// <summary>A loader that loads through Resources again, which leads back into ours.</summary>
class LoopingLoader : ResourcesAPI
{
    protected override UnityEngine.Object Load(string path, Type systemTypeInstance) => Resources.Load(path, systemTypeInstance);
}
