/*
 * Contract for FlatBuffers objects: bind to a buffer position, then expose that buffer.
 */
namespace FlatBuffers
{
    public interface IFlatbufferObject
    {
        void __init(int _i, ByteBuffer _bb);
        ByteBuffer ByteBuffer { get; }
    };

}
