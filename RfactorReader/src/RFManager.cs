namespace RfactorReader
{
    /// <summary>
    /// rFactor 1 engine games other than Automobilista (GTR2 through its rFactor 1 plugin): the
    /// plugin writes the same block, read the same way.
    /// </summary>
    public class RFManager : AutomobilistaManager
    {
    }
}
