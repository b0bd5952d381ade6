/*
 * Stand-in for the game's own code, plain, in the global namespace as the mod names it: the types
 * the mod patches and calls, with the parameter names its patches bind, and a small world of the
 * game's own: the arm warmers item and asset, the "utility" loot pool, the dev console's spawn
 * command, a trader and bodies with limbs. Methods the mod patches are never inlined, so every call
 * reaches the patch.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemInfo
{
    public string fullName, description, category, desiredWearLimb, wearSlotId;
    public float slotRotation, decayMinutes, rotSpeed, weight, wearableIsolation, wearableHitDurabilityLossMultiplier, wearableArmor;
    public bool usable, usableOnLimb, destroyAtZeroCondition, wearable;
    public int decayInfo, wearableVisualOffset, value;
    public List<CraftingQuality> qualities;
    public Recognition rec;
    public List<string> tags;

    /// <summary>The tags the game sorts and searches items by, read off the fields.</summary>
    public void SetTags()
    {
        tags = new List<string> { category };
        if (wearable) tags.Add("wearable");
        if (usable) tags.Add("usable");
        foreach (CraftingQuality q in qualities) tags.Add(q.id);
    }
}

public class CraftingQuality
{
    public string id;
    public float level;
    public CraftingQuality(string id, float level) { this.id = id; this.level = level; }
}

public class Recognition
{
    public int level;
    public Recognition(int level) { this.level = level; }
}

public class Item : MonoBehaviour
{
    public string id;
    public static Dictionary<string, ItemInfo> GlobalItems;

    /// <summary>Builds the game's own items, their loot pools and, once, the arm warmers asset.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetupItems()
    {
        var arms = new ItemInfo
        {
            fullName = Locale.GetItem("armwarmers"), description = Locale.GetItem("armwarmersdsc"), category = "utility",
            wearable = true, desiredWearLimb = "UpArmF", wearSlotId = "arms", weight = 0.1f, value = 6,
            qualities = new List<CraftingQuality> { new CraftingQuality("rippable", 1f) }, rec = new Recognition(0)
        };
        arms.SetTags();
        GlobalItems = new Dictionary<string, ItemInfo> { ["armwarmers"] = arms };
        ItemLootPool.pool = new Dictionary<string, List<string>> { ["utility"] = new List<string> { "armwarmers" } };
        if (!Resources.assets.ContainsKey("armwarmers")) Resources.assets["armwarmers"] = ArmWarmers();
    }

    // Assets sit under an inactive root, so they never run as live objects.
    private static GameObject ArmWarmers()
    {
        var root = new GameObject("Resources");
        root.SetActive(false);
        var go = new GameObject("armwarmers");
        go.transform.parent = root.transform;
        go.AddComponent<Item>().id = "armwarmers";
        // The missing art: a plain 6x6 grey square.
        var tex = new Texture2D(6, 6, TextureFormat.RGBA32, false);
        tex.SetPixels32(Array.ConvertAll(new int[36], _ => new Color32(128, 128, 128, 255)));
        go.AddComponent<SpriteRenderer>().sprite = Sprite.Create(tex, new Rect(0, 0, 6, 6), new Vector2(0.5f, 0.5f), 8f);
        go.AddComponent<Wearable>();
        go.AddComponent<WearableSpriteSwap>();
        return go;
    }
}

public static class ItemLootPool
{
    public static Dictionary<string, List<string>> pool;
}

public static class Utils
{
    /// <summary>A copy of the item's asset at a position, turned rot degrees; null for an unknown id.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static GameObject Create(string id, Vector2 pos, float rot)
    {
        GameObject asset = Resources.Load<GameObject>(id);
        return asset == null ? null : UnityEngine.Object.Instantiate(asset, pos, Quaternion.Euler(0, 0, rot));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static GameObject Create(string id, Transform trans)
    {
        GameObject asset = Resources.Load<GameObject>(id);
        return asset == null ? null : UnityEngine.Object.Instantiate(asset, trans);
    }
}

public static class Locale
{
    private static readonly Dictionary<string, string> items = new Dictionary<string, string>
    {
        ["armwarmers"] = "Arm Warmers",
        ["armwarmersdsc"] = "Striped sleeves that keep the arms warm.",
    };

    /// <summary>The game's text for a key, or the key itself when it has none.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetItem(string str) => str != null && items.TryGetValue(str, out string text) ? text : str;
}

public class ConsoleCommand
{
    public string name;
    /// <summary>The suggestions for each argument, by its position.</summary>
    public Dictionary<int, List<string>> argAutofill = new Dictionary<int, List<string>>();
}

public class ConsoleScript : MonoBehaviour
{
    public List<ConsoleCommand> commands = new List<ConsoleCommand> { new ConsoleCommand { name = "spawn" } };

    public ConsoleCommand SearchExact(string name) => commands.Find(c => c.name == name);

    /// <summary>The spawn command suggests every item asset the game has.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RegisterSpawnEntities()
    {
        SearchExact("spawn").argAutofill[0] = new List<string>(Resources.assets.Keys);
    }
}

public class TraderItem
{
    public string id;
    public int value;
}

public class TraderScript : MonoBehaviour
{
    public List<TraderItem> items;
    public float markup = 1.25f;

    /// <summary>Stocks one of every item in the game's loot pools.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateInventory()
    {
        items = new List<TraderItem>();
        foreach (List<string> pool in ItemLootPool.pool.Values)
            foreach (string id in pool) items.Add(new TraderItem { id = id, value = Item.GlobalItems[id].value });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int ItemPrice(TraderItem item) => Mathf.RoundToInt(item.value * markup);
}

public class Body : MonoBehaviour
{
    public Limb[] limbs;
}

public class Limb : MonoBehaviour
{
    public Body body;
}

/// <summary>Clothing: besides its own renderer it puts extra sprites on other limbs of the wearer.</summary>
public class Wearable : MonoBehaviour
{
    public string[] secondaryLimbs;
    public Sprite[] secondaryLimbSprites;
    public GameObject[] secondaryObjects;

    public void ClearSprites()
    {
        if (secondaryObjects == null) return;
        foreach (GameObject o in secondaryObjects) if (o != null) UnityEngine.Object.Destroy(o);
    }

    /// <summary>
    /// Puts secondaryLimbSprites[i] on the body's limb named secondaryLimbs[i]. owner, the limb the
    /// wearable itself sits on, isn't needed for that, and the mod passes null.
    /// </summary>
    public void CreateSprites(Body body, Limb owner)
    {
        for (int i = 0; i < secondaryLimbs.Length; i++)
        {
            Limb limb = Array.Find(body.limbs, l => l != null && l.name == secondaryLimbs[i]);
            if (limb == null) continue;
            var go = new GameObject(name + " on " + limb.name);
            go.AddComponent<SpriteRenderer>().sprite = secondaryLimbSprites[i];
            go.transform.parent = limb.transform;
            secondaryObjects[i] = go;
        }
    }
}

/// <summary>The arm warmers' swap between two pictures; the stand-in keeps no pictures.</summary>
public class WearableSpriteSwap : MonoBehaviour
{
}
