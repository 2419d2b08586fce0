/*
 * Writes a sample Kart Racing Pro proxy block into the "Local\SH_KRPProxyObject" map, switches the
 * plugin manager to KartRacingPro, and hands the expected game properties to GameProperties.Show
 * before stopping the plugins.
 */
using QuateRel.Models.KRP;
using Xunit;

public class KRPTests
{
    [Fact]
    public void KartTelemetryFromTheProxyMap()
    {
        var t = GameMaps.Sample<SProxyData_t>();
        t.m_iState = 2;
        // A speed of 20 m/s is expected as 72 km/h and a throttle of 0.5 as 50, and lap number 3
        // is expected as 2 completed laps.
        t.m_sData.m_fSpeedometer = 20; t.m_sData.m_iRPM = 12500; t.m_sData.m_fInputThrottle = 0.5f;
        t.m_sEvent.m_szKartName = GameMaps.Chars("KZ2", 100); t.m_sEvent.m_szTrackName = GameMaps.Chars("Lonato", 100);
        t.m_sLap.m_iLapNum = 3;
        GameMaps.Write("Local\\SH_KRPProxyObject", t);
        var plugins = GameSwitch.To("KartRacingPro");
        try
        {
            GameProperties.Show(plugins, ("GameData.SpeedKmh", 72d), ("GameData.Rpms", 12500d), ("GameData.Gear", "1"), ("GameData.Throttle", 50d), ("GameData.CarModel", "KZ2"), ("GameData.TrackName", "Lonato"), ("GameData.CompletedLaps", 2));
        }
        finally
        {
            GameSwitch.Stop(plugins);
        }
    }
}
