/*
 * The one plug-in the tests share. A process claims the mod once and applies its patches once, so
 * it is loaded a single time, as BepInEx loads it, into a temporary game folder whose config holds
 * an earlier (legacy) history for the import; the tests then run one at a time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using RecentPlayers.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RecentPlayers.Tests
{
    internal static class Game
    {
        public static readonly string Dir = Directory.CreateTempSubdirectory("recent-players").FullName;
        public static readonly string Config = Path.Combine(Dir, "BepInEx", "config");
        public static readonly string LegacyFile = Path.Combine(Config, "talvitor_recent-players.json");
        public static readonly Host Host;
        public static readonly string LoadLog;

        static Game()
        {
            Directory.CreateDirectory(Config);
            WriteHistory(LegacyFile, "Old friend");
            Host host = null;
            LoadLog = Output(() => host = new Host(Dir));
            Host = host;
        }

        /// <summary>A history file holding one player, id 7, last seen long ago.</summary>
        public static void WriteHistory(string path, string name)
        {
            File.WriteAllText(path, "{\"players\":[{\"steamId\":\"7\",\"username\":\"" + name
                + "\",\"lastSeenUtc\":\"2020-01-01T00:00:00.0000000Z\"}]}");
        }

        /// <summary>What the action printed.</summary>
        public static string Output(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>Runs the action with a fresh, empty store in place of the shared one, and returns that store.</summary>
        public static RecentPlayersStore WithFreshStore(Action action)
        {
            RecentPlayersStore shared = Mod.Store;
            Mod.Store = new RecentPlayersStore(Path.Combine(Directory.CreateTempSubdirectory().FullName, "players.json"), Mod.MaxPlayers);
            try
            {
                action();
                return Mod.Store;
            }
            finally
            {
                Mod.Store = shared;
            }
        }

        /// <summary>The player as the shared history file holds them, or null.</summary>
        public static RecentPlayer Saved(ulong steamId)
        {
            string text = File.ReadAllText(Path.Combine(Config, Mod.DataFileName));
            return JsonConvert.DeserializeObject<RecentPlayersFile>(text).players.FirstOrDefault(p => p.steamId == steamId.ToString());
        }

        /// <summary>Moves the stored player's last seen far back, so an update to now shows.</summary>
        public static void SeenLongAgo(ulong steamId)
        {
            Stored(steamId).lastSeenUtc = "2020-01-01T00:00:00.0000000Z";
        }

        public static bool SeenNow(ulong steamId)
        {
            DateTime seen = DateTime.Parse(Stored(steamId).lastSeenUtc, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return DateTime.UtcNow - seen < TimeSpan.FromMinutes(1);
        }

        private static RecentPlayer Stored(ulong steamId) => Mod.Store.Players.First(p => p.steamId == steamId.ToString());

        /// <summary>Opens the quick menu, which also hides any panel left open, and shows the screen.</summary>
        public static void OpenRecentPlayers()
        {
            Host.QuickMenu.OpenQuickMenu();
            Assert.True(Host.Click("Recent players"));
        }
    }
}
