/*
 * Sets up Live for Speed to send OutGauge packets to UDPPort and OutSim packets to UDPPort+1 on
 * localhost, and adds an InSim line to the autoexec script. Both cfg.txt and
 * data\script\autoexec.lfs are found under the install folder, which is read from the registry.
 * Require edits the line lists in memory and the files are written back afterwards.
 * GetInstallStatus checks the same values again.
 */
using GameReaderCommon;
using Microsoft.Win32;
using SimHub;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LFSReader
{
	public class LFSManagerInstaller : GameInstallManagerBase, IGameInstallManager
	{
		/// <summary>
		/// Replaces only the first line that starts with prefix and then returns, so any later
		/// duplicates stay as they are. When no line matches, actualValue is appended at the end.
		/// </summary>
		public void Require (List<string> lines, string prefix, string actualValue) {
			for (var i = 0; i < lines.Count; i++) {
				if (lines [i].StartsWith (prefix)) {
					lines [i] = actualValue;
					return;
				}
			}
			lines.Add (actualValue);
		}
		public bool ConfigureGame()
		{
			var configfile = GetConfigfilePath ();
			if (File.Exists(configfile))
			{
				List<string> lines = File.ReadAllLines(configfile).ToList();
				Require(lines, "OutGauge Mode", "OutGauge Mode 2");
				Require(lines, "OutGauge Delay", "OutGauge Delay 1");
				Require(lines, "OutGauge IP", "OutGauge IP 127.0.0.1");
				Require(lines, "OutGauge Port", "OutGauge Port " + this.UDPPort);
				Require(lines, "OutGauge ID", "OutGauge ID 0");
				Require(lines, "OutSim Mode", "OutSim Mode 1");
				Require(lines, "OutSim Delay", "OutSim Delay 1");
				Require(lines, "OutSim IP", "OutSim IP 127.0.0.1");
				// OutSim uses the port after OutGauge, so UDPPort 9999 gives "OutSim Port 10000".
				Require(lines, "OutSim Port", "OutSim Port " + (this.UDPPort+1));
				Require(lines, "OutSim ID", "OutSim ID 0");
				File.WriteAllLines(configfile, lines);
				// cfg.txt has already been written by this point. If autoexec.lfs is missing, this
				// read throws and leaves cfg.txt changed.
				List<string> linesAutoexec = File.ReadAllLines (GetAutoexecfilePath()).ToList();
				// The prefix is the whole line, so the line is appended only when it is absent and
				// is never duplicated.
				Require(linesAutoexec, "/say /insim 29999", "/say /insim 29999");
				File.WriteAllLines(GetAutoexecfilePath(), linesAutoexec);
				return true;
			}
			return false;
		}

		public GameInstallStatus GetInstallStatus()
		{
			try
			{
				var configfile = GetConfigfilePath();
				if (File.Exists(configfile) && File.Exists(GetAutoexecfilePath()))
				{
					var lines = File.ReadAllLines (GetAutoexecfilePath ());
					var content = File.ReadAllText(configfile);
					// The cfg values are substring checks against the whole file text. The
					// autoexec line must match a whole line once it is trimmed.
					bool match = true
						&& content.Contains("OutGauge Mode 2")
					    && content.Contains("OutGauge Port "+this.UDPPort)
					    && content.Contains("OutGauge IP 127.0.0.1")
						&& content.Contains("OutGauge Delay 1")
						&& content.Contains("OutSim Mode 1")
						&& content.Contains("OutSim Delay 1")
						&& content.Contains("OutSim IP 127.0.0.1")
						&& content.Contains("OutSim Port " + (this.UDPPort+1))
						&& content.Contains("OutSim ID 0")
						&& lines.Any(i => i.Trim() == "/say /insim 29999");
					return match ? GameInstallStatus.ok : GameInstallStatus.mismatch;
				}
				// A missing install folder or a missing file gives disabledForDifferentUDPPort
				// rather than mismatch.
				return GameInstallStatus.disabledForDifferentUDPPort;
			}
			catch (Exception ex)
			{
				Logging.Current.Error(ex.ToString());
				return GameInstallStatus.fileAccessError;
			}
		}
		/// <summary>
		/// Returns null when no install path is registered. File.Exists(null) is false, so
		/// ConfigureGame then returns false.
		/// </summary>
		private static string GetConfigfilePath()
		{
			string installDir = GetInstallPAth ();
			if (installDir == null)
			{
				return null;
			}
			return Path.Combine(installDir, "cfg.txt");
		}

		private static string GetAutoexecfilePath()
		{
			string installDir = GetInstallPAth ();
			if (installDir == null)
			{
				return null;
			}
			return Path.Combine(installDir, "data\\script\\autoexec.lfs");
		}

		/// <summary>
		/// Reads the default value of the HKCU key and falls back to the "(2)" key when the first
		/// key is absent or has no string value.
		/// </summary>
		private static string GetInstallPAth ()
		{
			var registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Live for Speed");
			var regResult = registryKey?.GetValue(null) as string;
			if (regResult == null)
			{
				registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Live for Speed (2)");
				regResult = registryKey?.GetValue(null) as string;
			}
			return regResult;
		}
	}
}
