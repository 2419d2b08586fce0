// Stands in for the AcTools archive factory (see Acd.cs); it holds nothing.
namespace AcTools.AcdFile
{
    public class AcdFactory
    {
    }
}
