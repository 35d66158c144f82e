using System;

namespace ProConOS_eCLR
{
    /// <summary>
    /// The errors that PackUnpack keeps in err.
    /// </summary>
    public enum ErrorValues
    {
        FORMATERR = 1,
        TYPEERR = 2,
        PBUFF2SMALL = 3
    }
}
