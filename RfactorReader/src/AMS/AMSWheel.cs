/*
 * The order of the four wheels in AMSShared's wheel array.
 */
namespace RfactorReader.AMS
{
    public enum AMSWheel
    {
        FrontLeft,
        FrontRight,
        RearLeft,
        RearRight
    }
}
