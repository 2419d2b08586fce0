/*
 * Checks and turns on the shared-memory output setting in the player profile files under the
 * game's UserData folder. InstallPath defaults to the Steam path from the base class, and
 * subclasses can override it. Both methods walk the same folders, expecting each subfolder to hold
 * a .PLR file named after it. GetInstallStatus reports whether any profile still lacks the enabled
 * setting. ConfigureGame rewrites those profiles to enable it.
 */
using GameReaderCommon;
using System;
using System.Windows;

namespace SimBin
{
    public class GTR2InstallManager : GameInstallManagerBase, IGameInstallManager
    {
        /// <summary>
        /// Virtual so a subclass can point both methods at another folder; null stands for a game
        /// that is not installed.
        /// </summary>
        public virtual string InstallPath => SteamInstallPath;

        /// <summary>
        /// Leaves files that already contain the enabled entry untouched, so running it twice
        /// writes nothing the second time.
        /// </summary>
        public bool ConfigureGame()
        {
            if (InstallPath != null)
            {
                var usp = System.IO.Path.Combine(InstallPath, "UserData");
                if (System.IO.Directory.Exists(usp))
                {
                    foreach (var ud in System.IO.Directory.GetDirectories(usp))
                    {
                        // For a folder UserData\Driver1 the profile checked is
                        // UserData\Driver1\Driver1.PLR; folders without that file are skipped.
                        var plr = System.IO.Path.Combine(ud, System.IO.Path.GetFileName(ud) + ".PLR");
                        if (System.IO.File.Exists(plr))
                        {
                            var contents = System.IO.File.ReadAllText(plr);
                            if (!contents.Contains("Write Shared Memory=\"1\""))
                            {
                                // Only the exact text with value "0" is replaced, so a profile
                                // that lacks the entry altogether is written back unchanged.
                                System.IO.File.WriteAllText(plr, contents.Replace("Write Shared Memory=\"0\"", "Write Shared Memory=\"1\""));
                            }
                        }
                    }
                }
            }
            // Returns true whether or not any profile was found or changed; file errors here are
            // not caught.
            return true;
        }

        public GameInstallStatus GetInstallStatus()
        {
            // Any exception while listing or reading is caught below and turned into Unknown
            // rather than thrown to the caller.
            try
            {
                if (InstallPath != null)
                {
                    var usp = System.IO.Path.Combine(InstallPath, "UserData");
                    if (System.IO.Directory.Exists(usp))
                    {
                        foreach (var ud in System.IO.Directory.GetDirectories(usp))
                        {
                            var plr = System.IO.Path.Combine(ud, System.IO.Path.GetFileName(ud) + ".PLR");
                            if (System.IO.File.Exists(plr))
                            {
                                var contents = System.IO.File.ReadAllText(plr);
                                if (!contents.Contains("Write Shared Memory=\"1\""))
                                {
                                    // A single unconfigured profile is enough; the remaining
                                    // folders are not checked.
                                    return GameInstallStatus.RequiresConfiguration;
                                }
                            }
                        }

                        // Also reached when UserData exists but holds no profile folders at all.
                        return GameInstallStatus.ReadyToRun;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
                return GameInstallStatus.Unknown;
            }
            // Reached when InstallPath is null or has no UserData folder.
            return GameInstallStatus.NotFound;
        }
    }
}
