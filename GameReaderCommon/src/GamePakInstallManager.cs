using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using static SimHub.Logging;

namespace GameReaderCommon
{
    /// <summary>
    /// Sets a game up from a plugin pack: the pack is a zip archive whose files are copied into the
    /// game's install folder. The game counts as installed when every file of the pack is there
    /// with the same size.
    /// </summary>
    public class GamePakInstallManager : GameInstallManagerBase, IGameInstallManager
    {
        public GamePakInstallManager(string pakPath)
        {
            PakPath = pakPath;
        }

        public string PakPath { get; }

        public virtual GameInstallStatus GetInstallStatus()
        {
            if (string.IsNullOrEmpty(SteamInstallPath) || !Directory.Exists(SteamInstallPath) || !File.Exists(PakPath))
                return GameInstallStatus.NotFound;
            try
            {
                using (var pak = ZipFile.OpenRead(PakPath))
                {
                    return pak.Entries.Where(e => e.Name != "").All(e => new FileInfo(Path.Combine(SteamInstallPath, e.FullName)) is FileInfo f && f.Exists && f.Length == e.Length)
                        ? GameInstallStatus.Installed : GameInstallStatus.NotInstalled;
                }
            }
            catch (Exception ex)
            {
                Current.Error(ex.ToString());
                return GameInstallStatus.Unknown;
            }
        }

        public virtual bool ConfigureGame()
        {
            if (GetInstallStatus() == GameInstallStatus.NotFound)
                return false;
            using (var pak = ZipFile.OpenRead(PakPath))
            {
                foreach (var entry in pak.Entries.Where(e => e.Name != ""))
                {
                    var target = Path.Combine(SteamInstallPath, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
            return true;
        }
    }
}
