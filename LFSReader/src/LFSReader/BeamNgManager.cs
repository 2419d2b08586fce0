/*
 * A BeamNG variant of OutGaugeManager that adds no members and is linked by attribute to
 * BeamNgManagerInstaller.
 */
using GameReaderCommon;

namespace LFSReader
{
	[GameInstallManager(typeof(BeamNgManagerInstaller))]
	public class BeamNgManager : OutGaugeManager
	{
	}
}
