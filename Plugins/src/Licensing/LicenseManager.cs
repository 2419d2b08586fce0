// Stand-in for the licence check: no verification key can be had for this build, so every
// licence text is refused (IsValid stays false, LicensedTo stays null) and all that the licence
// gates stays gated.
using static SimHub.Logging;

namespace SimHub.Licensing
{
    public static class LicenseManager
    {
        public static bool IsValid => false;

        public static string LicensedTo => null;

        public static void SetKey(string key)
        {
            if (!string.IsNullOrWhiteSpace(key))
                Current.Warn("Licence refused: this build cannot verify licences");
        }
    }
}
