/*
 * Sits in Unity's ResourcesAPI.overrideAPI, so every Resources.Load passes through Load. Load
 * answers the sock paths with templates from Socks and forwards the rest to the loader it
 * replaced, or to Unity's default when there was none. Install records that earlier loader and
 * does nothing when ours is already active. Check, run by LoaderGuard, reinstalls only when a
 * newer loader no longer yields the pink sock.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ThighHighsRevamped
{
    /// <summary>
    /// Answers resource loads for our item paths ahead of the game's loader, and passes
    /// everything else on to the loader that was installed before it.
    /// </summary>
    internal class SockResources : ResourcesAPI
    {
        /// <summary>
        /// The loader that was active when Install last ran; null means Unity's own.
        /// </summary>
        private static ResourcesAPI previous;
        private static SockResources instance;
        /// <summary>
        /// Counts nested forwards. While it is above zero, a load coming back into this loader goes
        /// straight to Unity's default, so a chain that leads back here can't recurse.
        /// </summary>
        private static int depth;

        /// <summary>
        /// Looked up by reflection because Load is protected. If the lookup fails it is null, and
        /// forwarding is skipped.
        /// </summary>
        private static readonly MethodInfo LoadMethod = AccessTools.Method(typeof(ResourcesAPI),
            "Load", new Type[] { typeof(string), typeof(Type) });

        public static void Install()
        {
            ResourcesAPI current = ResourcesAPI.overrideAPI;
            if (current != null && current == instance) return;

            // When Check reinstalls, the replacement loader becomes previous, so other loads still
            // pass through it after ours.
            previous = current;
            if (instance == null) instance = new SockResources();
            ResourcesAPI.overrideAPI = instance;
            if (current != null)
                Plugin.Log.LogInfo("Item loader: chained after " + Describe(current) + ".");
        }

        private static string Describe(ResourcesAPI api)
        {
            if (api == null) return "nothing";
            Type t = api.GetType();
            return t.FullName + " (" + t.Assembly.GetName().Name + ")";
        }

        /// <summary>
        /// Called on a timer. If another loader has taken over and the thigh highs
        /// no longer load, ours is put back.
        /// </summary>
        public static void Check()
        {
            ResourcesAPI current = ResourcesAPI.overrideAPI;
            if (current != null && current == instance) return;

            // If the thigh highs still load, whatever replaced the loader still
            // passes things along, and it's left alone.
            bool ok = false;
            // Probes with the pink id, which Template always answers when the request reaches this
            // loader.
            try { ok = Resources.Load("thighhighs_pink") != null; }
            catch (Exception) { }
            if (ok) return;

            Plugin.Log.LogWarning("Another mod, " + Describe(current) + ", replaced the game's item loader without passing items "
                + "along, so the thigh highs went missing. Putting them back.");
            Install();
        }

        protected override UnityEngine.Object Load(string path, Type systemTypeInstance)
        {
            // Ours, when a GameObject may be asked for.
            if (Socks.IsOurs(path))
            {
                // Answers a null type or any type a GameObject fits, such as Object or GameObject.
                // A request for a Sprite or other type falls through.
                if (systemTypeInstance == null || systemTypeInstance.IsAssignableFrom(typeof(GameObject)))
                {
                    try
                    {
                        UnityEngine.Object made = Socks.Template(path);
                        if (made != null) return made;
                    }
                    catch (Exception ex)
                    {
                        Plugin.Log.LogError("Couldn't create the thigh highs: " + ex);
                    }
                }
            }

            // Everything else goes to the loader that was there before, through
            // reflection since Load is protected; depth keeps a loop back into this
            // loader from recursing.
            if (depth > 0 || previous == null || LoadMethod == null) return base.Load(path, systemTypeInstance);
            depth++;
            // Invoke wraps a thrown exception in TargetInvocationException, which is why the inner
            // message is logged below. finally puts depth back either way.
            try { return (UnityEngine.Object)LoadMethod.Invoke(previous, new object[] { path, systemTypeInstance }); }
            catch (Exception ex)
            {
                // If the previous loader fails, the game's own answer is used instead.
                Plugin.Log.LogWarning("The item loader of " + Describe(previous) + " failed for " + path + ": "
                    + (ex.InnerException != null ? ex.InnerException.Message : ex.Message));
                return base.Load(path, systemTypeInstance);
            }
            finally { depth--; }
        }
    }
}
