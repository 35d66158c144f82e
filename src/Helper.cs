using System;

namespace ProConOS_eCLR
{
    /// <summary>
    /// Byte order as CRC16 keeps it: ETYPEUNDEF until it is determined.
    /// </summary>
    public enum eType
    {
        ETYPEUNDEF,
        ELITTLE,
        EBIG
    }

    /// <summary>
    /// Byte order as PackUnpack keeps it.
    /// </summary>
    public enum HelperEnums
    {
        ELITTLE,
        EBIG
    }

    public static class Helper
    {
        /// <summary>
        /// Whether the host stores the low byte of a value first.
        /// </summary>
        public static bool IsLittleEndian()
        {
            return BitConverter.IsLittleEndian;
        }
    }
}
