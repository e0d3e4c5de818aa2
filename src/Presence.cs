/*
 * Works out who is in the lobby and passes departures to the store. Current merges the game's
 * player scripts with the Steam lobby member list and removes anyone in the shared left set.
 * PlayerLeft adds to that set as other players disconnect, Joined removes a returning player from
 * it, and YouLeft records everyone still present and then clears the set. The patch classes below
 * drive these calls from the game's disconnect methods.
 */
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using HarmonyLib;
using Steamworks;

namespace RecentPlayers
{
    /// <summary>
    /// Tracks who is in the current lobby and who has already left it.
    /// </summary>
    internal static class Presence
    {
        /// <summary>
        /// Ids seen leaving since the local player last left a lobby; Current subtracts them, so a
        /// recorded departure stays out of the count even while a list still includes that player.
        /// </summary>
        private static readonly HashSet<ulong> left = new HashSet<ulong>();

        /// <summary>Everyone currently in the lobby (or in game, still listed by StartOfRound), minus those seen leaving.</summary>
        public static HashSet<ulong> Current()
        {
            HashSet<ulong> ids = new HashSet<ulong>();
            try
            {
                StartOfRound sor = StartOfRound.Instance;
                // Empty slots (id 0) and players who disconnected mid-game are skipped, while dead
                // players still count as present.
                if (sor != null && sor.allPlayerScripts != null)
                {
                    foreach (PlayerControllerB player in sor.allPlayerScripts)
                        if (player != null && player.playerSteamId != 0
                            && (player.isPlayerControlled || player.isPlayerDead) && !player.disconnectedMidGame)
                            ids.Add(player.playerSteamId);
                }
                GameNetworkManager nm = GameNetworkManager.Instance;
                // Lobby members are added as well, and the HashSet drops ids that both sources
                // report.
                if (nm != null && nm.currentLobby.HasValue)
                    foreach (Steamworks.Friend friend in nm.currentLobby.Value.Members)
                        ids.Add(friend.Id.Value);
            }
            catch (Exception e)
            {
                Mod.Log.LogWarning("Could not read who is in the lobby: " + e.Message);
            }
            // Runs even after an exception, so a partial result is still filtered.
            ids.ExceptWith(left);
            return ids;
        }

        public static void Joined(ulong steamId)
        {
            left.Remove(steamId);
        }

        public static void PlayerLeft(ulong steamId)
        {
            // Zero is the prefix's default when no id could be read, so nothing is recorded.
            if (steamId == 0)
                return;
            left.Add(steamId);
            Mod.Store.Left(new[] { steamId });
            RecentPlayersMenu.RefreshIfOpen();
        }

        public static void YouLeft()
        {
            // Current is read before the set is cleared; clearing first would count players who
            // already left as present.
            HashSet<ulong> everyone = Current();
            left.Clear();
            Mod.Store.Left(everyone);
            RecentPlayersMenu.RefreshIfOpen();
        }
    }

    /// <summary>
    /// A player's departure, seen through StartOfRound.OnPlayerDC.
    /// </summary>
    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.OnPlayerDC))]
    internal static class PlayerLeftPatch
    {
        /// <summary>
        /// Captures the slot's Steam id before OnPlayerDC runs and hands it to the postfix through
        /// __state.
        /// </summary>
        private static void Prefix(StartOfRound __instance, int playerObjectNumber, out ulong __state)
        {
            __state = 0;
            try
            {
                PlayerControllerB[] players = __instance.allPlayerScripts;
                // An index out of range or a null slot leaves the id at 0, which PlayerLeft
                // ignores.
                if (players != null && playerObjectNumber >= 0 && playerObjectNumber < players.Length
                    && players[playerObjectNumber] != null)
                    __state = players[playerObjectNumber].playerSteamId;
            }
            catch (Exception e)
            {
                Mod.Log.LogError("PlayerLeftPatch: " + e);
            }
        }

        private static void Postfix(ulong __state)
        {
            try
            {
                if (SteamIsMe(__state))
                    return;         // our own departure is YouLeftPatch's job
                Presence.PlayerLeft(__state);
            }
            catch (Exception e)
            {
                Mod.Log.LogError("PlayerLeftPatch: " + e);
            }
        }

        private static bool SteamIsMe(ulong id)
        {
            // When the Steam client is not valid, no id is treated as the local player.
            return SteamClient.IsValid && id == SteamClient.SteamId.Value;
        }
    }

    /// <summary>Leaving the lobby: everyone still in it is recorded as left.</summary>
    [HarmonyPatch(typeof(GameNetworkManager), nameof(GameNetworkManager.Disconnect))]
    internal static class YouLeftPatch
    {
        /// <summary>
        /// Runs before Disconnect, so Current sees the lobby and player list as they were before
        /// leaving.
        /// </summary>
        private static void Prefix()
        {
            try
            {
                Presence.YouLeft();
            }
            catch (Exception e)
            {
                Mod.Log.LogError("YouLeftPatch: " + e);
            }
        }
    }
}
