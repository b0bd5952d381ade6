/*
 * Harmony patches that let the colored pairs act like the game's own items. Once the game has set
 * up its items, Register writes the plain "thighhighs" entry and one entry per Socks.All color
 * into Item.GlobalItems, and adds the plain id to the "utility" loot pool. The Create prefixes
 * build our ids from a Socks template, the locale prefix supplies their names, and the console
 * postfix adds them to the spawn autofill. Trader stock swaps plain pairs for picked colors, and
 * the price postfix then adjusts prices for any id Socks claims.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ThighHighsRevamped
{
// a custom pair of thigh highs gets forced into the game from here
[HarmonyPatch(typeof(Utils), "Create", new Type[] { typeof(string), typeof(Vector2), typeof(float) })]
static class CreateAtPatch
{
// returning false skips the game's Create and hands our copy back through __result; returning true
// lets the original run as usual.
static bool Prefix(string id, Vector2 pos, float rot, ref GameObject __result)
{
if (!Socks.IsOurs(id)) return true;
var template = Socks.Template(id);
if (template == null) return true; // no template, the game can have its say
// rot is read as degrees about z, so rot 90 turns the copy a quarter turn.
__result = UnityEngine.Object.Instantiate(template, pos, Quaternion.Euler(0, 0, rot)) as GameObject;
return false;
}
}

[HarmonyPatch(typeof(Utils), "Create", new Type[] { typeof(string), typeof(Transform) })]
static class CreateInPatch
{
static bool Prefix(string id, Transform trans, ref GameObject __result)
{
if (!Socks.IsOurs(id)) return true;
var template = Socks.Template(id);
if (template == null) return true;
// the copy is parented to trans, the same way the game's own overload is called.
__result = UnityEngine.Object.Instantiate(template, trans) as GameObject;
return false;
}
}

// this runs once the game has built up its own item table, so our entries have a slot waiting for them
[HarmonyPatch(typeof(Item), "SetupItems")]
static class SetupPatch
{
static void Postfix()
{
Register();
}

/// <summary>
/// wrapped in try so a failure only logs and leaves the game's item setup running.
/// </summary>
internal static void Register()
{
try
{
var basic = Socks.NewInfo(8);
basic.fullName = Socks.NameOf("thighhighs");
basic.description = Socks.NameOf("thighhighsdsc");
// indexer assignment replaces an existing entry instead of throwing, so calling Register again
// just overwrites.
Item.GlobalItems["thighhighs"] = basic;

foreach (var pal in Socks.All)
{
var info = Socks.NewInfo(pal.Value);
info.fullName = Socks.NameOf(pal.Id);
// the description key is the id plus "dsc", so an id X looks up Xdsc.
info.description = Socks.NameOf(pal.Id + "dsc");
Item.GlobalItems[pal.Id] = info;
}

// make sure the plain pair is in the utility loot pool
List<string> pool;
// skipped quietly if the pool or its "utility" list is missing, and the Contains check keeps
// repeat calls from adding a duplicate.
if (ItemLootPool.pool != null && ItemLootPool.pool.TryGetValue("utility", out pool) && !pool.Contains("thighhighs"))
pool.Add("thighhighs");

Plugin.Log.LogInfo("Added " + Socks.All.Count + " thigh high colors to the game.");
}
catch (Exception err)
{
Plugin.Log.LogError("Couldn't add the thigh highs: " + err);
}
}
}

// the game's inventory and log keep printing thighhighs instead of the color name unless we step in
[HarmonyPatch(typeof(Locale), "GetItem")]
static class NamePatch
{
static bool Prefix(string str, ref string __result)
{
// the prefix check ignores case, and any other string goes straight to the game's lookup.
if (str == null || !str.StartsWith("thighhighs", StringComparison.OrdinalIgnoreCase)) return true;
var name = Socks.NameOf(str);
if (name == null) return true; // not ours after all
__result = name;
return false;
}
}

// let the pairs be spawned from the dev console too
[HarmonyPatch(typeof(ConsoleScript), "RegisterSpawnEntities")]
static class ConsoleListPatch
{
static void Postfix(ConsoleScript __instance)
{
try
{
// found by reflection and invoked on the instance only when the method isn't static.
var search = AccessTools.Method(typeof(ConsoleScript), "SearchExact");
var cmd = search == null ? null : search.Invoke(search.IsStatic ? null : __instance, new object[] { "spawn" });
if (cmd == null) return;
var autofill = AccessTools.Field(cmd.GetType(), "argAutofill");
var dict = autofill == null ? null : autofill.GetValue(cmd) as System.Collections.IDictionary;
// the list stored under key 0 is changed in place, so the console sees the new names without
// rebuilding anything.
if (dict == null || !dict.Contains(0)) return;
var names = dict[0] as List<string>;
if (names == null) return;

if (!names.Contains("thighhighs")) names.Add("thighhighs");
foreach (var pal in Socks.All)
if (!names.Contains(pal.Id)) names.Add(pal.Id);
}
catch (Exception err)
{
Plugin.Log.LogWarning("Couldn't add the thigh highs to the console spawn list: " + err.Message);
}
}
}

// every plain pair a trader stocks is swapped for a color pair of our own
[HarmonyPatch(typeof(TraderScript), "GenerateInventory")]
static class TraderStockPatch
{
static void Postfix(TraderScript __instance)
{
if (__instance.items == null) return;
foreach (var it in __instance.items)
{
// null slots and other ids are left alone, and the match ignores case.
if (it == null || !String.Equals(it.id, "thighhighs", StringComparison.OrdinalIgnoreCase)) continue;
var pal = Socks.Pick(Plugin.PinkTraderChance.Value);
it.id = pal.Id;
// the value is replaced along with the id, so the listing carries the color's own value.
it.value = pal.Value;
}
}
}

// pink pairs sell at their own price, the other colors are capped
[HarmonyPatch(typeof(TraderScript), "ItemPrice")]
static class TraderPricePatch
{
static void Postfix(TraderItem item, ref int __result)
{
// zero or negative prices and ids Socks doesn't claim pass through unchanged.
if (item == null || __result <= 0 || !Socks.IsOurs(item.id)) return;
var pal = Socks.Get(item.id);
// Max(1, …) keeps prices at least 1, so a PinkPrice of 0 sells for 1; with a cap of 50, a price of
// 80 becomes 50 and 30 stays 30.
if (pal != null && pal.Pink) __result = Mathf.Max(1, Plugin.PinkPrice.Value);
else if (__result > Plugin.PriceCap.Value) __result = Mathf.Max(1, Plugin.PriceCap.Value);
}
}
}
