/*
 * Does the host's part so the plug-in can run here: BepInEx's, which sets its paths and adds the
 * plug-in to a GameObject, then the game's, which creates its managers after the plug-in (so the
 * quick menu's Start runs patched) and calls them as it would in play.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using GameNetcodeStuff;
using Steamworks;
using Steamworks.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RecentPlayers.Example
{
    /// <summary>BepInEx and the game around one loaded plug-in.</summary>
    public class Host
    {
        public readonly GameNetworkManager Network;
        public readonly StartOfRound Round;
        public readonly QuickMenuManager QuickMenu;
        private ulong nextLobbyId = 109775240000000001;

        public Host(string gameDir)
        {
            LoadPlugin(gameDir);
            Network = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
            Round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            QuickMenu = new GameObject("QuickMenuManager").AddComponent<QuickMenuManager>();
        }

        /// <summary>As BepInEx does: its paths, then the plug-in on a GameObject of its own, which runs Awake.</summary>
        public static void LoadPlugin(string gameDir)
        {
            Paths.GameRootPath = gameDir;
            Paths.ConfigPath = Path.Combine(gameDir, "BepInEx", "config");
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        /// <summary>Steam runs, signed in as this local player, with the overlay on.</summary>
        public static void SignIn(ulong steamId)
        {
            SteamClient.IsValid = true;
            SteamClient.SteamId = steamId;
            SteamUtils.IsOverlayEnabled = true;
        }

        /// <summary>Steam answers the game's request for a lobby through its private callback.</summary>
        public Lobby CreateLobby()
        {
            Lobby lobby = new Lobby(nextLobbyId++);
            typeof(GameNetworkManager).GetMethod("SteamMatchmaking_OnLobbyCreated", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Network, new object[] { Result.OK, lobby });
            return lobby;
        }

        /// <summary>The player takes the slot and the lobby, and the game lists them in the quick menu.</summary>
        public void Join(int slot, ulong steamId, string name)
        {
            PlayerControllerB player = Round.allPlayerScripts[slot];
            player.playerSteamId = steamId;
            player.isPlayerControlled = true;
            Network.currentLobby?.AddMember(steamId);
            QuickMenu.AddUserToPlayerList(steamId, name, slot);
        }

        /// <summary>The slot's player disconnects and leaves the lobby; returns their id.</summary>
        public ulong Leave(int slot)
        {
            ulong steamId = Round.allPlayerScripts[slot].playerSteamId;
            Round.OnPlayerDC(slot, (ulong)slot);
            Network.currentLobby?.RemoveMember(steamId);
            return steamId;
        }

        /// <summary>Clicks the first button on screen whose label holds the text; false when there is none.</summary>
        public bool Click(string text)
        {
            Button button = QuickMenu.GetComponentsInChildren<Button>()
                .FirstOrDefault(b => b.interactable && Label(b).Contains(text, StringComparison.OrdinalIgnoreCase));
            // Tested before the click, which may destroy the button (Back does).
            if (button == null)
                return false;
            button.onClick.Invoke();
            return true;
        }

        /// <summary>Every text on screen in hierarchy order, a button's label in brackets.</summary>
        public IEnumerable<string> Screen()
        {
            return QuickMenu.GetComponentsInChildren<TMP_Text>()
                .Select(t => t.GetComponentInParent<Button>() != null ? "[" + t.text + "]" : t.text);
        }

        private static string Label(Button button) => button.GetComponentInChildren<TMP_Text>(true)?.text ?? "";
    }
}
