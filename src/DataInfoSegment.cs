/*
 * Two structs: a variable record holding a name pointer, offset, type CRC and length, and a
 * byte-array holder.
 */
using System;
using Eclr;

namespace ProConOS_eCLR
{
    [Native]
    public struct DataInfoSegment
    {
        unsafe public byte* VariableName;
        public UInt32 Offset;
        public UInt32 DataTypeCRC;
        public UInt32 Length;
    }

    [Native]
    public struct ByteArray
    {
       public byte[] data;
    }
}
