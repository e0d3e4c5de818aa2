/*
 * Hooks the quick menu's AddUserToPlayerList to record every other player it is given. The postfix
 * takes the Steam id and name from the raw arguments and tags them with the current lobby id. It
 * then removes the player from the left set and stores the encounter.
 */
using System;
using HarmonyLib;
using Steamworks;

namespace RecentPlayers
{
    /// <summary>
    /// Records every other player the game adds to the quick menu's player list,
    /// together with the lobby they were met in.
    /// </summary>
    [HarmonyPatch(typeof(QuickMenuManager), "AddUserToPlayerList")]
    internal static class RecordPlayerPatch
    {
        private static void Postfix(object[] __args)
        {
            try
            {
                // The arguments are read untyped; the first one must be a boxed ulong, or the call
                // is ignored.
                if (__args.Length < 2 || !(__args[0] is ulong steamId))
                    return;
                // The name is null when the second argument is not a string.
                string name = __args[1] as string;
                if (SteamClient.IsValid && steamId == SteamClient.SteamId.Value)
                    return;
                GameNetworkManager nm = GameNetworkManager.Instance;
                // Zero stands for no current lobby.
                ulong lobbyId = nm != null && nm.currentLobby.HasValue ? nm.currentLobby.Value.Id.Value : 0;
                Presence.Joined(steamId);
                Mod.Store.Encounter(steamId, name, lobbyId);
                RecentPlayersMenu.RefreshIfOpen();
            }
            catch (Exception e)
            {
                Mod.Log.LogError("RecordPlayerPatch: " + e);
            }
        }
    }
}
