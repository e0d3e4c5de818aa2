/*
 * Ties the recent players menu to the quick menu's life cycle: it attaches on Start and again on
 * every open, and it hides the menu on both open and close.
 */
using System;
using HarmonyLib;

namespace RecentPlayers
{
    /// <summary>Attaches the recent players menu to the quick menu once it starts.</summary>
    [HarmonyPatch(typeof(QuickMenuManager), "Start")]
    internal static class QuickMenuStartPatch
    {
        private static void Postfix(QuickMenuManager __instance)
        {
            SafeAttach(__instance);
        }

        /// <summary>
        /// Shared by the Start and open patches, so an attach error is logged rather than thrown
        /// into the game's method.
        /// </summary>
        internal static void SafeAttach(QuickMenuManager qm)
        {
            try
            {
                RecentPlayersMenu.Attach(qm);
            }
            catch (Exception e)
            {
                Mod.Log.LogError("Menu attach failed: " + e);
            }
        }
    }

    /// <summary>Makes sure the menu is attached when the quick menu opens, starting hidden.</summary>
    [HarmonyPatch(typeof(QuickMenuManager), "OpenQuickMenu")]
    internal static class QuickMenuOpenPatch
    {
        private static void Postfix(QuickMenuManager __instance)
        {
            // Attaching again on each open means the menu still appears if the attach at Start
            // failed.
            QuickMenuStartPatch.SafeAttach(__instance);
            // Hiding after the attach makes the menu start hidden every time the quick menu opens.
            RecentPlayersMenu.Hide();
        }
    }

    /// <summary>Hides the menu together with the quick menu.</summary>
    [HarmonyPatch(typeof(QuickMenuManager), "CloseQuickMenu")]
    internal static class QuickMenuClosePatch
    {
        private static void Postfix()
        {
            RecentPlayersMenu.Hide();
        }
    }
}
