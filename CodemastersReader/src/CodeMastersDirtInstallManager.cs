/*
 * Defines install managers for a family of Codemasters titles, each of which supplies only data.
 * That data is a GameName set in the constructor, a slash-separated path below the
 * hardware_settings_config root, the names of the UDP nodes under that path, and an anonymous
 * object of named values for those nodes. CodeMastersDirtInstallManager holds the defaults, which
 * Dirt 4, GRID (2019) and Dirt Rally inherit unchanged. The other subclasses override only the
 * members that differ, and two of them also list their own settings-file locations built from
 * GameName.
 */
using GameReaderCommon;
using System.Collections.Generic;
using System.IO;

namespace CodemastersReader
{
    /// <summary>
    /// Sets no GameName of its own, so every subclass assigns one in its constructor before the
    /// base class uses it.
    /// </summary>
    public class CodeMastersDirtInstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        /// <summary>
        /// The F1 subclasses replace this with the motion path, and the Dirt 2, Dirt 3 and Showdown
        /// managers replace it with the bare root.
        /// </summary>
        public override string UdpNodesPath() => "/hardware_settings_config/motion_platform";
        public override IEnumerable<string> UdpNodesName()
        {
            // Only one node is listed here, while the F1 2016 manager in this namespace yields
            // four.
            yield return "udp";
        }
    }

    /// <summary>
    /// Changes nothing but GameName, as do the GRID (2019) and Dirt Rally managers below, so the
    /// node path, node name and values come from the parent and its base.
    /// </summary>
    public class CodeMastersDirt4InstallManager : CodeMastersDirtInstallManager
    {
        public CodeMastersDirt4InstallManager()
        {
            this.GameName = "Dirt 4";
        }
    }

    public class CodeMastersGrid2019InstallManager : CodeMastersDirtInstallManager
    {
        public CodeMastersGrid2019InstallManager()
        {
            this.GameName = "GRID (2019)";
        }
    }

    public class CodeMastersDirtRallyInstallManager : CodeMastersDirtInstallManager
    {
        public CodeMastersDirtRallyInstallManager()
        {
            this.GameName = "Dirt Rally";
        }
    }

    public class CodeMastersDirtRally2InstallManager : CodeMastersDirtInstallManager
    {
        public CodeMastersDirtRally2InstallManager()
        {
            this.GameName = "DiRT Rally 2.0";
        }

        /// <summary>
        /// Yields four candidates in order: the standard and VR config files under the GameName
        /// folder, then the same two under the fixed folder name "Dirt Rally 2.0 oculus", which
        /// ignores GameName. The last argument carries an embedded backslash, so the file sits one
        /// level below the game folder, for example My Games\DiRT Rally
        /// 2.0\hardwaresettings\hardware_settings_config_vr.xml. Because this is an iterator, the
        /// Personal folder is looked up again on each enumeration.
        /// </summary>
        protected override IEnumerable<string> GetSettingFilePath()
        {
            yield return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config_vr.xml");
            yield return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "My Games", "Dirt Rally 2.0 oculus", "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "My Games", "Dirt Rally 2.0 oculus", "hardwaresettings\\hardware_settings_config_vr.xml");
        }
    }

    public class CodemastersF12017InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersF12017InstallManager()
        {
            this.GameName = "F1 2017";
        }

        /// <summary>
        /// Moves the node path to motion but keeps the inherited node name udp.
        /// </summary>
        public override string UdpNodesPath() => "/hardware_settings_config/motion";

        /// <summary>
        /// A new object is built on every call, so target_port reflects UDPPort at that moment;
        /// with UDPPort 12345 it becomes the string "12345". Every value is a string, and target_ip
        /// points at the local machine.
        /// </summary>
        protected override object UDPNodeValid() => new
        {
            enabled = "true",
            not_on_track = "false",
            target_ip = "127.0.0.1",
            target_port = base.UDPPort.ToString(),
            frequency = "60"
        };
    }

    public class CodemastersF12018InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersF12018InstallManager()
        {
            this.GameName = "F1 2018";
        }

        public override string UdpNodesPath() => "/hardware_settings_config/motion";

        /// <summary>
        /// Holds the F1 2017 values plus format "2018".
        /// </summary>
        protected override object UDPNodeValid() => new
        {
            enabled = "true",
            not_on_track = "false",
            target_ip = "127.0.0.1",
            target_port = base.UDPPort.ToString(),
            frequency = "60",
            format = "2018"
        };
    }

    public class CodemastersF12020InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersF12020InstallManager()
        {
            this.GameName = "F1 2020";
        }

        public override string UdpNodesPath() => "/hardware_settings_config/motion";

        /// <summary>
        /// Yields two candidates: the normal GameName folder, then a folder named GameName plus "
        /// Beta", giving My Games\F1 2020 Beta\hardwaresettings\hardware_settings_config.xml.
        /// </summary>
        protected override IEnumerable<string> GetSettingFilePath()
        {
            yield return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "My Games", GameName + " Beta", "hardwaresettings\\hardware_settings_config.xml");
        }

        protected override object UDPNodeValid() => new
        {
            enabled = "true",
            not_on_track = "false",
            target_ip = "127.0.0.1",
            target_port = base.UDPPort.ToString(),
            frequency = "60",
            format = "2020"
        };
    }

    public class CodemastersF12019InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersF12019InstallManager()
        {
            this.GameName = "F1 2019";
        }

        public override string UdpNodesPath() => "/hardware_settings_config/motion";

        /// <summary>
        /// Holds the F1 2018 values with format "2019" instead.
        /// </summary>
        protected override object UDPNodeValid() => new
        {
            enabled = "true",
            not_on_track = "false",
            target_ip = "127.0.0.1",
            target_port = base.UDPPort.ToString(),
            frequency = "60",
            format = "2019"
        };
    }

    public class CodemastersDirt3InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersDirt3InstallManager()
        {
            this.GameName = "Dirt3";
        }

        /// <summary>
        /// Uses the older layout, in which the path is the root itself and the node is named
        /// motion, as in Dirt 2, Showdown and the early F1 and GRID managers.
        /// </summary>
        public override string UdpNodesPath() => "/hardware_settings_config";

        public override IEnumerable<string> UdpNodesName()
        {
            yield return "motion";
        }

        /// <summary>
        /// Has no not_on_track or format entries, and frequency and mode are strings; mode is "3"
        /// here against "1" for Dirt 2 and Showdown.
        /// </summary>
        protected override object UDPNodeValid() => new
        {
            enabled = "true",
            target_ip = "127.0.0.1",
            target_port = base.UDPPort.ToString(),
            frequency = "1",
            mode = "3"
        };
    }

    public class CodemastersDirt2InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersDirt2InstallManager()
        {
            this.GameName = "Dirt2";
        }

        public override string UdpNodesPath() => "/hardware_settings_config";

        public override IEnumerable<string> UdpNodesName()
        {
            yield return "motion";
        }

        protected override object UDPNodeValid() => new
        {
            enabled = "true",
            target_ip = "127.0.0.1",
            target_port = base.UDPPort.ToString(),
            frequency = "1",
            mode = "1"
        };
    }

    public class CodemastersDirtShowdownInstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersDirtShowdownInstallManager()
        {
            this.GameName = "DiRT Showdown";
        }
        /// <summary>
        /// Path, node name and values match Dirt 2, so only GameName differs.
        /// </summary>
        public override string UdpNodesPath() => "/hardware_settings_config";

        public override IEnumerable<string> UdpNodesName()
        {
            yield return "motion";
        }
        protected override object UDPNodeValid() => new
        {
            enabled = "true",
            target_ip = "127.0.0.1",
            target_port = base.UDPPort.ToString(),
            frequency = "1",
            mode = "1"
        };
    }
}
