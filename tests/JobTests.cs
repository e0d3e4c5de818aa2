/*
 * One short test for each job the plug-in does, through the plug-in as BepInEx loads it and the
 * game's methods called as the game calls them, so the Harmony patches run.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using RecentPlayers.Example;
using Steamworks;
using Steamworks.Data;
using Xunit;

namespace RecentPlayers.Tests
{
    /// <summary>
    /// Every test shares the one Host and Mod loaded by Game and runs one at a time, and state such
    /// as recorded players and open lobbies carries over between tests, so each test uses Steam ids
    /// (901 to 905) that no other test records.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void LoadingStartsTheModOnTheConfigFolder()
        {
            // The load log is captured once, by Game's static constructor, so this checks the
            // first and only startup, with the data file placed in the shared config folder.
            Assert.Contains("[Info   :Recent Players] Loaded talvitor_recent-players v1.0.6. Recent players file: "
                + Path.Combine(Game.Config, Mod.DataFileName), Game.LoadLog);
            // "Old friend" exists only in the legacy file written before loading, so finding it in
            // the live store shows the import ran at startup.
            Assert.Contains(Mod.Store.Players, p => p.username == "Old friend");
            // Only patches whose owners include Mod.Guid are counted, so patches from other owners
            // don't change it; adding or removing a patch in the mod means changing the 8.
            Assert.Equal(8, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(Mod.Guid)));
        }

        [Fact]
        public void TheStandaloneBuildMakesThePluginStepAside()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // Both files are empty, since only their names in the folder matter here.
            File.WriteAllText(Path.Combine(dir, "version.dll"), "");
            File.WriteAllText(Path.Combine(dir, "mod_talvitor_recent-players_v1.dll"), "");
            string log = Game.Output(() => Host.LoadPlugin(dir));
            Assert.Contains("Standalone build found in " + dir + "; this BepInEx copy is not starting.", log);
            // The standalone check must come before the already-running check: the mod is already
            // claimed in this process, so a later standalone check would log "Already running"
            // instead.
            Assert.DoesNotContain("Already running", log);
        }

        [Fact]
        public void OnlyTheFirstLoaderStartsTheMod()
        {
            RecentPlayersStore store = Mod.Store;
            string log = Game.Output(() => Host.LoadPlugin(Game.Dir));
            Assert.Contains("Already running from the BepInEx build; this BepInEx copy is not starting.", log);
            Assert.Same(store, Mod.Store);
            // The claim from the first load is still held, so any later claimant is refused.
            Assert.False(Mod.TryClaim("Standalone"));
        }

        [Fact]
        public void AnEarlierHistoryIsImportedOnFirstRun()
        {
            Assert.Contains("Imported recent players from " + Game.LegacyFile, Game.LoadLog);
            // Saved reads the file on disk, so this also shows the import was written out and not
            // only held in memory.
            Assert.Equal("Old friend", Game.Saved(7).username);
        }

        [Fact]
        public void OtherPlayersTheGameListsAreRecorded()
        {
            Host.SignIn(900);
            Game.Host.Join(1, 901, "Alice");
            Game.Host.QuickMenu.AddUserToPlayerList(900, "Me", 0);
            // The sign-in is undone before the assertions, so a failing assertion can't leave
            // later tests signed in.
            SteamClient.IsValid = false;
            Assert.Equal("Alice", Game.Saved(901).username);
            // Players[0] is the newest encounter, so adding the local player "Me" afterwards did
            // not put 900 ahead of Alice.
            Assert.Equal("901", Mod.Store.Players[0].steamId);
            Assert.Null(Game.Saved(900));
        }

        [Fact]
        public void APlayerWhoLeavesIsMarkedLeftUntilTheyJoinAgain()
        {
            Game.Host.CreateLobby();
            Game.Host.Join(2, 902, "Bob");
            // Backdating means SeenNow can pass only if the disconnect itself stamped the player
            // as seen.
            Game.SeenLongAgo(902);
            // Still a lobby member: the game frees the slot before Steam drops the member.
            Game.Host.Round.OnPlayerDC(2, 2);
            Assert.True(Game.SeenNow(902));
            // Bob is no longer present even though he may still be a lobby member, and the next
            // Join makes him present again.
            Assert.DoesNotContain(902UL, Presence.Current());
            Game.Host.Join(2, 902, "Bob");
            Assert.Contains(902UL, Presence.Current());
        }

        [Fact]
        public void LeavingTheLobbyRecordsEveryoneStillPresent()
        {
            Game.Host.CreateLobby();
            Game.Host.Join(3, 903, "Cleo");
            Game.SeenLongAgo(903);
            // Cleo is never disconnected alone, so only the lobby-wide leave can refresh her time.
            Game.Host.Network.Disconnect();
            Assert.True(Game.SeenNow(903));
        }

        [Fact]
        public void TheLobbyKeepsDmodsAtF()
        {
            Lobby lobby = Game.Host.CreateLobby();
            Assert.Equal("f", lobby.GetData("dmods"));
            lobby.SetData("dmods", "t");
            lobby.SetData("name", "t");
            // A later write of "t" to dmods doesn't stick, while other keys such as name change as
            // usual.
            Assert.Equal("f", lobby.GetData("dmods"));
            Assert.Equal("t", lobby.GetData("name"));
        }

        [Fact]
        public void TheRecentPlayersScreenListsPlayersAndGoesBack()
        {
            Game.Host.CreateLobby();
            Game.Host.Join(1, 904, "Dana");
            Game.Host.QuickMenu.OpenQuickMenu();
            // The rows are copied before the click, so Back can be compared against them exactly.
            string[] menu = Game.Host.Screen().ToArray();
            Assert.True(Game.Host.Click("Recent players"));
            string[] panel = Game.Host.Screen().ToArray();
            Assert.Contains("Recent players", panel);
            Assert.Contains("[> <noparse>Dana</noparse> <size=0.8775em>(now)</size>]", panel);
            // Old friend was last seen in 2020, so the label is a day count that grows every day;
            // only its start and end are checked.
            Assert.Contains(panel, l => l.StartsWith("[> <noparse>Old friend</noparse>") && l.EndsWith(" days)</size>]"));
            Assert.DoesNotContain("[Resume]", panel);
            Assert.True(Game.Host.Click("Back"));
            Assert.Equal(menu, Game.Host.Screen());
        }

        [Fact]
        public void ClickingAPlayerOpensTheirProfile()
        {
            Game.OpenRecentPlayers();
            // Without a valid Steam client the click prints a browser address; once signed in, the
            // same click goes to the Steam overlay instead.
            string browser = Game.Output(() => Game.Host.Click("Old friend"));
            Host.SignIn(900);
            string overlay = Game.Output(() => Game.Host.Click("Old friend"));
            SteamClient.IsValid = false;
            Assert.Contains("Opening in the browser: https://steamcommunity.com/profiles/7", browser);
            Assert.Contains("Opening in the Steam overlay: steamid 7", overlay);
        }
    }
}
