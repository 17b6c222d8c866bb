/*
 * The stylus's 32-byte sensor record, as ObbetiaPlugin.ParseByteArray reads it: KeyStatus holds the
 * pressed button, GyroX/Y/Z the gyroscope.
 */
namespace Obbetia.Core.Interop
{
    public struct StylusSensorStruct
    {
        public byte Header;
        public byte Type;
        public byte KeyStatus;
        public short GyroX;
        public short GyroY;
        public short GyroZ;
        public byte Tail;
        public byte[] Padding;
    }
}
