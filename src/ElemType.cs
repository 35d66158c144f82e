using System;

namespace ProConOS_eCLR
{
    /// <summary>
    /// Element type codes as Eclr.TypeInfo.GetType gives them (ECMA-335 II.23.1.16).
    /// </summary>
    public enum ElemType
    {
        End = 0x00,
        Bool = 0x02,
        Char = 0x03,
        Int8 = 0x04,
        Uint8 = 0x05,
        Int16 = 0x06,
        Uint16 = 0x07,
        Int32 = 0x08,
        Uint32 = 0x09,
        Int64 = 0x0A,
        Uint64 = 0x0B,
        Real32 = 0x0C,
        Real64 = 0x0D,
        ValueType = 0x11
    }
}
