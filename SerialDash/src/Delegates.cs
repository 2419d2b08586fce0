/*
 * Callback that receives the controller that sent data; it is the type of the DataSent event.
 */
#region


#endregion

namespace SerialDash
{
    public delegate void DataSentDelegate(SerialDashController source);
}
