/*
 * Plain data shapes of the saved file: a mod name/version block plus a list of players, each
 * holding a Steam ID, username and last-seen UTC timestamp string.
 * RecentPlayersStore keeps that list, most recently seen first, and writes the whole file after
 * every change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace RecentPlayers
{
    public class RecentPlayersFile
    {
        public ModInfo mod = new ModInfo();
        public List<RecentPlayer> players = new List<RecentPlayer>();
    }

    public class ModInfo
    {
        public string name = Mod.ModName;
        public string version = Mod.Version;
    }

    public class RecentPlayer
    {
        public string steamId;
        public string username;
        public string lastSeenUtc;
    }

    /// <summary>The players met, most recently seen first, saved to one JSON file.</summary>
    internal class RecentPlayersStore
    {
        private readonly string path;
        private readonly int maxPlayers;
        private List<RecentPlayer> players = new List<RecentPlayer>();

        public RecentPlayersStore(string path, int maxPlayers)
        {
            this.path = path;
            this.maxPlayers = maxPlayers;
        }

        /// <summary>Most recently seen first, never more than maxPlayers.</summary>
        public IReadOnlyList<RecentPlayer> Players => players;

        public void Load()
        {
            players = File.Exists(path) ? Read(path) : new List<RecentPlayer>();
        }

        /// <summary>Takes an earlier file's players and saves them under this store's own path.</summary>
        public void ImportFrom(string file)
        {
            players = Read(file);
            Save();
        }

        /// <summary>
        /// The player goes first, seen now. The lobby id is accepted but not kept, since the file
        /// has no place for it.
        /// </summary>
        public void Encounter(ulong steamId, string name, ulong lobbyId)
        {
            string id = steamId.ToString(CultureInfo.InvariantCulture);
            RecentPlayer player = players.Find(p => p.steamId == id) ?? new RecentPlayer { steamId = id };
            players.Remove(player);
            // A null name keeps the one stored from an earlier meeting.
            if (name != null)
                player.username = name;
            player.lastSeenUtc = Now();
            players.Insert(0, player);
            Trim(players);
            Save();
        }

        /// <summary>Each stored player among the ids is seen now, so they move to the front in their own order.</summary>
        public void Left(IEnumerable<ulong> steamIds)
        {
            HashSet<string> ids = new HashSet<string>();
            foreach (ulong steamId in steamIds)
                ids.Add(steamId.ToString(CultureInfo.InvariantCulture));
            List<RecentPlayer> seen = players.FindAll(p => ids.Contains(p.steamId));
            string now = Now();
            foreach (RecentPlayer player in seen)
                player.lastSeenUtc = now;
            players.RemoveAll(p => ids.Contains(p.steamId));
            players.InsertRange(0, seen);
            Save();
        }

        private List<RecentPlayer> Read(string file)
        {
            List<RecentPlayer> read = JsonConvert.DeserializeObject<RecentPlayersFile>(File.ReadAllText(file))?.players
                ?? new List<RecentPlayer>();
            Trim(read);
            return read;
        }

        private void Trim(List<RecentPlayer> list)
        {
            if (list.Count > maxPlayers)
                list.RemoveRange(maxPlayers, list.Count - maxPlayers);
        }

        private void Save()
        {
            RecentPlayersFile file = new RecentPlayersFile { players = players };
            File.WriteAllText(path, JsonConvert.SerializeObject(file, Formatting.Indented));
        }

        /// <summary>ISO 8601 round-trip UTC, which TimeAgo parses back.</summary>
        private static string Now()
        {
            return DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
        }
    }
}
