/*
 * Checks and edits the OutGauge settings in BeamNG's cloud game-settings ini, found under the
 * user's Personal (Documents) folder. ConfigureGame rewrites the file so it holds the port line
 * for the current UDPPort and an enabled line. GetInstallStatus reports ok only when both exact
 * lines are present.
 */
using GameReaderCommon;
using SimHub;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LFSReader
{
	public class BeamNgManagerInstaller : GameInstallManagerBase, IGameInstallManager
	{
		public bool ConfigureGame()
		{
			var configfile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BeamNG.drive\\settings\\cloud\\game-settings-cloud.ini");
			if (File.Exists(configfile))
			{
				List<string> lines = File.ReadAllLines(configfile).ToList();
				// With UDPPort 9999 this gives "outgaugePort = 9999". GetInstallStatus looks for
				// the same spelling, spaces included, so both methods must build the text the same
				// way.
				string outgaugePortUpdated = "outgaugePort = " + this.UDPPort;
				bool outgaugePortFound = false;
				string outgaugeEnabledUpdated = "outgaugeEnabled = true";
				bool outgaugeEnabledFound = false;
				// update if already exist
				for (var i = 0; i < lines.Count; i++)
				{
					// The loop does not stop at the first hit, so duplicate keys are all
					// rewritten. StartsWith is case-sensitive and does not trim, so an indented
					// key is not matched and a new line is appended instead.
					if (lines[i].StartsWith("outgaugePort"))
					{
						lines[i] = outgaugePortUpdated;
						outgaugePortFound = true;
					}
					if (lines[i].StartsWith("outgaugeEnabled"))
					{
						lines[i] = outgaugeEnabledUpdated;
						outgaugeEnabledFound = true;
					}
				}
				// add if not found
				if (!outgaugePortFound)
				{
					lines.Add(outgaugePortUpdated);
				}
				if (!outgaugeEnabledFound)
				{
					lines.Add(outgaugeEnabledUpdated);
				}
				File.WriteAllLines(configfile, lines);
				return true;
			}
			// A missing ini is not created; false tells the caller that nothing was written.
			return false;
		}
		public GameInstallStatus GetInstallStatus()
		{
			try
			{
				var configfile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BeamNG.drive\\settings\\cloud\\game-settings-cloud.ini");
				if (File.Exists(configfile))
				{
					var lines = File.ReadAllLines(configfile);
					// Whole lines are compared, whatever the line endings.
					if (lines.Contains("outgaugePort = " + this.UDPPort)
					 && lines.Contains("outgaugeEnabled = true"))
					{
						return GameInstallStatus.ok;
					}
					else
					{
						return GameInstallStatus.mismatch;
					}
				}
				// A missing settings file is reported as disabledForDifferentUDPPort, not as
				// mismatch.
				return GameInstallStatus.disabledForDifferentUDPPort;
			}
			catch (Exception ex)
			{
				Logging.Current.Error(ex.ToString());
				return GameInstallStatus.fileAccessError;
			}

		}
	}
}
