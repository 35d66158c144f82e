/*
 * Walks a variable's type by runtime handle, treating the twelve elementary types as leaves and
 * value types as field lists recursed in order. For each leaf it folds the leaf's unsigned type
 * code into a running CRC16, copies its value bytes between pData and pPackD, or both. The
 * cursors, usedSize, outArrSize and nDepth are instance state that a caller sets before
 * getCRCAndCopy and that every leaf copy advances, so one instance serves one walk at a time. Jobs
 * is read as bits: 0x0001 packs, 0x0002 unpacks, 0x0004 copies and 0x0008 adds to the CRC. Packed
 * values hold little-endian bytes, reversed from memory on a big-endian host.
 */
using System;
using System.Linq;
using System.Iec61131Lib;
using Eclr;

namespace ProConOS_eCLR
{
    public class PackUnpack
    {
        #region attributes
        public Any pvPackedData;
        public Any pvData;
        /// <summary>
        /// Bytes copied so far in the current walk; each copy first checks outArrSize minus this,
        /// so callers reset it to zero for each walk.
        /// </summary>
        public UInt32 usedSize;
        /// <summary>
        /// Current value-type nesting; each struct entered adds one and removes it after its
        /// fields, so it returns to its start value after a walk.
        /// </summary>
        public UInt16 nDepth;
        /// <summary>
        /// Reason for the most recent failure; this class only ever sets it and never clears it, so
        /// a stale value survives a later successful walk.
        /// </summary>
        public ErrorValues err;
        #endregion

        #region private attributes
        /// <summary>
        /// Host byte order, fixed in the constructor; copyBuffer picks straight or reversed copying
        /// from it.
        /// </summary>
        private HelperEnums eType;
        /// <summary>
        /// Cursor into the packed buffer, advanced by each element's size.
        /// </summary>
        unsafe public byte* pPackD;
        /// <summary>
        /// Cursor into the variable's own memory, advanced in step with pPackD.
        /// </summary>
        unsafe public byte* pData;
        /// <summary>
        /// Bytes available in the packed buffer from where this walk began. Example: outArrSize 6
        /// with usedSize 4 leaves 2, so a 4-byte element fails with PBUFF2SMALL.
        /// </summary>
        public Int32 outArrSize;
        public bool inUse;
        #endregion

        #region Methods
        /// <summary>
        /// Helper.IsLittleEndian decides the order once; anything other than little endian is
        /// treated as big.
        /// </summary>
        public PackUnpack()
        {
            if (Helper.IsLittleEndian() == true)
            {
                eType = HelperEnums.ELITTLE;
            }
            else
            {
                eType = HelperEnums.EBIG;
            }
        }


        /// <summary>
        /// Maps each elementary type to the unsigned type of the same width, so signedness and
        /// float-ness do not change the CRC: Int32, Real32 and Uint32 all yield Uint32. Types
        /// outside the four groups yield End; crcAndCopyType only passes the twelve types checkType
        /// marks elementary, and every one of them is covered here.
        /// </summary>
        private ElemType toUns(ElemType inputType)
        {
            ElemType returnType = ElemType.End;
            if (
                ElemType.Bool == inputType ||
                ElemType.Char == inputType ||
                ElemType.Int8 == inputType ||
                ElemType.Uint8 == inputType)
            {
                returnType = ElemType.Uint8;
            }
            else if (
                ElemType.Int16 == inputType ||
                ElemType.Uint16 == inputType)
            {
                returnType = ElemType.Uint16;
            }
            else if (
                ElemType.Real32 == inputType ||
                ElemType.Int32 == inputType ||
                ElemType.Uint32 == inputType)
            {
                returnType = ElemType.Uint32;
            }
            else if (
                ElemType.Int64 == inputType ||
                ElemType.Real64 == inputType ||
                ElemType.Uint64 == inputType)
            {
                returnType = ElemType.Uint64;
            }
            return returnType;
        }

        /*
         * usSizeOfType: outputs the number of bytes of an elementary data type else is untouched
         * isElementary: returns if data type is elementary type or not
         */
        public bool checkType(ElemType elementaryDataType, out Int32 sizeOfType, out bool isElementary)
        {
            // Starts as rejected with size 0, so any type not named below returns false and
            // callers report TYPEERR.
            bool isValidType = false;
            isElementary = false;
            sizeOfType = 0;

            if (ElemType.Bool == elementaryDataType)
            {
                isElementary = true;
                isValidType = true;
                sizeOfType = 1;
            }
            else if (ElemType.Char == elementaryDataType)
            {
                // Char is counted as one byte here, the same as Bool, Int8 and Uint8.
                isElementary = true;
                isValidType = true;
                sizeOfType = 1;
            }
            else if (ElemType.Int16 == elementaryDataType)
            {
                isElementary = true;
                isValidType = true;
                sizeOfType = 2;
            }
            else if (ElemType.Int32 == elementaryDataType)
            {
                isElementary = true;
                isValidType = true;
                sizeOfType = 4;
            }
            else if (ElemType.Int64 == elementaryDataType)
            {
                isElementary = true;
                isValidType = true;
                sizeOfType = 8;
            }
            else if (ElemType.Int8 == elementaryDataType)
            {
                isElementary = true;
                isValidType = true;
                sizeOfType = 1;
            }
            else if (ElemType.Real32 == elementaryDataType)
            {
                isElementary = true;
                isValidType = true;
                sizeOfType = 4;
            }
            else if (ElemType.Real64 == elementaryDataType)
            {
                isElementary = true;
                isValidType = true;
                sizeOfType = 8;
            }
            else if (ElemType.Uint16 == elementaryDataType)
            {
                isElementary = true;
                isValidType = true;
                sizeOfType = 2;
            }
            else if (ElemType.Uint32 == elementaryDataType)
            {
                isElementary = true;
                isValidType = true;
                sizeOfType = 4;
            }
            else if (ElemType.Uint64 == elementaryDataType)
            {
                isElementary = true;
                isValidType = true;
                sizeOfType = 8;
            }
            else if (ElemType.Uint8 == elementaryDataType)
            {
                isElementary = true;
                isValidType = true;
                sizeOfType = 1;
            }
            else if (ElemType.ValueType == elementaryDataType)
            {
                // A value type is accepted but not elementary; its size stays 0 because its bytes
                // come from walking its fields.
                isValidType = true;
                sizeOfType = 0;
            }

            return isValidType;
        }

        /*
         * this function copies data from a source to destination buffer according to endianness (this.eType).
         * As a prerequisit of calling this function the data (pDestination) has to be available.
         * Most probably one want to encode stuff so pPackD is destination mostly and pData source.
         */
        unsafe public Int32 copyBuffer(byte* pDestination, byte* pData, Int32 nSizeOfType)
        {
            // Stays -1 when either pointer is null or nSizeOfType is not 1, 2, 4 or 8; both
            // elementaryCrcNCopy copy steps turn that into TYPEERR.
            Int32 nBytesCopied = -1;

            byte* pD = pDestination;
            byte* pS = pData;

            if ((null != pD) && (null != pData))
            {
                // Little-endian host: bytes are copied in their memory order.
                if (HelperEnums.ELITTLE == eType)
                {
                    if (1 == nSizeOfType)
                    {
                        *(pD + 0) = *(pS + 0);
                        nBytesCopied = 1;
                    }
                    else if (2 == nSizeOfType)
                    {
                        *(pD + 1) = *(pS + 1);
                        *(pD + 0) = *(pS + 0);
                        nBytesCopied = 2;
                    }
                    else if (4 == nSizeOfType)
                    {
                        *(pD + 0) = *(pS + 0);
                        *(pD + 1) = *(pS + 1);
                        *(pD + 2) = *(pS + 2);
                        *(pD + 3) = *(pS + 3);
                        nBytesCopied = 4;
                    }
                    else if (8 == nSizeOfType)
                    {
                        *(pD + 0) = *(pS + 0);
                        *(pD + 1) = *(pS + 1);
                        *(pD + 2) = *(pS + 2);
                        *(pD + 3) = *(pS + 3);
                        *(pD + 4) = *(pS + 4);
                        *(pD + 5) = *(pS + 5);
                        *(pD + 6) = *(pS + 6);
                        *(pD + 7) = *(pS + 7);
                        nBytesCopied = 8;
                    }
                }
                else if (HelperEnums.EBIG == eType)
                {
                    // Big-endian host: byte order is reversed. Example: a 4-byte value 0x12345678
                    // held as 12 34 56 78 is written as 78 56 34 12, and unpacking reverses it
                    // back.
                    if (1 == nSizeOfType)
                    {
                        *(pD + 0) = *(pS + 0);
                        nBytesCopied = 1;
                    }
                    else if (2 == nSizeOfType)
                    {
                        *(pD + 1) = *(pS + 0);
                        *(pD + 0) = *(pS + 1);
                        nBytesCopied = 2;
                    }
                    else if (4 == nSizeOfType)
                    {
                        *(pD + 3) = *(pS + 0);
                        *(pD + 2) = *(pS + 1);
                        *(pD + 1) = *(pS + 2);
                        *(pD + 0) = *(pS + 3);
                        nBytesCopied = 4;
                    }
                    else if (8 == nSizeOfType)
                    {
                        *(pD + 7) = *(pS + 0);
                        *(pD + 6) = *(pS + 1);
                        *(pD + 5) = *(pS + 2);
                        *(pD + 4) = *(pS + 3);
                        *(pD + 3) = *(pS + 4);
                        *(pD + 2) = *(pS + 5);
                        *(pD + 1) = *(pS + 6);
                        *(pD + 0) = *(pS + 7);
                        nBytesCopied = 8;
                    }
                }
            }
            return nBytesCopied;
        }

        private bool checkAndIncrementNestingDepth()
        {
            bool bRet = false;
            // Allows entering a struct only while fewer than 12 levels are open; starting from 0,
            // a thirteenth nested level fails and crcAndCopyType sets FORMATERR.
            if (nDepth < 12)
            {
                nDepth += 1;
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Handles one leaf at the cursors. The pack bit is tested before the unpack bit, so if
        /// both are set the unpack branch is skipped. Returns true only when the last requested
        /// step succeeded; with no direction bit, or with neither 0x0004 nor 0x0008 set, it returns
        /// false without setting err.
        /// </summary>
        unsafe private bool elementaryCrcNCopy
            (
                ElemType memberType,
                Int32 sizeOfType,
                ref UInt16 usReceivedCRC,
                Jobs usJobs
            )
        {
            bool bOK = false;
            bool bError = false;

            if (0 != (UInt16)usJobs)
            {
                if (0x0001 == ((UInt16)usJobs & 0x0001))
                {
                    /* Calculate CRC */
                    if (0x0008 == ((UInt16)usJobs & 0x0008))
                    {
                        // A type code of zero is refused as a format error before the CRC is
                        // touched.
                        if (0 != (byte)memberType)
                        {
                            // Only the type code goes into the CRC, never the value bytes, so the
                            // CRC fingerprints the layout: a struct of Int16 then Real32 feeds the
                            // Uint16 code then the Uint32 code, whatever the values.
                            if (true == CRC16.addByteToCRC16((byte)memberType, ref usReceivedCRC))
                            {
                                bOK = true;
                            }
                            else
                            {
                                err = ErrorValues.FORMATERR;
                                bError = true;
                            }
                        }
                        else
                        {
                            err = ErrorValues.FORMATERR;
                            bError = true;
                        }
                    }
                    // Copying runs only if the CRC step, when requested, did not fail, and bOK is
                    // reset so the result reflects the copy.
                    if (0x0004 == ((UInt16)usJobs & 0x0004) && (false == bError))
                    {
                        bOK = false;
                        if (0 != sizeOfType)
                        {
                            Int32 copiedBytes = 0;
                            // Space is checked against the bytes this walk has already used, not
                            // against the cursor address.
                            if ((outArrSize - (Int32)usedSize) >= sizeOfType)
                            {
                                // Pack direction: the variable's bytes are the source and the
                                // packed buffer the destination.
                                copiedBytes = copyBuffer(pPackD, pData, sizeOfType);
                                if (-1 != copiedBytes)
                                {
                                    // All three advance together, so the next field is read and
                                    // written directly after this one with no padding.
                                    usedSize += (UInt32)copiedBytes;
                                    pPackD += copiedBytes;
                                    pData += copiedBytes;
                                    bOK = true;
                                }
                                else
                                {
                                    err = ErrorValues.TYPEERR;
                                }
                            }
                            else
                            {
                                err = ErrorValues.PBUFF2SMALL;
                            }
                        }
                    }
                }
                else if (0x0002 == ((UInt16)usJobs & 0x0002))
                {
                    // Same type-code CRC step as when packing.
                    if (0x0008 == ((UInt16)usJobs & 0x0008))
                    {
                        if (0 != (byte)memberType)
                        {
                            if (true == CRC16.addByteToCRC16((byte)memberType, ref usReceivedCRC))
                            {
                                // When unpacking without a copy, the CRC step moves both cursors
                                // past the element. A CRC-only pass therefore walks the whole
                                // buffer, and the cursors must be reset before a later copy pass.
                                // With the copy, the copy step moves them.
                                if (0x0004 != ((UInt16)usJobs & 0x0004))
                                {
                                    pPackD += sizeOfType;
                                    pData += sizeOfType;
                                }
                                bOK = true;
                            }
                            else
                            {
                                err = ErrorValues.FORMATERR;
                                bError = true;
                            }
                        }
                        else 
                        {
                            err = ErrorValues.FORMATERR;
                            bError = true;
                        }
                    }
                    if (0x0004 == ((UInt16)usJobs & 0x0004) && (false == bError))
                    {
                        bOK = false;
                        if (0 != sizeOfType)
                        {
                            Int32 copied = 0;
                            if ((outArrSize - (Int32)usedSize) >= sizeOfType)
                            {
                                // Unpack direction: arguments are swapped so the packed buffer is
                                // the source and the variable's memory the destination.
                                copied = copyBuffer(pData, pPackD, sizeOfType);
                                if (-1 != copied)
                                {
                                    usedSize += (UInt32)copied;
                                    pPackD += copied;
                                    pData += copied;
                                    bOK = true;
                                }
                                else
                                {
                                    err = ErrorValues.TYPEERR;
                                    bError = true;
                                }
                            }
                            else
                            {
                                err = ErrorValues.PBUFF2SMALL;
                                bError = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // A job value of zero does nothing and is reported as a format error.
                err = ErrorValues.FORMATERR;
            }

            return bOK;
        }

        /// <summary>
        /// Runs usJobs over the type behind typeHandle and returns the CRC. usCRC carries the
        /// running CRC through the recursion. The walk ends at the first element that fails, and
        /// err tells why.
        /// </summary>
        public UInt16 getCRCAndCopy(IntPtr typeHandle, ref UInt16 usCRC, Jobs usJobs)
        {
            // The success flag is discarded; the returned CRC covers every element handled before
            // any failure, so callers must check err.
            crcAndCopyType(typeHandle, ref usCRC, usJobs);
            return usCRC;
        }

        /*
         * An elementary type goes through elementaryCrcNCopy. A value type takes one nesting level
         * and walks its fields in declaration order, lying back to back, then gives the level back.
         * Returns whether every element succeeded.
         */
        private bool crcAndCopyType(IntPtr typeHandle, ref UInt16 usCRC, Jobs usJobs)
        {
            bool bOK = false;
            Int32 sizeOfType;
            bool isElementary;
            // TypeInfo.GetType gives the element-type code that checkType and toUns switch on.
            ElemType memberType = (ElemType)TypeInfo.GetType(typeHandle);

            if (false == checkType(memberType, out sizeOfType, out isElementary))
            {
                err = ErrorValues.TYPEERR;
            }
            else if (true == isElementary)
            {
                // The unsigned equivalent is passed for the CRC, while sizeOfType still comes from
                // the original type.
                bOK = elementaryCrcNCopy(toUns(memberType), sizeOfType, ref usCRC, usJobs);
            }
            else if (true == checkAndIncrementNestingDepth())
            {
                bOK = true;
                // Each field is handled recursively at the current cursors, so a nested struct is
                // flattened in place.
                foreach (IntPtr fieldHandle in TypeInfo.GetFieldTypeHandles(typeHandle))
                {
                    // The first failing field stops the loop; later fields are not visited and the
                    // cursors stay where that field left them.
                    if (false == crcAndCopyType(fieldHandle, ref usCRC, usJobs))
                    {
                        bOK = false;
                        break;
                    }
                }
                // Given back on failure too, so nDepth returns to the value it had before this
                // struct.
                nDepth -= 1;
            }
            else
            {
                // Reached when the nesting limit is hit; the struct's fields are not visited.
                err = ErrorValues.FORMATERR;
            }
            return bOK;
        }
        #endregion /* Methods           */
    }
}
