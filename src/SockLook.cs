/*
 * Runs on each copy of a thigh-highs template and keeps its look in step with where it sits. Every
 * LateUpdate it resolves its palette from the item id. While its parent is a front foot limb, it
 * compares the foot and five other leg limb sprites with the ones it last drew over. Only on a
 * change does it ask Socks for new worn sprites, putting the foot piece on its own renderer and
 * the rest on the wearable as extra limb sprites. Off a front foot it shows the ground sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ThighHighsRevamped
{
    /// <summary>
    /// Draws the worn thigh highs: whenever the wearer's leg sprites change, the sock is
    /// redrawn over them; off the front foot, the item shows its ground sprite.
    /// </summary>
    internal class SockLook : MonoBehaviour
    {
        private Item item;
        private Wearable wear;
        private SpriteRenderer sr;
        private Palette pal;
        private Limb lastLimb;
        /// <summary>
        /// One slot per entry of the limbs array in Tick: the front foot first, then Others in
        /// order.
        /// </summary>
        private readonly Sprite[] lastSrc = new Sprite[6];

        /// <summary>
        /// Others[i - 1] names limbs[i]. Indices 1 to 3 are shin or foot pieces, 4 is the front
        /// thigh and 5 the back thigh.
        /// </summary>
        private static readonly string[] Others = { "FootB", "CrusF", "CrusB", "ThighF", "ThighB" };

        private void Awake()
        {
            item = GetComponent<Item>();
            wear = GetComponent<Wearable>();
            sr = GetComponent<SpriteRenderer>();
        }

        private static Limb Find(Body b, string n)
        {
            if (b == null || b.limbs == null) return null;
            foreach (Limb l in b.limbs) if (l != null && l.name == n) return l;
            return null;
        }

        private static Sprite SpriteOf(Limb l)
        {
            if (l == null) return null;
            SpriteRenderer r = l.GetComponent<SpriteRenderer>();
            return r != null ? r.sprite : null;
        }

        private void LateUpdate()
        {
            // LateUpdate runs after every Update of the frame, so sprite changes made there are
            // seen in the same frame.
            try { Tick(); }
            catch (Exception ex)
            {
                // A mistake here would be repeated every frame, so it turns itself off.
                Plugin.Log.LogWarning("Thigh highs visual update failed: " + ex.Message);
                enabled = false;
            }
        }

        private void Tick()
        {
            // Tried again each frame until the item id names a colorway.
            if (pal == null) pal = Socks.Get(item != null ? item.id : null);
            if (pal == null) return;

            // While it's not on a front foot it's just its own picture.
            Limb owner = transform.parent != null ? transform.parent.GetComponent<Limb>() : null;
            if (owner == null || owner.body == null || owner.name != "FootF")
            {
                if (sr.sprite != pal.Ground) sr.sprite = Socks.GroundSprite(pal);
                // Clearing lastLimb forces a redraw on the next frame on a front foot, even when
                // the sprites match.
                lastLimb = null;
                return;
            }

            Body body = owner.body;
            Limb[] limbs = {
                owner,
                Find(body, Others[0]), Find(body, Others[1]),
                Find(body, Others[2]), Find(body, Others[3]),
                Find(body, Others[4])
            };

            // Compared by reference, so a new sprite object on any tracked limb or a different
            // foot triggers a redraw.
            bool changed = owner != lastLimb;
            for (int i = 0; i < limbs.Length; i++)
                if (SpriteOf(limbs[i]) != lastSrc[i]) changed = true;

            if (!changed) return;

            lastLimb = owner;
            for (int i = 0; i < limbs.Length; i++) lastSrc[i] = SpriteOf(limbs[i]);

            // The front foot gets the sock on this object's own renderer; the other leg
            // limbs get theirs as extra sprites, the back thigh drawn whole when the
            // setting asks for it.
            Sprite foot = Socks.WornSprite(pal, lastSrc[0], true, false);
            sr.sprite = foot != null ? foot : Socks.Blank;

            if (wear == null) return;

            List<string> names = new List<string>();
            List<Sprite> sprites = new List<Sprite>();
            for (int i = 1; i < limbs.Length; i++)
            {
                if (limbs[i] == null || lastSrc[i] == null) continue;

                // i <= 3 draws FootB, CrusF and CrusB whole. Only the back thigh can be forced
                // whole; the front thigh follows the coverage setting.
                Sprite s = Socks.WornSprite(pal, lastSrc[i], i <= 3, i == 5 && Plugin.BackThighFull.Value);
                if (s == null) continue;

                names.Add(Others[i - 1]);
                sprites.Add(s);
            }

            // Rebuild the wearable's extra sprites on the limbs that got one.
            wear.ClearSprites();
            wear.secondaryLimbs = names.ToArray();
            wear.secondaryLimbSprites = sprites.ToArray();
            wear.secondaryObjects = new GameObject[names.Count];
            wear.CreateSprites(body, null);

            Plugin.Log.LogInfo("Thigh highs worn: lower leg " + (foot != null ? "ok" : "MISSING") + ", extra pieces on "
                + (names.Count > 0 ? string.Join(", ", names.ToArray()) : "nothing") + ".");
        }
    }
}
