/*
 * Acts as the BepInEx entry point. On Awake it routes the mod's logging to the BepInEx logger and
 * steps aside if the standalone build's files are in the game folder; otherwise it claims the
 * process and starts the mod using the BepInEx config folder.
 */
using BepInEx;
using System.IO;

namespace RecentPlayers
{
    /// <summary>
    /// Companion BepInEx entry point. Yields to the standalone loader if one is installed
    /// for this mod.
    /// </summary>
    [BepInPlugin(Mod.Guid, Mod.Name, Mod.Version)]
    public class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            // Installed before the checks below, so their messages reach the BepInEx log.
            Mod.Log = new ModLogger((level, message) =>
            {
                switch (level)
                {
                    case "Error": Logger.LogError(message); break;
                    case "Warning": Logger.LogWarning(message); break;
                    default: Logger.LogInfo(message); break;
                }
            });

            string gameDir = Paths.GameRootPath;
            // Both files must be present: a version.dll with no versioned mod dll for this mod
            // does not count as the standalone build.
            bool standaloneBuildPresent = File.Exists(Path.Combine(gameDir, "version.dll"))
                && Directory.GetFiles(gameDir, "mod_" + Mod.ModName + "_v*.dll").Length > 0;
            if (standaloneBuildPresent)
            {
                Mod.Log.LogInfo("Standalone build found in " + gameDir + "; this BepInEx copy is not starting.");
                return;
            }
            if (!Mod.TryClaim("BepInEx"))
                return;
            // The config folder serves as both the data directory and the only import directory.
            Mod.Init(Paths.ConfigPath, Paths.ConfigPath);
        }
    }
}
