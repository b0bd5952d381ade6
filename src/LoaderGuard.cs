/*
 * Creates a hidden object that survives scene loads. Every three seconds of unscaled time it asks
 * SockResources.Check to restore the loader, ignoring any error.
 */
using System;
using UnityEngine;

namespace ThighHighsRevamped
{
    /// <summary>
    /// Checks every few seconds that the item loader still hands out the thigh
    /// highs, and puts ours back if it doesn't.
    /// </summary>
    internal class LoaderGuard : MonoBehaviour
    {
        public static void Start()
        {
            var go = new GameObject("ThighHighsLoaderGuard");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<LoaderGuard>();
        }

        private float next;

        private void Update()
        {
            if (Time.unscaledTime < next) return;
            // Unscaled time keeps the checks going while the time scale is zero.
            next = Time.unscaledTime + 3f;

            try { SockResources.Check(); } catch (Exception) { }
        }
    }
}
