/*
 * Keeps a created lobby's "dmods" data entry at "f". A prefix rewrites the value on every
 * Lobby.SetData call for that key, and a postfix on the game's lobby-created callback writes it
 * again if it is missing or different.
 */
using HarmonyLib;
using Steamworks;
using Steamworks.Data;

namespace RecentPlayers
{
    /// <summary>
    /// Forces the lobby's "dmods" tag to "f" whenever it is written through
    /// Lobby.SetData.
    /// </summary>
    [HarmonyPatch(typeof(Lobby), nameof(Lobby.SetData))]
    internal static class LobbySetDataPatch
    {
        private static void Prefix(string key, ref string value)
        {
            // Other keys pass through unchanged, and because value is by ref, the replacement is
            // what SetData writes.
            if (key == "dmods")
                value = "f";
        }
    }

    /// <summary>
    /// Sets the "dmods" tag again once a lobby has been created. Runs at the lowest
    /// priority so it comes after other postfixes on the same callback.
    /// </summary>
    [HarmonyPatch(typeof(GameNetworkManager), "SteamMatchmaking_OnLobbyCreated")]
    internal static class LobbyCreatedPatch
    {
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(Result result, Lobby lobby)
        {
            try
            {
                // Only successful creations are touched, and the comparison skips a redundant
                // write; the SetData call made here also passes through the prefix above.
                if (result == Result.OK && lobby.GetData("dmods") != "f")
                    lobby.SetData("dmods", "f");
            }
            catch (System.Exception e)
            {
                Mod.Log.LogError("LobbyCreatedPatch: " + e);
            }
        }
    }
}
