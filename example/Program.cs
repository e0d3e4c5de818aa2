/*
 * Tries the plug-in here: `dotnet run --project example -- <game folder>` loads it as BepInEx
 * would, then reads commands from standard input, one a line, each doing one thing the game or
 * Steam does, and prints what comes of it. The plug-in's own log lines show as BepInEx's.
 */
using System;
using System.IO;
using System.Linq;
using Steamworks.Data;

namespace RecentPlayers.Example
{
    internal static class Program
    {
        private const string Usage = "Commands: steam <id> | host | data <key> <value> | join <slot> <steamId> <name> | leave <slot>"
            + " | disconnect | open | close | click <text> | screen";

        /// <summary>
        /// The game folder is the first argument made absolute, or "game" under the working
        /// directory when none is given. It is created when absent, before Host points BepInEx's
        /// paths under it and loads the plug-in.
        /// </summary>
        private static void Main(string[] args)
        {
            string gameDir = Path.GetFullPath(args.Length > 0 ? args[0] : "game");
            Directory.CreateDirectory(gameDir);
            Host host = new Host(gameDir);
            Console.WriteLine(Usage);
            string line;
            // ReadLine gives null once standard input ends, so piped commands all run and then the
            // program exits.
            while ((line = Console.ReadLine()) != null)
            {
                // Runs of spaces fold together, so a blank line gives no words, FirstOrDefault
                // yields null and the default case prints the usage.
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    Run(host, words);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
                {
                    // A number that does not parse or fit, a missing argument ("leave" alone reads
                    // words[1]) or a slot past the four (leave 7 indexes allPlayerScripts[7])
                    // prints the usage and keeps reading. Any other exception ends the program.
                    Console.WriteLine(Usage);
                }
            }
        }

        private static void Run(Host host, string[] words)
        {
            // What follows the command and, for join, the slot and id: a name or label may hold spaces.
            string rest = string.Join(" ", words.Skip(1)), name = string.Join(" ", words.Skip(3));
            // A case whose when-guard fails, such as data with one value, join with too few words
            // or click with no text, falls to default and prints the usage.
            switch (words.FirstOrDefault())
            {
                case "steam":
                    Host.SignIn(ulong.Parse(words[1]));
                    Console.WriteLine("Steam is running as " + words[1] + ", overlay on.");
                    break;
                // Each host takes the next lobby id and becomes the current lobby, replacing any
                // earlier one.
                case "host":
                    PrintLobby(host.CreateLobby());
                    break;
                case "data" when words.Length == 3:
                    // SetData on the unwrapped copy reaches the lobby itself, because the
                    // Steamworks stub keeps data by lobby id.
                    if (host.Network.currentLobby is Lobby lobby)
                    {
                        lobby.SetData(words[1], words[2]);
                        PrintLobby(lobby);
                    }
                    else
                        Console.WriteLine("No lobby: host one first.");
                    break;
                // For "join 2 42 Ann Lee", the slot is 2, the id is 42 and the name is "Ann Lee".
                case "join" when words.Length >= 4:
                    host.Join(int.Parse(words[1]), ulong.Parse(words[2]), name);
                    Console.WriteLine(name + " joined slot " + words[1] + ".");
                    break;
                case "leave":
                    // Leave reads the id before OnPlayerDC sets it to 0, so the line names who
                    // left.
                    Console.WriteLine(host.Leave(int.Parse(words[1])) + " left slot " + words[1] + ".");
                    break;
                case "disconnect":
                    host.Network.Disconnect();
                    Console.WriteLine("You left the lobby.");
                    break;
                case "open":
                    host.QuickMenu.OpenQuickMenu();
                    Console.WriteLine("Quick menu open.");
                    break;
                case "close":
                    host.QuickMenu.CloseQuickMenu();
                    Console.WriteLine("Quick menu closed.");
                    break;
                case "click" when rest.Length > 0:
                    if (!host.Click(rest))
                        Console.WriteLine("No button on screen says \"" + rest + "\".");
                    break;
                case "screen":
                    foreach (string label in host.Screen())
                        Console.WriteLine("  " + label);
                    break;
                default:
                    Console.WriteLine(Usage);
                    break;
            }
        }

        private static void PrintLobby(Lobby lobby)
        {
            Console.WriteLine("Lobby " + lobby.Id + ": " + string.Join(", ", lobby.Data.Select(d => d.Key + "=" + d.Value)));
        }
    }
}
