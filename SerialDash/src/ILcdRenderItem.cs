/*
 * An item that renders itself through a controller, given its index.
 */
namespace SerialDash
{
    public interface ILcdRenderItem
    {
        void Write(SerialDashController controller, int index);
    }
}
