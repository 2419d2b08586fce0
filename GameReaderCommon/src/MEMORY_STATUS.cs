/*
 * Internal to this assembly: three connection states, with DISCONNECTED as the default.
 */
namespace GameReaderCommon
{
    enum MEMORY_STATUS
    {
        DISCONNECTED,
        CONNECTING,
        CONNECTED
    }
}
