using System;

namespace ProConOS_eCLR
{
    /// <summary>
    /// The bit set that elementaryCrcNCopy reads: 0x0001 pack, 0x0002 unpack, 0x0004 copy and
    /// 0x0008 CRC.
    /// </summary>
    public enum Jobs : UInt16
    {
        /// <summary>Packs: adds each type to the CRC and copies the value into the buffer.</summary>
        CRCANDCOPY = 0x0001 | 0x0004 | 0x0008,
        /// <summary>Unpacks the CRC only: both cursors move past each element.</summary>
        GETCRC = 0x0002 | 0x0008,
        /// <summary>Unpacks: copies the buffer into the value.</summary>
        STOREDATA = 0x0002 | 0x0004,
        /// <summary>The CRC alone, with no cursor moving.</summary>
        RETGET_SIZE_CRC = 0x0001 | 0x0008
    }
}
