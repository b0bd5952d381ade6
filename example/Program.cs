/*
 * The start: a console program that does the host's part around the mod and no more. It loads Plugin
 * as BepInEx's chainloader does, runs the game's item setup, dev console and a trader, and then takes
 * the player's actions as commands, one a line from standard input, stepping a frame after each.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ThighHighsRevamped.Example
{
    /// <summary>What BepInEx and the game do around the mod.</summary>
    public static class Host
    {
        /// <summary>
        /// One frame of sixty a second; Run steps the engine by this amount, and Main runs one such
        /// frame after every command.
        /// </summary>
        public const float Frame = 1f / 60f;
        /// <summary>
        /// The order is used elsewhere: MakeBody builds body.limbs in this order, so limbs[0] is
        /// FootF and limbs[4] is ThighF, the two indexes the wear command picks.
        /// </summary>
        public static readonly string[] LegLimbs = { "FootF", "FootB", "CrusF", "CrusB", "ThighF", "ThighB" };
        public static ConsoleScript DevConsole;
        public static TraderScript Trader;

        /// <summary>BepInEx's part: the config folder, then the plugin on its manager object.</summary>
        public static void Load()
        {
            // ConfigFile writes its file with File.WriteAllText on each Bind, which throws when
            // the folder is missing, so the folder has to exist before the plugin is built.
            Directory.CreateDirectory(Path.Combine("BepInEx", "config"));
            // Building the component runs the BaseUnityPlugin constructor, which opens the config
            // file and logger, and since the object is active, AddComponent then sends Awake at
            // once.
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        /// <summary>The game's part at start: its items, the dev console and a trader.</summary>
        public static void StartGame()
        {
            // SetupItems has to come first: it fills the item table, the loot pool and the asset
            // dictionary that RegisterSpawnEntities copies its suggestions from and that
            // GenerateInventory and Loot read later.
            Item.SetupItems();
            DevConsole = new GameObject("Console").AddComponent<ConsoleScript>();
            DevConsole.RegisterSpawnEntities();
            Trader = new GameObject("Trader").AddComponent<TraderScript>();
        }

        /// <summary>
        /// Adds Frame to t until it reaches seconds, one Engine.Step each: Run(Frame) steps once,
        /// and zero or a negative time steps never.
        /// </summary>
        public static void Run(float seconds)
        {
            for (float t = 0f; t < seconds; t += Frame) Engine.Step(Frame);
        }

        /// <summary>The game dropping loot: a random id of the utility pool, spawned.</summary>
        public static GameObject Loot()
        {
            var pool = ItemLootPool.pool["utility"];
            // Random.value is below 1, but the float product can round up to Count, so the modulo
            // keeps the index in range; with the one-entry pool SetupItems builds, the index is
            // always 0.
            return Utils.Create(pool[(int)(UnityEngine.Random.value * pool.Count) % pool.Count], new Vector2(0f, 0f), 0f);
        }

        /// <summary>A body whose leg limbs carry placeholder sprites.</summary>
        public static Body MakeBody(bool readable)
        {
            var body = new GameObject("Body").AddComponent<Body>();
            // Each limb becomes a child of the body named after its entry, with a 16-pixel-high
            // sprite whose texture stays readable only when readable is true.
            body.limbs = LegLimbs.Select(n =>
            {
                var go = new GameObject(n);
                go.transform.parent = body.transform;
                go.AddComponent<SpriteRenderer>().sprite = LimbSprite(n, 16, readable);
                var limb = go.AddComponent<Limb>();
                limb.body = body;
                return limb;
            }).ToArray();
            return body;
        }

        /// <summary>The missing art: a plain skin-coloured bar, 4 pixels wide, in an 8 by height texture.</summary>
        public static Sprite LimbSprite(string name, int height, bool readable)
        {
            // Rows 1 to height-2 and columns 2 to 5 are filled, so height 16 gives a 4 by 14 bar
            // with a transparent edge; Apply with !readable makes later pixel reads throw when
            // readable is false.
            var tex = new Texture2D(8, height, TextureFormat.RGBA32, false);
            for (int y = 1; y < height - 1; y++)
                for (int x = 2; x < 6; x++) tex.SetPixel(x, y, new Color(0.8f, 0.6f, 0.5f, 1f));
            tex.Apply(false, !readable);
            Sprite s = Sprite.Create(tex, new Rect(0, 0, 8, height), new Vector2(0.5f, 0.5f), 16f);
            s.name = name;
            return s;
        }

        /// <summary>What a limb shows: its own sprite, then each sprite put over it.</summary>
        public static string Shows(Limb limb)
        {
            string text = Describe(limb.GetComponent<SpriteRenderer>().sprite);
            // Every child holding a SpriteRenderer counts as an overlay, as the objects
            // Wearable.CreateSprites puts under a limb do; a line might read "FootF 8x16, over it
            // ...".
            for (int i = 0; i < limb.transform.childCount; i++)
            {
                SpriteRenderer r = limb.transform.GetChild(i).GetComponent<SpriteRenderer>();
                if (r != null) text += ", over it " + Describe(r.sprite);
            }
            return text;
        }

        private static string Describe(Sprite s) => s == null ? "nothing" : s.name + " " + s.rect.width + "x" + s.rect.height;

        public static string Describe(GameObject go)
        {
            // A destroyed object also compares equal to null here, so it prints as nothing too.
            if (go == null) return "nothing";
            SpriteRenderer r = go.GetComponent<SpriteRenderer>();
            // Reads the id off the Item component and reports whether a SockLook component sits on
            // the same object.
            return go.GetComponent<Item>().id + " (object " + go.name + "), sprite " + Describe(r != null ? r.sprite : null)
                + (go.GetComponent<SockLook>() != null ? ", with" : ", without") + " the sock look";
        }
    }

    /// <summary>Another mod's item loader: it answers the game's own assets only, so the socks go missing.</summary>
    public class ForgetfulLoader : ResourcesAPI
    {
    }

    public static class Program
    {
        private const string Help = @"Commands:
  spawn ID X Y [ROT]       Utils.Create at a position, turned ROT degrees
  spawnin ID PARENT        Utils.Create under a new object named PARENT
  loot                     the game spawns a random item of the utility loot pool
  autofill                 the dev console's spawn suggestions
  trader                   a trader stocks up; each item with its price
  name KEY                 Locale.GetItem(KEY)
  load PATH                Resources.Load(PATH)
  wear ID readable|unreadable   put ID on a body's front foot, then give its ThighF a new sprite
  badloader                another mod's loader, which loses the socks, replaces the item loader
  run SECONDS              let the game run
  help, quit";

        public static void Main()
        {
            Host.Load();
            Host.StartGame();
            Console.WriteLine("Type help for the commands.");
            string line;
            // Input ends at end of stream or a line that trims to quit; blank lines are skipped
            // without stepping a frame.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (a.Length == 0) continue;
                // Only a missing argument, seen as an index past the end of a, or a number that
                // won't parse turns into the usage line; any other exception leaves Main.
                try { Do(a); }
                catch (Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException)
                {
                    Console.WriteLine("Missing or wrong argument for " + a[0] + "; type help.");
                }
                // The frame after each command runs Update and LateUpdate and carries out the
                // Destroy calls the command made.
                Host.Run(Host.Frame);
            }
        }

        private static string PinkLoads() => Resources.Load("thighhighs_pink") == null ? "nothing" : "a template";

        /// <summary>
        /// Invariant culture, so "1.5" parses the same whatever the machine's locale.
        /// </summary>
        private static float Number(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

        private static void Do(string[] a)
        {
            switch (a[0])
            {
                case "help": Console.WriteLine(Help); break;
                case "spawn":
                    // ROT is optional and defaults to no turn.
                    Console.WriteLine(Host.Describe(Utils.Create(a[1], new Vector2(Number(a[2]), Number(a[3])), a.Length > 4 ? Number(a[4]) : 0f)));
                    break;
                case "spawnin":
                    // A fresh parent per command; the ", under" suffix shows only when the copy
                    // really landed below it.
                    Transform parent = new GameObject(a[2]).transform;
                    GameObject made = Utils.Create(a[1], parent);
                    Console.WriteLine(Host.Describe(made) + (made != null && made.transform.parent == parent ? ", under " + a[2] : ""));
                    break;
                case "loot": Console.WriteLine(Host.Describe(Host.Loot())); break;
                // The suggestion list was copied from the asset keys when StartGame ran, so it
                // shows the assets as they were then.
                case "autofill": Console.WriteLine(string.Join(", ", Host.DevConsole.SearchExact("spawn").argAutofill[0])); break;
                case "trader":
                    // The stock is rebuilt on each call; ItemPrice as shown rounds value times
                    // markup, so a value of 6 gives 6 × 1.25 = 7.5 and a price of 8.
                    Host.Trader.GenerateInventory();
                    foreach (TraderItem item in Host.Trader.items)
                        Console.WriteLine(item.id + ": value " + item.value + ", price " + Host.Trader.ItemPrice(item));
                    break;
                case "name": Console.WriteLine(Locale.GetItem(a[1])); break;
                case "load":
                    UnityEngine.Object o = Resources.Load(a[1]);
                    Console.WriteLine(o == null ? "nothing" : o.GetType().Name + " " + o.name);
                    break;
                case "wear":
                    // Any other word goes through FormatException to the usage message.
                    if (a[2] != "readable" && a[2] != "unreadable") throw new FormatException();
                    Body body = Host.MakeBody(a[2] == "readable");
                    // The item is copied as a child of limbs[0], the front foot.
                    Console.WriteLine("Put on: " + Host.Describe(Utils.Create(a[1], body.limbs[0].transform)));
                    // One frame lets the worn copy run its Update and LateUpdate before the limbs
                    // are printed.
                    Host.Run(Host.Frame);
                    foreach (Limb limb in body.limbs) Console.WriteLine("  " + limb.name + ": " + Host.Shows(limb));
                    // limbs[4] is ThighF; the new sprite is 24 high instead of 16, so a change
                    // that follows the new size shows in the second printout.
                    body.limbs[4].GetComponent<SpriteRenderer>().sprite = Host.LimbSprite("ThighF (new)", 24, a[2] == "readable");
                    Host.Run(Host.Frame);
                    Console.WriteLine("ThighF got a new sprite:\n  ThighF: " + Host.Shows(body.limbs[4]));
                    break;
                case "badloader":
                    // ForgetfulLoader keeps the built-in Load, so from now on every Resources.Load
                    // answers only what is in the game's own asset dictionary.
                    ResourcesAPI.overrideAPI = new ForgetfulLoader();
                    Console.WriteLine("Another loader is in; thighhighs_pink now loads " + PinkLoads() + ".");
                    break;
                case "run":
                    Host.Run(Number(a[1]));
                    Console.WriteLine("Ran " + a[1] + " s; thighhighs_pink loads " + PinkLoads() + ".");
                    break;
                default: Console.WriteLine("Unknown command " + a[0] + "; type help."); break;
            }
        }
    }
}
