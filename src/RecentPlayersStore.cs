/*
 * Plain data shapes of the saved file: a mod name/version block plus a list of players, each
 * holding a Steam ID, username and last-seen UTC timestamp string.
 */
using System.Collections.Generic;

namespace RecentPlayers
{
    public class RecentPlayersFile
    {
        public ModInfo mod = new ModInfo();
        public List<RecentPlayer> players = new List<RecentPlayer>();
    }

    public class ModInfo
    {
        public string name = "talvitor_recent-players";
        public string version = "1.0.6";
    }

    public class RecentPlayer
    {
        public string steamId;
        public string username;
        public string lastSeenUtc;
    }
}
