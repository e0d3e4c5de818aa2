/*
 * Starts the mod once per process: a loader calls TryClaim, and only if it returns true does it
 * call Init with a data directory and any directories to import from. Init builds the shared Store
 * on the history file, seeds it from an earlier file when that file is absent, loads it, then
 * applies every Harmony-attributed class in the assembly one at a time. ModLogger sends all
 * messages through one delegate, and Log starts as a no-op, so messages logged before a loader
 * installs its own logger are dropped.
 */
using System;
using System.IO;
using HarmonyLib;

namespace RecentPlayers
{
    /// <summary>Logger abstraction so the shared code does not depend on BepInEx types.</summary>
    internal class ModLogger
    {
        /// <summary>
        /// Receives the level ("Info", "Warning" or "Error") and the message, and the loader
        /// decides how each level is shown.
        /// </summary>
        private readonly Action<string, string> write;
        public ModLogger(Action<string, string> write) { this.write = write; }
        public void LogInfo(string message) { Write("Info", message); }
        public void LogWarning(string message) { Write("Warning", message); }
        public void LogError(string message) { Write("Error", message); }

        private void Write(string level, string message)
        {
            // Any exception from the delegate is swallowed, so logging can never break the
            // start-up or patch code that calls it.
            try { write(level, message); }
            catch { }
        }
    }

    /// <summary>
    /// Shared start-up for this mod.
    ///
    /// Only one loader ever runs the mod: a standalone loader (it ships a
    /// version.dll, which only it installs) wins over any companion BepInEx plugin,
    /// and whichever loader starts first claims the slot.
    /// </summary>
    internal static class Mod
    {
        /// <summary>Unique to this mod so two mods using this template can never collide.</summary>
        public const string Guid = "recentplayers";
        public const string Name = "Recent Players";

        public const string ModName = "talvitor_recent-players";
        public const string Version = "1.0.6";
        public const int MaxPlayers = 10;
        public const string DataFileName = "mod_" + ModName + ".json";

        /// <summary>
        /// Stored as AppDomain data rather than a static field, because each loaded copy of this
        /// assembly has its own statics but all copies share the one AppDomain.
        /// </summary>
        private const string RunningKey = ModName + ".running";

        internal static ModLogger Log = new ModLogger((l, m) => { });
        internal static RecentPlayersStore Store;

        /// <summary>Marks a loader as having started the mod in this process. False means another loader already owns it.</summary>
        public static bool TryClaim(string loader)
        {
            AppDomain domain = AppDomain.CurrentDomain;
            // Locking on the domain object, which every copy shares, makes the check and the set
            // one step, so two loaders starting at the same moment cannot both claim.
            lock (domain)
            {
                // The stored value is the name of the loader that won, such as "BepInEx", and is
                // used here only in the log message.
                if (domain.GetData(RunningKey) is string current)
                {
                    Log.LogInfo("Already running from the " + current + " build; this " + loader + " copy is not starting.");
                    return false;
                }
                domain.SetData(RunningKey, loader);
                return true;
            }
        }

        /// <summary>Applies this assembly's Harmony patches. Call once a loader has claimed.</summary>
        public static void Init(string dataDir, params string[] importDirs)
        {
            Directory.CreateDirectory(dataDir);
            string dataFile = Path.Combine(dataDir, DataFileName);
            Store = new RecentPlayersStore(dataFile, MaxPlayers);
            // Checked before Load creates or reads anything, so the import happens only while no
            // file exists under the current name.
            if (!File.Exists(dataFile))
            {
                // First run under this name: seed from any earlier file, current name,
                // legacy name or a versioned one (mod_recent-players_v*.json).
                string[] dirs = new string[importDirs.Length + 1];
                // The data directory goes first so it is searched before the import directories;
                // the BepInEx loader passes the same folder for both, so that folder is simply
                // searched twice.
                dirs[0] = dataDir;
                importDirs.CopyTo(dirs, 1);
                ImportOldHistory(dirs);
            }
            Store.Load();
            Harmony harmony = new Harmony(Guid);
            foreach (Type type in typeof(Mod).Assembly.GetTypes())
            {
                // Only classes carrying HarmonyPatch directly are processed, because inherited
                // attributes are not counted.
                if (type.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0)
                    continue;
                // Each class is patched in its own try, so one patch that fails is logged and the
                // rest are still applied.
                try { harmony.CreateClassProcessor(type).Patch(); }
                catch (Exception e) { Log.LogError("Failed to apply " + type.Name + ": " + e.Message); }
            }
            Log.LogInfo("Loaded " + ModName + " v" + Version + ". Recent players file: " + dataFile);
        }

        private static void ImportOldHistory(string[] dirs)
        {
            // Any failure abandons the import with a warning, and Init still goes on to Load and
            // patching.
            try
            {
                foreach (string dir in dirs)
                {
                    // Null, empty and nonexistent directories are skipped.
                    if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                        continue;
                    string current = Path.Combine(dir, DataFileName);
                    string legacy = Path.Combine(dir, ModName + ".json");
                    // Old templates (and this mod) wrote their name at build time, so the
                    // file can carry any one of those names.
                    string[] candidates = File.Exists(current) ? new[] { current }
                        : File.Exists(legacy) ? new[] { legacy }
                        : Directory.GetFiles(dir, "mod_recent-players_v*.json");
                    // The current name wins over the legacy name, which wins over versioned files,
                    // and only the versioned pattern can yield several candidates.
                    if (candidates.Length == 0)
                        continue;
                    // Sorted newest first by last write time, so if a v1 file was written before a
                    // v2 file, the v2 file is imported.
                    Array.Sort(candidates, (a, b) => File.GetLastWriteTimeUtc(b).CompareTo(File.GetLastWriteTimeUtc(a)));
                    Store.ImportFrom(candidates[0]);
                    Log.LogInfo("Imported recent players from " + candidates[0]);
                    // Stops at the first directory that has any candidate, so an earlier directory
                    // wins even over a newer file in a later one.
                    break;
                }
            }
            catch (Exception e) { Log.LogWarning("Could not import an earlier recent players file: " + e.Message); }
        }
    }
}
