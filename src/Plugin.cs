/*
 * Starts the mod. Awake binds the six user settings and hands Resources loads to SockResources. It
 * then applies the assembly's Harmony patches, registers the thigh highs at once when the game's
 * item table already exists, and starts the loader watchdog. The settings are static entries whose
 * current Value the picking, drawing and loading code reads when it runs.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace ThighHighsRevamped
{
    /// <summary>
    /// The first argument is the plugin id, and the Harmony instance below uses the same string.
    /// </summary>
    [BepInPlugin("thighhighsrevamped", "Thigh Highs Revamped", Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Version = "1.0.1";
        internal static ManualLogSource Log;

        internal static ConfigEntry<float> PinkLootChance;
        internal static ConfigEntry<float> PinkTraderChance;
        internal static ConfigEntry<int>   PriceCap;
        internal static ConfigEntry<int>   PinkPrice;
        internal static ConfigEntry<float> ThighCoverage;
        internal static ConfigEntry<bool>  BackThighFull;

        private void Awake()
        {
            // Log is set first because SockResources.Install writes to it when it chains after
            // another loader.
            Log = Logger;
            PinkLootChance   = Config.Bind("Rarity", "PinkLootChance", 1.5f, "Chance in percent that thigh highs found in loot are pink.");
            PinkTraderChance = Config.Bind("Rarity", "PinkTraderChance", 5f, "Chance in percent that thigh highs sold by a trader are pink.");
            PriceCap         = Config.Bind("Prices", "MaxPrice", 10, "Most a trader ever asks for normal thigh highs, in trade credit.");
            PinkPrice        = Config.Bind("Prices", "PinkPrice", 30, "What a trader asks for pink thigh highs, in trade credit.");
            ThighCoverage    = Config.Bind("Look", "ThighCoverage", 100f, "How much of the front thigh the socks cover, in percent from the knee up (10-100).");
            BackThighFull    = Config.Bind("Look", "BackThighFull", true, "Fully cover the back thigh, so no bare fur shows between the legs.");

            // The loader goes in before patching and registration, so every Resources.Load made
            // from here on already passes through it.
            SockResources.Install();
            new Harmony("thighhighsrevamped").PatchAll(typeof(Plugin).Assembly);

            // If the game has already loaded its items, register the thigh highs right away.
            if (Item.GlobalItems != null && !Item.GlobalItems.ContainsKey("thighhighs"))
                SetupPatch.Register();

            // If some other mod replaces the item loader, it can lose our thigh highs,
            // so keep checking and put them back.
            LoaderGuard.Start();
            Log.LogInfo("Thigh Highs Revamped " + Version + " loaded.");
        }
    }
}
