// Stands in for the AcTools library's reader of the game's packed car archives (data.acd), which is
// not served: the archives' contents are the game's own and are not decoded here.
namespace AcTools.AcdFile
{
    public static class Acd
    {
        public static AcdFactory Factory { get; set; }
    }
}
