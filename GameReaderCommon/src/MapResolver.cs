/*
 * Default resolver with no reference map record and coordinates passed through unchanged;
 * subclasses can override either virtual.
 */
namespace GameReaderCommon
{
    public class MapResolver
    {
        public virtual DataRecordBase GetReferenceMapRecord()
        {
            return null;
        }
        
        public virtual double[] ToAbsoluteCoordinates(double[] source)
        {
            return source;
        }
    }
}
