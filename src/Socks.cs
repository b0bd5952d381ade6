/*
 * Defines the nine sock colorways and what is made from them: random picks for loot and trade,
 * names and descriptions, the item info block, the template objects the resource loader hands out,
 * and the sprites drawn on the ground and over the wearer's limbs. The static constructor fills
 * All and byId before any member runs, and each palette's Index gives its place in the worn-sprite
 * cache key. Templates are copies of the game's arm warmers, each given a SockLook, which calls
 * WornSprite to paint the sock over the wearer's current limb sprites. Generated textures and
 * sprites are cached and marked HideAndDontSave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ThighHighsRevamped
{
    /// <summary>
    /// A colorway of the sock.
    /// </summary>
    internal class Palette
    {
        public string Id;
        public string Name;
        /// <summary>
        /// Both painters use the five shades the same way: Light and Light2 fill light stripes, Mid
        /// is their outline and the heavy band's outline, and Dark with a Darkest outline forms the
        /// dark stripes.
        /// </summary>
        public Color32 Light, Light2, Mid, Dark, Darkest;

        /// <summary>Relative chance to show up in loot. 0 means never in loot.</summary>
        public float LootWeight;
        public int   Value;
        /// <summary>
        /// Marks the rare colorway, which gets its own description line.
        /// </summary>
        public bool  Pink;

        // The sprite used when these are on the ground, made once the first time it's needed.
        public Sprite Ground;

        /// <summary>
        /// Where this colorway sits in the order the colorways were added.
        /// </summary>
        public int Index;
    }

    /// <summary>
    /// The sock itself: its colorways, its items, and how it's drawn on the ground and when worn.
    /// </summary>
    internal static class Socks
    {
        // Spawner names for the base leg sock. Everything else is "thighhighs_<colorway>".
        public const string Spawner = "thighhighs";

        // The wardrobe slot the thigh highs take.
        public const string Slot = "legs";

        /// <summary>
        /// All the colorways, in the order they were added.
        /// </summary>
        public static readonly List<Palette> All = new List<Palette>();
        /// <summary>
        /// Lookup by full id such as "thighhighs_red", ignoring case, so Get, IsOurs and Template
        /// accept any casing the game passes.
        /// </summary>
        private static readonly Dictionary<string, Palette> byId = new Dictionary<string, Palette>(StringComparer.OrdinalIgnoreCase);

        // One finished template object per colorway, so the game gets the same
        // object every time it asks for one to copy from.
        private static readonly Dictionary<string, GameObject> templates = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

        // Templates live under an inactive holder, so they never run as live objects.
        private static GameObject holder;
        /// <summary>
        /// Built lazily by Blank and shared by every template and by SockLook when a foot piece
        /// can't be drawn.
        /// </summary>
        private static Sprite blank;

        // Worn sprites, cached per limb sprite, colorway and flags.
        private static readonly Dictionary<long, Sprite> worn = new Dictionary<long, Sprite>();

        /// <summary>
        /// Runs once before Socks is first used. The table order sets each Index and puts teal
        /// first, and Description and Pick's fallback rely on that. The loot weights add up to 100,
        /// so each one is a percent of non-pink picks. Pink has weight 0 and comes only from the
        /// separate pink roll or from asking for its id.
        /// </summary>
        static Socks()
        {
            //             id         name         light      light2     mid        dark       darkest    weight value pink
            Add("teal",     "Teal",      "00BFB3", "03B5AA", "049A8F", "035356", "023436", 30, 8, false);
            Add("blackwhite","Black & White","E8E8EE","D8D8E0","B4B4C0","2A2A30","141418",12, 8, false);
            Add("white",    "White",     "F4F4F8", "E4E4EC", "C4C4D0", "A4A4B4", "6C6C78", 10, 8, false);
            Add("purple",   "Purple",    "B07CFF", "A06EF0", "7E4FD0", "3E2470", "26144A", 10, 8, false);
            Add("red",      "Red",       "F05A5A", "E04A4A", "B83434", "5E1818", "3A0E0E", 10, 8, false);
            Add("blue",     "Blue",      "5AA8FF", "4A98F0", "3074D0", "1A3470", "10204A", 10, 8, false);
            Add("yellow",   "Yellow",    "FFE066", "F2D255", "D0AE30", "6E5A14", "46380A",  9, 8, false);
            Add("green",    "Green",     "6EE07A", "60D06C", "40A850", "1E5428", "12341A",  9, 8, false);
            Add("pink",     "Pink",      "FF9AD5", "F58BC6", "D9609F", "8A2A5C", "5A1A3C",  0, 30, true);
        }

        /// <summary>
        /// Builds the id and display name from the short key: for example "red" becomes id
        /// "thighhighs_red" and name "Red Thigh Highs". A repeated key would add a second entry to
        /// All and overwrite the first one in byId.
        /// </summary>
        private static void Add(string key, string name, string l, string l2, string m, string d, string dd, float weight, int value, bool pink)
        {
            Palette p = new Palette();
            p.Id = "thighhighs_" + key;
            p.Name = name + " Thigh Highs";
            p.Light = Hex(l);     p.Light2 = Hex(l2); p.Mid = Hex(m);
            p.Dark = Hex(d);      p.Darkest = Hex(dd);
            p.LootWeight = weight; p.Value = value;   p.Pink = pink;
            // Index is read before the add, so it equals the palette's position in All. WornSprite
            // packs it into six key bits, which leaves room for 64 colorways.
            p.Index = All.Count;
            All.Add(p);
            byId[p.Id] = p;
        }

        private static Color32 Hex(string h)
        {
            // Reads three hex pairs as red, green and blue with full alpha; for example "FF8000"
            // gives 255, 128, 0, 255.
            return new Color32(Convert.ToByte(h.Substring(0, 2), 16),
                               Convert.ToByte(h.Substring(2, 2), 16),
                               Convert.ToByte(h.Substring(4, 2), 16), 255);
        }

        // --------------------------------------------------------------
        // Loot and trading
        // --------------------------------------------------------------

        public static Palette Get(string id)
        {
            Palette p;
            // Gives null for a null or unknown id instead of throwing, and Template and SockLook
            // both test for that.
            return id != null && byId.TryGetValue(id, out p) ? p : null;
        }

        /// <summary>Whether an id is one of the thigh highs or their spawner name.</summary>
        public static bool IsOurs(string id)
        {
            // The bare spawner name counts as ours too, so the loader answers it with a random
            // colorway.
            return id != null && (byId.ContainsKey(id) || string.Equals(id, Spawner, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Picks the colorway a traded or looted sock should be, at random.</summary>
        public static Palette Pick(float pinkPercent)
        {
            // A separate pink roll comes first. With the default 1.5, Random.value * 100 falls
            // under 1.5 in about 1.5 percent of calls. The clamp turns settings below 0 into never
            // and settings above 100 into always.
            if (UnityEngine.Random.value * 100f < Mathf.Clamp(pinkPercent, 0f, 100f))
                return Get("thighhighs_pink");

            float total = 0f;
            foreach (Palette p in All) total += p.LootWeight;
            float r = UnityEngine.Random.value * total;
            // Weighted pick: r is spent down through the colorways in order. For example r = 35
            // leaves 5 after teal's 30 and drops to -7 on Black & White's 12, which is returned.
            // Pink's weight of 0 is skipped, so it is never chosen here.
            foreach (Palette p in All)
            {
                if (p.LootWeight <= 0f) continue;
                r -= p.LootWeight;
                if (r <= 0f) return p;
            }
            // Reached only when float rounding leaves r above zero after every weight has been
            // spent; teal is then the answer.
            return All[0];
        }

        /// <summary>The short line under an item's name.</summary>
        public static string Description(Palette p)
        {
            // A null palette stands for the spawner name, so the text names no colour.
            if (p == null) return "A pair of striped thigh-high socks. Soft, warm and surprisingly motivating. They come in all sorts of colors.";
            if (p.Pink) return "Pink striped thigh-high socks. Super rare. Everyone likes pink.";
            // Index 0 is teal in the table order, so this line depends on teal staying first.
            if (p.Index == 0) return "Teal striped thigh-high socks. They match the arm warmers perfectly.";
            // Other colours derive the line from their name: "Black & White Thigh Highs" gives
            // "black & white striped thigh-high socks...". NameOf capitalises it afterwards.
            return p.Name.Replace(" Thigh Highs", "").ToLowerInvariant() + " striped thigh-high socks. Soft, warm and surprisingly motivating.";
        }

        /// <summary>
        /// The name of a thigh highs item, or its description for a key ending in "dsc",
        /// or null if it isn't ours.
        /// </summary>
        public static string NameOf(string key)
        {
            if (key == null) return null;

            // The "dsc" suffix test is case-sensitive, but the id left after stripping it is
            // matched ignoring case. "thighhighs_reddsc" gives the red description and
            // "thighhighsdsc" the general one.
            bool desc = key.EndsWith("dsc", StringComparison.Ordinal);
            string id = desc ? key.Substring(0, key.Length - 3) : key;

            if (string.Equals(id, Spawner, StringComparison.OrdinalIgnoreCase))
                return desc ? Description(null) : "Thigh Highs";

            Palette p = Get(id);
            if (p == null) return null;
            if (!desc) return p.Name;

            string d = Description(p);
            // Turns Description's lower-case opening into a sentence start, giving "Black & white
            // striped..."; lines that already start upper-case are unchanged.
            return char.ToUpperInvariant(d[0]) + d.Substring(1);
        }

        // --------------------------------------------------------------
        // Items: the info blocks the game reads about an item
        // --------------------------------------------------------------

        public static ItemInfo NewInfo(int value)
        {
            // A wearable block aimed at the front foot in the legs slot, with the price supplied
            // by the caller.
            ItemInfo i = new ItemInfo
            {
                category = "utility",
                slotRotation = 0f,
                usable = false,
                usableOnLimb = false,
                decayMinutes = 360f,
                destroyAtZeroCondition = true,
                decayInfo = 6,
                wearable = true,
                weight = 0.1f,
                desiredWearLimb = "FootF",
                wearSlotId = Slot,
                wearableIsolation = 0.12f,
                wearableHitDurabilityLossMultiplier = 0.4f,
                wearableArmor = 0.2f,
                wearableVisualOffset = 1,
                qualities = new List<CraftingQuality> { new CraftingQuality("rippable", 1f) },
                value = value,
                rec = new Recognition(0)
            };
            // Derived from the decay time: 1.666 / 360 is about 0.00463.
            i.rotSpeed = 1.666f / i.decayMinutes;

            // If SetTags throws, the block is still returned with the fields set above.
            try { i.SetTags(); } catch (Exception) { }
            return i;
        }

        // --------------------------------------------------------------
        // Graphics
        // --------------------------------------------------------------

        /// <summary>A fully transparent sprite.</summary>
        public static Sprite Blank
        {
            get
            {
                // Built on first use and then reused. A 1x1 fully transparent texture at 8 pixels
                // per unit shows nothing wherever it is placed.
                if (blank != null) return blank;
                Texture2D t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                t.SetPixel(0, 0, new Color(0, 0, 0, 0));
                t.Apply();
                // HideAndDontSave keeps the texture and sprite out of scene saves and out of
                // Resources.UnloadUnusedAssets, so the shared sprite survives scene changes.
                t.hideFlags = HideFlags.HideAndDontSave;
                blank = Sprite.Create(t, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 8f);
                blank.name = "thighhighsblank";
                blank.hideFlags = HideFlags.HideAndDontSave;
                return blank;
            }
        }

        /// <summary>
        /// The template object the item loader hands out for one of our paths. The
        /// spawner name gets a random colorway.
        /// </summary>
        public static UnityEngine.Object Template(string path)
        {
            // The spawner name rolls a colorway on every load with the loot pink chance, so
            // repeated loads of "thighhighs" can return different templates. An explicit id always
            // gets that colorway's one template.
            Palette p = string.Equals(path, Spawner, StringComparison.OrdinalIgnoreCase)
                        ? Pick(Plugin.PinkLootChance.Value) : Get(path);
            if (p == null) return null;

            GameObject t;
            // The != null test uses Unity's destroyed-object check, so a template destroyed
            // elsewhere is rebuilt instead of being handed out.
            if (templates.TryGetValue(p.Id, out t) && t != null) return t;

            t = Build(p);
            // A failed build isn't cached, so the next request tries again.
            if (t != null) templates[p.Id] = t;
            return t;
        }

        /// <summary>
        /// Makes one template by copying the game's own arm warmer object and
        /// putting our picture, name and placement on it. That way everything else
        /// on it is the same kind of object the game's own clothing is made of.
        /// </summary>
        private static GameObject Build(Palette p)
        {
            // This load also passes through SockResources. "armwarmers" isn't a sock path, so it
            // goes on to the earlier loader or to Unity's default.
            GameObject arms = Resources.Load<GameObject>("armwarmers");
            if (arms == null)
            {
                Plugin.Log.LogError("Couldn't find the arm warmers to base the thigh highs on.");
                return null;
            }

            // The holder is made once, inactive and kept across scene loads, so every template
            // placed under it stays inactive and outlives scene changes.
            if (holder == null)
            {
                holder = new GameObject("ThighHighsTemplates");
                holder.SetActive(false);
                holder.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(holder);
            }

            // The copy keeps every component of the arm warmers. Only its id, sprite, swap
            // component, secondary limbs and the added SockLook are changed below.
            GameObject go = UnityEngine.Object.Instantiate(arms, holder.transform);
            go.name = p.Id;
            Item item = go.GetComponent<Item>();
            // The item id has to be the palette id, because SockLook finds its palette through it.
            item.id = p.Id;

            SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
            sr.sprite = GroundSprite(p);

            // The arm warmers swap between two pictures; ours doesn't.
            WearableSpriteSwap swap = go.GetComponent<WearableSpriteSwap>();
            // DestroyImmediate removes the swap now. Destroy would wait until the end of the
            // frame, and the returned template could be copied with the swap still attached.
            if (swap != null) UnityEngine.Object.DestroyImmediate(swap);

            // Until the sock is worn, the other leg limbs just get the blank sprite.
            Wearable w = go.GetComponent<Wearable>();
            if (w != null)
            {
                // Three placeholder limbs with blank sprites. SockLook replaces both arrays with
                // up to five drawn pieces once the sock is on a front foot.
                w.secondaryLimbs = new string[] { "FootB", "ThighF", "ThighB" };
                w.secondaryLimbSprites = new Sprite[] { Blank, Blank, Blank };
            }

            go.AddComponent<SockLook>();
            return go;
        }

        /// <summary>
        /// How a colorway looks on the ground: a short striped strip, drawn once.
        /// </summary>
        public static Sprite GroundSprite(Palette p)
        {
            // Drawn once per palette and kept on the palette itself.
            if (p.Ground != null) return p.Ground;

            // 7px wide and 16 tall. The lower rows widen into a foot.
            Color32 clear = new Color32(0, 0, 0, 0);
            Color32[] px = new Color32[7 * 16];
            for (int i = 0; i < px.Length; i++) px[i] = clear;

            // The first two rows are the top band; after that, light and dark
            // stripes alternate a row at a time.
            for (int r = 0; r < 16; r++)
            {
                // Columns lo to hi are filled. Rows 12 to 15 reach further right to form the foot,
                // and row 15 starts one column in.
                int lo = 1, hi = 4;
                if (r == 12)                { hi = 5; }
                else if (r == 13 || r == 14) { hi = 6; }
                else if (r == 15)            { lo = 2; hi = 5; }
                bool heavy = r < 2;
                // Rows 0 and 1 are the heavy band. From row 2 on, even offsets are light, so row 2
                // is light, row 3 dark and row 4 light.
                bool light = heavy || (r - 2) % 2 == 0;

                for (int c = lo; c <= hi; c++)
                {
                    // The first and last filled column of each row takes the outline shade.
                    bool side = c == lo || c == hi;
                    Color32 col;
                    if (heavy)
                        col = side ? p.Mid : p.Light;
                    else if (light)
                        col = side ? p.Mid : c == lo + 1 ? p.Light2 : p.Light;
                    else
                        col = side ? p.Darkest : p.Dark;
                    // r counts from the top, but texture rows start at the bottom, so row r goes
                    // to texture row 15 - r. For example r = 0 fills the last seven pixels of the
                    // array.
                    px[(15 - r) * 7 + c] = col;
                }
            }

            Texture2D t = new Texture2D(7, 16, TextureFormat.RGBA32, false);
            // Point filtering keeps the one-pixel stripes sharp at any scale.
            t.filterMode = FilterMode.Point;
            t.wrapMode = TextureWrapMode.Clamp;
            t.SetPixels32(px);
            t.Apply();
            t.hideFlags = HideFlags.HideAndDontSave;

            // Centre pivot at 8 pixels per unit, the same scale as Blank.
            p.Ground = Sprite.Create(t, new Rect(0, 0, 7, 16), new Vector2(0.5f, 0.5f), 8f);
            p.Ground.name = p.Id;
            p.Ground.hideFlags = HideFlags.HideAndDontSave;
            return p.Ground;
        }

        // Limb sprites are read back pixel by pixel (through a render texture when the
        // texture isn't readable), and the sock is drawn over the same footprint so it
        // keeps the limb's pivot.

        /// <summary>
        /// A colorway drawn over one limb's sprite. Shin and foot pieces
        /// (<paramref name="shin"/>) are covered whole; a thigh piece is covered up to the
        /// coverage setting, or whole when <paramref name="full"/> is set.
        /// </summary>
        public static Sprite WornSprite(Palette p, Sprite limb, bool shin, bool full)
        {
            if (limb == null) return null;
            // The key packs the limb sprite's instance id above eight low bits, the palette Index
            // into bits 2 to 7, and the two flags into bits 1 and 0. For example id 1000, Index 3,
            // full off and shin on gives 256000 | 12 | 1 = 256013. Coverage isn't part of the key,
            // so a changed ThighCoverage applies only to sprites not yet cached.
            long key = ((long)limb.GetInstanceID() << 8) | ((long)p.Index << 2) | (full ? 2 : 0) | (shin ? 1 : 0);
            Sprite s;
            // A cached null fails the != null test, so a limb that couldn't be drawn is tried
            // again on each call.
            if (worn.TryGetValue(key, out s) && s != null) return s;

            // A failure while reading or drawing is logged and gives null, so callers fall back
            // instead of getting an exception.
            try { s = Generate(p, limb, shin, full); }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Couldn't make the thigh highs fit " + limb.name + ": " + ex.Message);
                s = null;
            }
            worn[key] = s;
            return s;
        }

        private static Color32[] Read(Sprite s, out int w, out int h)
        {
            Rect r;
            // Sprite.textureRect throws for tightly packed sprites, so the sprite's rect is used
            // instead.
            try { r = s.textureRect; } catch (Exception) { r = s.rect; }
            w = Mathf.RoundToInt(r.width);
            h = Mathf.RoundToInt(r.height);
            Texture2D src = s.texture;

            // A readable texture is copied directly. GetPixels gives float colours, which are
            // converted to Color32 here.
            if (src.isReadable)
            {
                Color[] all = src.GetPixels(Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y), w, h);
                Color32[] p = new Color32[all.Length];
                for (int i = 0; i < all.Length; i++) p[i] = all[i];
                return p;
            }

            // Otherwise the GPU copies just the sprite's region into a temporary w by h render
            // texture. The scale and offset are that region as fractions of the texture: a 32-wide
            // region at x 64 of a 256-wide texture gives 0.125 and 0.25.
            RenderTexture rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            Graphics.Blit(src, rt, new Vector2(r.width / src.width, r.height / src.height),
                                   new Vector2(r.x / src.width, r.y / src.height));
            // ReadPixels reads from the active render texture, so rt is switched in, and the
            // previous one is put back before the temporary is released.
            RenderTexture prev = RenderTexture.active;
            RenderTexture.active = rt;
            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
            tex.Apply();
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
            Color32[] outp = tex.GetPixels32();
            // Only the pixel array is kept, so the staging texture is destroyed.
            UnityEngine.Object.Destroy(tex);
            return outp;
        }

        private static Sprite Generate(Palette p, Sprite limb, bool shin, bool full)
        {
            int w, h;
            // Pixels come back as h rows of w each, indexed y * w + x.
            Color32[] px = Read(limb, out w, out h);

            // top and bottom become the lowest and highest row index with alpha above 8, which
            // skips near-transparent fringe. They start out of range, so an empty sprite leaves
            // bottom at -1.
            int top = h, bottom = -1;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    if (px[y * w + x].a > 8)
                    {
                        if (y < top) top = y;
                        if (y > bottom) bottom = y;
                    }

            if (bottom < 0)
            {
                Plugin.Log.LogWarning("The " + limb.name + " sprite read back empty (" + w + "x" + h + "), so no sock was drawn on it.");
                return null;
            }

            // The sock is drawn over the limb, following its outline row by row. A thigh
            // piece is covered from its first leg row for the set share of its rows, or
            // whole when full is set; shin and foot pieces are always covered whole.
            float cover = full ? 1f : Mathf.Clamp(Plugin.ThighCoverage.Value, 10f, 100f) * 0.01f;

            int max = bottom;
            // A thigh covers only its first share of leg rows, counted from top. For example leg
            // rows 4 to 43 (40 rows) at 50 percent give 20 rows, so max = 4 + 20 - 1 = 23. Max(1,
            // ...) keeps at least one row covered.
            if (!shin) max = Mathf.Min(max, top + Mathf.Max(1, Mathf.RoundToInt((max - top + 1) * cover)) - 1);

            Plugin.Log.LogInfo("Made " + (shin ? "shin/foot" : "thigh") + " sock for " + limb.name + " ("
                + w + "x" + h + ", leg rows " + top + "-" + bottom + ", covered " + top + "-" + max
                + ", " + limb.pixelsPerUnit + " ppu).");

            // The sock reaches a rim past the leg's outline on both sides. Stripes are
            // counted down from the highest covered row: a thigh piece starts with a heavy
            // band, then light and dark stripes alternate every pad rows.
            int pad = Mathf.Max(1, Mathf.RoundToInt(limb.pixelsPerUnit / 8f));
            // pad is one pixel per eighth of a unit, with a minimum of 1: 16 pixels per unit gives
            // 2, and 8 gives 1. It sets both the rim width and the stripe height.
            int rim = pad;
            // Thigh pieces get a heavy band two stripes tall at the top; shin and foot pieces get
            // none.
            int band = shin ? 0 : pad * 2;
            // The output is a rim wider on each side, and its rows line up with the limb's.
            int ow = w + rim * 2;

            // Pixels left unwritten stay at the default Color32, which is fully transparent.
            Color32[] o = new Color32[ow * h];

            for (int y = top; y <= max; y++)
            {
                int row = max - y;                   // 0 at the highest covered row
                bool heavy = row < band;
                // Parity is counted from the first row below the band. With pad 2 and a 4-row
                // band, rows 4 and 5 are light, 6 and 7 dark, and 8 and 9 light again. Inside the
                // band heavy wins, so the value there doesn't matter.
                bool shade = (row - band) / pad % 2 == 0;
                // The leg's left and right edge on this row.
                int lx = -1, rx = -1;
                for (int x = 0; x < w; x++)
                    if (px[y * w + x].a > 8) { if (lx < 0) lx = x; rx = x; }
                // A row with no leg pixels stays transparent.
                if (lx < 0) continue;
                // The span runs rim pixels past each outline edge. sl can be negative, but the
                // write below adds rim, so indices stay within 0 to ow - 1.
                int sl = lx - rim, sr = rx + rim;
                for (int x = sl; x <= sr; x++)
                {
                    bool inside = x >= 0 && x < w && px[y * w + x].a > 8;
                    bool edge = x < lx || x > rx;

                    // Transparent gaps between the edges use a light grey with luminance 200/255 ≈
                    // 0.78, so they take Light. 0.3, 0.59 and 0.11 are the common luma weights.
                    Color32 s = inside ? px[y * w + x] : new Color32(200, 200, 200, 255);
                    float lum = (s.r * 0.3f + s.g * 0.59f + s.b * 0.11f) / 255f;

                    Color32 col;
                    if (heavy)
                        col = edge ? p.Mid : p.Light;
                    else if (shade)
                        col = edge ? p.Mid : lum < 0.35f ? p.Light2 : p.Light;
                    else
                        col = edge ? p.Darkest : p.Dark;

                    // Every covered pixel is drawn opaque.
                    col.a = 255;
                    o[y * ow + x + rim] = col;
                }
            }

            Texture2D tex = new Texture2D(ow, h, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.SetPixels32(o);
            tex.Apply();
            tex.hideFlags = HideFlags.HideAndDontSave;

            // The pivot is shifted by the rim, so the sock lines up with the limb.
            Vector2 pivot = new Vector2((limb.pivot.x + rim) / ow, limb.pivot.y / limb.rect.height);
            // For example a limb pivot x of 10 with a rim of 2 and ow 24 gives (10 + 2) / 24 =
            // 0.5. FullRect keeps the sprite a plain quad, so the transparent rows and rim aren't
            // trimmed out of the mesh.
            Sprite sock = Sprite.Create(tex, new Rect(0, 0, ow, h), pivot,
                                        limb.pixelsPerUnit, 0, SpriteMeshType.FullRect);
            sock.name = p.Id + (shin ? "shin" : "thigh");
            sock.hideFlags = HideFlags.HideAndDontSave;
            return sock;
        }
    }
}
