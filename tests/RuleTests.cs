/*
 * The rules the jobs rest on: the store's order and limit, which earlier file an import takes, and
 * the recent players screen's edge cases.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace RecentPlayers.Tests
{
    public class RuleTests
    {
        [Fact]
        public void TheStoreKeepsTheMostRecentPlayersNewestFirst()
        {
            // A private temp file keeps these writes away from the shared history.
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "players.json");
            RecentPlayersStore store = new RecentPlayersStore(path, 10);
            for (ulong id = 1; id <= 11; id++)
                store.Encounter(id, "P" + id, 0);
            Assert.Equal(10, store.Players.Count);
            Assert.DoesNotContain(store.Players, p => p.steamId == "1");
            // A null name keeps the stored "P5" while still moving 5 to the front.
            store.Encounter(5, null, 0);
            Assert.Equal(("5", "P5"), (store.Players[0].steamId, store.Players[0].username));
            // Each known id is moved to the front in turn, so 4 ends up ahead of 3; 99 is unknown
            // and is not added, otherwise it would lead the list.
            store.Left(new ulong[] { 3, 4, 99 });
            Assert.Equal(new[] { "4", "3", "5", "11", "10" }, store.Players.Take(5).Select(p => p.steamId));
            RecentPlayersStore reread = new RecentPlayersStore(path, 10);
            // A second store loading the same path shows that every change was saved, with order
            // and names kept.
            reread.Load();
            Assert.Equal(store.Players.Select(p => p.steamId + p.username), reread.Players.Select(p => p.steamId + p.username));
        }

        [Fact]
        public void ImportTakesTheBestFileOfTheFirstFolderThatHasOne()
        {
            string first = Directory.CreateTempSubdirectory().FullName;
            string second = Directory.CreateTempSubdirectory().FullName;
            Game.WriteHistory(Path.Combine(second, "mod_recent-players_v2.json"), "v2");
            Game.WriteHistory(Path.Combine(second, "mod_recent-players_v1.json"), "v1");
            File.SetLastWriteTimeUtc(Path.Combine(second, "mod_recent-players_v1.json"), new System.DateTime(2020, 1, 1));
            // Only the second folder has files; v2 wins over v1, whose write time is set back to
            // 2020.
            Assert.Equal("v2", Import(first, second));
            Game.WriteHistory(Path.Combine(second, "talvitor_recent-players.json"), "legacy");
            Assert.Equal("legacy", Import(first, second));
            Game.WriteHistory(Path.Combine(second, "mod_talvitor_recent-players.json"), "current");
            // The legacy name beat both versioned files, and the current name now beats the legacy
            // one.
            Assert.Equal("current", Import(first, second));
            Game.WriteHistory(Path.Combine(first, "mod_recent-players_v1.json"), "first folder");
            // Any file in the first folder wins, even a v1 name, over better files in later
            // folders.
            Assert.Equal("first folder", Import(first, second));
        }

        /// <summary>Init's import step alone, into a fresh store, since a second Init would patch twice.</summary>
        private static string Import(params string[] dirs)
        {
            // The method is private and static, so it is reached by reflection; the folder array
            // goes in as a single argument.
            MethodInfo import = typeof(Mod).GetMethod("ImportOldHistory", BindingFlags.NonPublic | BindingFlags.Static);
            // The fresh store starts empty, so the first player can only be the one just imported.
            return Game.WithFreshStore(() => import.Invoke(null, new object[] { dirs })).Players[0].username;
        }

        [Fact]
        public void TheScreenSaysSoWhenNoPlayersAreKnown()
        {
            Game.WithFreshStore(() =>
            {
                Game.OpenRecentPlayers();
                // The first two rows are skipped, and what remains must be exactly the title and
                // the empty message.
                Assert.Equal(new[] { "Recent players", "> No recent players yet" }, Game.Host.Screen().Skip(2));
            });
        }

        [Fact]
        public void ReopeningTheQuickMenuBringsBackItsRows()
        {
            Game.Host.QuickMenu.OpenQuickMenu();
            string[] menu = Game.Host.Screen().ToArray();
            Assert.True(Game.Host.Click("Recent players"));
            Game.Host.QuickMenu.CloseQuickMenu();
            Game.Host.QuickMenu.OpenQuickMenu();
            // Closing the quick menu while the panel is shown, then reopening it, must show the
            // menu's own rows and not the panel.
            Assert.Equal(menu, Game.Host.Screen());
        }

        [Fact]
        public void APlayerJoiningWhileOpenIsListedWithTheirNameAsLiteralText()
        {
            Game.OpenRecentPlayers();
            Game.Host.Join(3, 905, "a</NoParse><b>");
            // The name's closing tag, in mixed case, is removed, leaving "a<b>" inside noparse, so
            // the name can't end the literal text early.
            Assert.Contains(Game.Host.Screen(), l => l.StartsWith("[> <noparse>a<b></noparse>"));
        }
    }
}
