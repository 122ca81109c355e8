// Replacement for the Endian library's big-endian converter, over BinaryPrimitives.
using System;
using System.Buffers.Binary;

namespace Endian
{
    public class BigEndianBitConverter
    {
        public byte[] GetBytes(uint value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
            return bytes;
        }

        public ushort ToUInt16(byte[] value, int startIndex)
        {
            return BinaryPrimitives.ReadUInt16BigEndian(new ReadOnlySpan<byte>(value, startIndex, 2));
        }

        public uint ToUInt32(byte[] value, int startIndex)
        {
            return BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(value, startIndex, 4));
        }
    }
}
