using System;
using System.Linq;
using System.Threading;
using System.Iec61131Lib;
using Eclr;
using Eclr.Pcos;

namespace ProConOS_eCLR
{   
    /*
     * Class definition of CRC16
     */  
    public class CRC16        
    {
        #region TABLE
        //Table of crc-values of all one-byte messages
        private static UInt16[] crcT;
        /// <summary>
        /// The table and the endian type are static and filled only by the first instance.
        /// calcCRC16 and addByteToCRC16 read crcT, so a CRC16 must have been constructed before
        /// either is called.
        /// </summary>
        public CRC16()
        {
            /*
             * Check whether crcTable is not anymore filled with content. 
             * Could be the case when more then one IEC is compiled and no new CLR reset is performed. 
             */
            if (crcT == null)
            {
                // Each entry is the table value for one byte value 0 to 255. Changing any entry
                // changes every CRC computed with it.
                crcT = new UInt16[256];

                crcT[0] = 0x0000;
                crcT[1] = 0x1189;
                crcT[2] = 0x2312;
                crcT[3] = 0x329B;

                crcT[4] = 0x4624;
                crcT[5] = 0x57AD;
                crcT[6] = 0x6536;
                crcT[7] = 0x74BF;

                crcT[8] = 0x8C48;
                crcT[9] = 0x9DC1;
                crcT[10] = 0xAF5A;
                crcT[11] = 0xBED3;

                crcT[12] = 0xCA6C;
                crcT[13] = 0xDBE5;
                crcT[14] = 0xE97E;
                crcT[15] = 0xF8F7;

                crcT[16] = 0x1081;
                crcT[17] = 0x0108;
                crcT[18] = 0x3393;
                crcT[19] = 0x221A;

                crcT[20] = 0x56A5;
                crcT[21] = 0x472C;
                crcT[22] = 0x75B7;
                crcT[23] = 0x643E;

                crcT[24] = 0x9CC9;
                crcT[25] = 0x8D40;
                crcT[26] = 0xBFDB;
                crcT[27] = 0xAE52;

                crcT[28] = 0xDAED;
                crcT[29] = 0xCB64;
                crcT[30] = 0xF9FF;
                crcT[31] = 0xE876;

                crcT[32] = 0x2102;
                crcT[33] = 0x308B;
                crcT[34] = 0x0210;
                crcT[35] = 0x1399;

                crcT[36] = 0x6726;
                crcT[37] = 0x76AF;
                crcT[38] = 0x4434;
                crcT[39] = 0x55BD;

                crcT[40] = 0xAD4A;
                crcT[41] = 0xBCC3;
                crcT[42] = 0x8E58;
                crcT[43] = 0x9FD1;

                crcT[44] = 0xEB6E;
                crcT[45] = 0xFAE7;
                crcT[46] = 0xC87C;
                crcT[47] = 0xD9F5;

                crcT[48] = 0x3183;
                crcT[49] = 0x200A;
                crcT[50] = 0x1291;
                crcT[51] = 0x0318;

                crcT[52] = 0x77A7;
                crcT[53] = 0x662E;

                crcT[54] = 0x54B5;
                crcT[55] = 0x453C;

                crcT[56] = 0xBDCB;
                crcT[57] = 0xAC42;
                crcT[58] = 0x9ED9;
                crcT[59] = 0x8F50;

                crcT[60] = 0xFBEF;
                crcT[61] = 0xEA66;
                crcT[62] = 0xD8FD;
                crcT[63] = 0xC974;

                crcT[64] = 0x4204;
                crcT[65] = 0x538D;
                crcT[66] = 0x6116;
                crcT[67] = 0x709F;

                crcT[68] = 0x0420;
                crcT[69] = 0x15A9;
                crcT[70] = 0x2732;
                crcT[71] = 0x36BB;

                crcT[72] = 0xCE4C;
                crcT[73] = 0xDFC5;
                crcT[74] = 0xED5E;
                crcT[75] = 0xFCD7;

                crcT[76] = 0x8868;
                crcT[77] = 0x99E1;
                crcT[78] = 0xAB7A;
                crcT[79] = 0xBAF3;

                crcT[80] = 0x5285;
                crcT[81] = 0x430C;
                crcT[82] = 0x7197;
                crcT[83] = 0x601E;

                crcT[84] = 0x14A1;
                crcT[85] = 0x0528;
                crcT[86] = 0x37B3;
                crcT[87] = 0x263A;

                crcT[88] = 0xDECD;
                crcT[89] = 0xCF44;
                crcT[90] = 0xFDDF;
                crcT[91] = 0xEC56;

                crcT[92] = 0x98E9;
                crcT[93] = 0x8960;
                crcT[94] = 0xBBFB;
                crcT[95] = 0xAA72;

                crcT[96] = 0x6306;
                crcT[97] = 0x728F;
                crcT[98] = 0x4014;

                crcT[99] = 0x519D;
                crcT[100] = 0x2522;
                crcT[101] = 0x34AB;
                crcT[102] = 0x0630;

                crcT[103] = 0x17B9;
                crcT[104] = 0xEF4E;
                crcT[105] = 0xFEC7;
                crcT[106] = 0xCC5C;

                crcT[107] = 0xDDD5;
                crcT[108] = 0xA96A;
                crcT[109] = 0xB8E3;
                crcT[110] = 0x8A78;

                crcT[111] = 0x9BF1;
                crcT[112] = 0x7387;

                crcT[113] = 0x620E;
                crcT[114] = 0x5095;
                crcT[115] = 0x411C;

                crcT[116] = 0x35A3;
                crcT[117] = 0x242A;
                crcT[118] = 0x16B1;
                crcT[119] = 0x0738;

                crcT[120] = 0xFFCF;
                crcT[121] = 0xEE46;
                crcT[122] = 0xDCDD;
                crcT[123] = 0xCD54;

                crcT[124] = 0xB9EB;
                crcT[125] = 0xA862;
                crcT[126] = 0x9AF9;
                crcT[127] = 0x8B70;

                crcT[128] = 0x8408;
                crcT[129] = 0x9581;
                crcT[130] = 0xA71A;
                crcT[131] = 0xB693;

                crcT[132] = 0xC22C;
                crcT[133] = 0xD3A5;

                crcT[134] = 0xE13E;
                crcT[135] = 0xF0B7;

                crcT[136] = 0x0840;
                crcT[137] = 0x19C9;
                crcT[138] = 0x2B52;
                crcT[139] = 0x3ADB;

                crcT[140] = 0x4E64;
                crcT[141] = 0x5FED;
                crcT[142] = 0x6D76;
                crcT[143] = 0x7CFF;

                crcT[144] = 0x9489;
                crcT[145] = 0x8500;
                crcT[146] = 0xB79B;
                crcT[147] = 0xA612;

                crcT[148] = 0xD2AD;
                crcT[149] = 0xC324;
                crcT[150] = 0xF1BF;
                crcT[151] = 0xE036;

                crcT[152] = 0x18C1;
                crcT[153] = 0x0948;
                crcT[154] = 0x3BD3;
                crcT[155] = 0x2A5A;

                crcT[156] = 0x5EE5;
                crcT[157] = 0x4F6C;
                crcT[158] = 0x7DF7;
                crcT[159] = 0x6C7E;

                crcT[160] = 0xA50A;
                crcT[161] = 0xB483;
                crcT[162] = 0x8618;
                crcT[163] = 0x9791;

                crcT[164] = 0xE32E;
                crcT[165] = 0xF2A7;
                crcT[166] = 0xC03C;
                crcT[167] = 0xD1B5;

                crcT[168] = 0x2942;
                crcT[169] = 0x38CB;
                crcT[170] = 0x0A50;
                crcT[171] = 0x1BD9;

                crcT[172] = 0x6F66;
                crcT[173] = 0x7EEF;
                crcT[174] = 0x4C74;
                crcT[175] = 0x5DFD;

                crcT[176] = 0xB58B;
                crcT[177] = 0xA402;
                crcT[178] = 0x9699;
                crcT[179] = 0x8710;

                crcT[180] = 0xF3AF;
                crcT[181] = 0xE226;
                crcT[182] = 0xD0BD;
                crcT[183] = 0xC134;

                crcT[184] = 0x39C3;
                crcT[185] = 0x284A;
                crcT[186] = 0x1AD1;
                crcT[187] = 0x0B58;

                crcT[188] = 0x7FE7;
                crcT[189] = 0x6E6E;
                crcT[190] = 0x5CF5;
                crcT[191] = 0x4D7C;

                crcT[192] = 0xC60C;
                crcT[193] = 0xD785;
                crcT[194] = 0xE51E;
                crcT[195] = 0xF497;

                crcT[196] = 0x8028;
                crcT[197] = 0x91A1;

                crcT[198] = 0xA33A;
                crcT[199] = 0xB2B3;
                crcT[200] = 0x4A44;

                crcT[201] = 0x5BCD;
                crcT[202] = 0x6956;
                crcT[203] = 0x78DF;
                crcT[204] = 0x0C60;
                crcT[205] = 0x1DE9;
                crcT[206] = 0x2F72;
                crcT[207] = 0x3EFB;
                crcT[208] = 0xD68D;
                crcT[209] = 0xC704;
                crcT[210] = 0xF59F;
                crcT[211] = 0xE416;
                crcT[212] = 0x90A9;
                crcT[213] = 0x8120;
                crcT[214] = 0xB3BB;
                crcT[215] = 0xA232;

                crcT[216] = 0x5AC5;
                crcT[217] = 0x4B4C;
                crcT[218] = 0x79D7;
                crcT[219] = 0x685E;

                crcT[220] = 0x1CE1;
                crcT[221] = 0x0D68;
                crcT[222] = 0x3FF3;
                crcT[223] = 0x2E7A;

                crcT[224] = 0xE70E;
                crcT[225] = 0xF687;
                crcT[226] = 0xC41C;
                crcT[227] = 0xD595;

                crcT[228] = 0xA12A;
                crcT[229] = 0xB0A3;
                crcT[230] = 0x8238;
                crcT[231] = 0x93B1;

                crcT[232] = 0x6B46;
                crcT[233] = 0x7ACF;
                crcT[234] = 0x4854;
                crcT[235] = 0x59DD;

                crcT[236] = 0x2D62;
                crcT[237] = 0x3CEB;
                crcT[238] = 0x0E70;
                crcT[239] = 0x1FF9;

                crcT[240] = 0xF78F;
                crcT[241] = 0xE606;
                crcT[242] = 0xD49D;
                crcT[243] = 0xC514;

                crcT[244] = 0xB1AB;
                crcT[245] = 0xA022;
                crcT[246] = 0x92B9;
                crcT[247] = 0x8330;

                crcT[248] = 0x7BC7;
                crcT[249] = 0x6A4E;
                crcT[250] = 0x58D5;
                crcT[251] = 0x495C;

                crcT[252] = 0x3DE3;
                crcT[253] = 0x2C6A;
                crcT[254] = 0x1EF1;
                crcT[255] = 0x0F78;
            }

            if (s_eType == eType.ETYPEUNDEF)
            {
                s_eType = determineEndianType();
            }
        }
        #endregion
        /*
        * Helper function to determine whether OS runs on little or big endian environment.
        */
        private static eType determineEndianType()
        {
            if (Helper.IsLittleEndian())
            {
                return eType.ELITTLE;
            }
            else
            {
                return eType.EBIG;
            }
        }

        #region Static members
        /// <summary>
        /// Stays ETYPEUNDEF until the first CRC16 is constructed, and calcCRC16 does no byte swap
        /// while it does.
        /// </summary>
        private static eType s_eType = eType.ETYPEUNDEF;
        #endregion

        #region Public Methods
        /*
        * This function calculates crc16 for given stream according to the CRC16 polynom.
        * It returns computed CRC value as result.
        */
        unsafe public static UInt16 calcCRC16(byte* pStream, UInt32 streamLength)
        {
            UInt16 usResultCrc = 0;
            byte* p = pStream;

            while (streamLength-- != 0)
            {
                // Table-driven update, one byte per step. The input byte is XORed with the low
                // byte of the running CRC to pick an entry, and that entry is XORed with the old
                // high byte shifted down. A zero-length stream returns 0.
                usResultCrc = (UInt16)(crcT[(byte)(*p ^ (byte)usResultCrc)] ^ (byte)(usResultCrc >> 8));
                p++;
            }

            //If OS is running on big endian environment then turn crc value to big endian for further comparision
            if (s_eType == eType.EBIG)
            {
                // Swaps the two bytes, for example 0x1234 becomes 0x3412.
                usResultCrc = (UInt16)(((usResultCrc & 0x00FF) << 8) | ((usResultCrc & 0xFF00) >> 8));
            }
            return usResultCrc;
        }

        /*
        * This function adds 1 byte to rusCRC16
        */
        public static bool addByteToCRC16(byte inputByte, ref UInt16 rusCRC16)
        {
            bool bOK = false;

            rusCRC16 = (UInt16)(crcT[inputByte ^ (byte)rusCRC16] ^ (byte)(rusCRC16 >> 8));
            bOK = true;

            // A result of 0 is replaced by 1, so the running CRC is never 0 after this call. The
            // method always returns true.
            if ((true == bOK) && (0 == rusCRC16))
            {
                rusCRC16 = 1;
            }

            return bOK;
        }
        #endregion
    }

    /*
     * Each non-generic network variable received via ANC has to be marshalled.
     * This means that composed data types including elementary types has to be taken apart
     * while copying all values into PDU buffer. On the other hand for receive direction
     * received PDU buffer has to be put together from its data values to form a composed data type again.
     * Whereas a IEC function can deal with all kind of data elements the sent over the network the opposite isn't true.
     * There're lots of data types which aren't possible to marshall --> transfer into a PDU buffer.
     * Functions in this class cover encoding/decoding of network variables.
     */
    public class NetVarPackUnpack
    {
        #region Public Methods
        /// <summary>
        /// All calls share this one PackUnpack and its cursor fields, so packing, unpacking and
        /// GetDataInfo calls must not overlap. createInstances() creates it on first use.
        /// </summary>
        private static PackUnpack packInst;
        private static CRC16 crc16Inst;
        private static void createInstances()
        {
            packInst = new PackUnpack();
            // Constructing CRC16 fills the shared table that the CRC steps read.
            crc16Inst = new CRC16();
            packInst.nDepth = 0;
        }
        // Dieser Funktion wird ein PackedData Puffer, in dem die Daten
        // abgelegt werden und ein Zeiger auf die zu packenden Daten uebergeben
        unsafe static private void PackDataFromData(byte* pPackedData, byte* pData)
        {
            if (pPackedData == null || pData == null)
            {
                return;
            }
            // usCRC used for recursive entry in packData
            UInt16 usCRC = 0;
            packInst.pPackD = pPackedData;
            packInst.pData = pData;

            bool isElementary;
            // Typeninformation aus der ClrObjektHandle tabelle holen
            ElemType typeInfo = (ElemType)Eclr.TypeInfo.GetType(packInst.pvData.pRuntimeTypeHandle);
            int sizeOfType = 0;
            // For a type checkType rejects, nothing is copied and err is TYPEERR.
            if (true == packInst.checkType(typeInfo, out sizeOfType, out isElementary))
            {
                packInst.getCRCAndCopy(packInst.pvData.pRuntimeTypeHandle, ref usCRC, Jobs.CRCANDCOPY);
            }
            else
            {
                packInst.err = ErrorValues.TYPEERR;
            }
            return;
        }


        unsafe static public void PackData(ref Any data, byte[] packedData, ref UInt32 offset)
        {
            if (packInst == null)
            {
                createInstances();
            }
            packInst.pvData = data;
            byte* pData = (byte*)data.pValue;
            // nDepth restarts at 0 for each value, so nesting is counted per call.
            packInst.nDepth = 0;
            // When the value pointer is null or offset lies past the buffer end, nothing is packed
            // and offset stays unchanged. outArrSize is the room left after offset: a 16-byte
            // buffer with offset 4 gives 12.
            if (pData != null && offset <= (UInt32)packedData.Length)
            {
                packInst.outArrSize = packedData.Length - (Int32)offset;
                packInst.usedSize = 0;
                fixed (byte* pBuffer = packedData)
                {
                    byte* ptr = pBuffer + offset;
                    PackDataFromData(ptr, pData);
                }
                // offset advances by the full value length even when packing stopped early and
                // left an error in packInst.err.
                offset += data.nLength;    // Anzahl der consumed bytes ist laenge des pvDaten;
            }
        }

        // Dieser Funktion wird ein PackedData Puffer, in dem die Daten
        // liegen und ein Zeiger auf einen initialisiertes MenschMaschine Objekt uebergeben
        unsafe static private void UnPackDataFromPacketData(byte* pPackedData, byte* pData)
        {
            if (pPackedData == null || pData == null)
            {
                return;
            }
            // usCRC used for recursive entry in packData
            UInt16 usCRC = 0;
            //
            packInst.pPackD = pPackedData;
            packInst.pData = pData;

            int sizeOfType; bool isElementary;
            ElemType typeInfo = (ElemType)Eclr.TypeInfo.GetType(packInst.pvData.pRuntimeTypeHandle);

            // For a rejected type, nothing is written into the value and err is TYPEERR.
            if (false == packInst.checkType(typeInfo, out sizeOfType, out isElementary))
            {
                packInst.err = ErrorValues.TYPEERR;
                return;
            }

            packInst.getCRCAndCopy(packInst.pvData.pRuntimeTypeHandle, ref usCRC, Jobs.GETCRC);
            // The GETCRC pass may move pPackD and pData (elementaryCrcNCopy moves both in its
            // unpacking CRC step), so both cursors are reset before the STOREDATA pass. usCRC is
            // not reset, so the second pass continues from the CRC the first pass left.
            packInst.pPackD = pPackedData;
            packInst.pData = pData;
            packInst.getCRCAndCopy(packInst.pvData.pRuntimeTypeHandle, ref usCRC, Jobs.STOREDATA);
            return;
        }

        unsafe public static void UnPackData(byte[] packedData, ref UInt32 offset, ref Any data)
        {
            if (packInst == null)
            {
                createInstances();
            }
            packInst.pvData = data;
            byte* pData = (byte*)data.pValue;
            packInst.nDepth = 0;
            // Same guard and room calculation as PackData, applied to the incoming buffer.
            if (pData != null && offset <= (UInt32)packedData.Length)
            {
                packInst.outArrSize = packedData.Length - (Int32)offset;
                packInst.usedSize = 0;
                fixed (byte* pBuffer = packedData)
                {
                    byte* ptr = pBuffer + offset;
                    UnPackDataFromPacketData(ptr, pData);
                }
                offset += data.nLength;    // Anzahl der consumed bytes ist laenge des pvDaten;
            }
        }

        // Routine zum Errechnen der Groesse und der Crc Checksumme
        // ueber den zu uebermittelnden struct by Value
        unsafe public static void GetDataInfo(ref Any data, ref UInt32 size, ref UInt32 crc)
        {
            if (packInst == null)
            {
                createInstances();
            }
            size = data.nLength;
            UInt16 init = 0;
            packInst.pData = (byte*)data.pValue;
            packInst.pvData = data;
            // size is the value's nLength. The CRC comes from a walk over the type with the
            // size-and-CRC job.
            crc = packInst.getCRCAndCopy(packInst.pvData.pRuntimeTypeHandle, ref init, Jobs.RETGET_SIZE_CRC);
            packInst.pData = null;
            packInst.pvData.pValue = null;
        }
        #endregion
    }

    /// <summary>
    /// This class is responsible for communication with the network driver
    /// </summary>
    [Native, NetVarDriver("NVTCPUDP")]
    public class NVTCPUDP
    {
        #region Private Methods
        private static int taskPriority;
        private int publisherSendRate;
        private int requestRate;
        private int lifeSignalRate;        
        
        private GetData[] getDataDelegateList;
        private SetData[] setDataDelegateList;
        private GetDataLengthSubscriber[] getDataLengthSubscriberDelegateList;
        private GetDataLengthPublisher[] getDataLengthPublisherDelegateList;
        private ByteArray[] publisherDataList;
        private ByteArray[] subscriberDataList;

        private uint lastPublishTime = 0;
        private uint lastLifeSignalTime = 0;
        private uint lastRequestTime = 0;

        private int publishersCounter;
        private int subscribersCounter;

        private int publishersNumber;
        private int subscribersNumber;
        #endregion

        #region Public Methods
        /// <summary>
        /// Must be called before the Add methods and Init. It sizes the delegate and buffer arrays
        /// and resets both counters. A count of 0 or less leaves the matching arrays as they were
        /// (null on a fresh instance), and the Add methods then ignore their delegates.
        /// </summary>
        [Managed]
        public void SetGroupNumbers(int publishersNumber, int subscribersNumber)
        {
            this.publishersNumber = publishersNumber;
            this.subscribersNumber = subscribersNumber;
            if (publishersNumber > 0)
            {
                getDataDelegateList = new GetData[publishersNumber];
                getDataLengthPublisherDelegateList = new GetDataLengthPublisher[publishersNumber];
                publisherDataList = new ByteArray[publishersNumber];
            }
            if (subscribersNumber > 0)
            {
                setDataDelegateList = new SetData[subscribersNumber];
                getDataLengthSubscriberDelegateList = new GetDataLengthSubscriber[subscribersNumber];
                subscriberDataList = new ByteArray[subscribersNumber];
            }
            publishersCounter = 0;
            subscribersCounter = 0;
        }

        [Managed]
        public static void SetPriority(int priority) 
        {
            taskPriority = priority;
        }

        /// <summary>
        /// Delegates fill slots in call order, and slot i of both lists belongs to the same
        /// publisher. Calling this more often than publishersNumber runs past the array end and
        /// throws IndexOutOfRangeException.
        /// </summary>
        [Managed]
        public void AddPublisherDelegates(GetData getDataDelegate, GetDataLengthPublisher getDataLengthPublisherDelegate)
        {
            if (publishersNumber > 0)
            {
                getDataDelegateList[publishersCounter] = getDataDelegate;
                getDataLengthPublisherDelegateList[publishersCounter] = getDataLengthPublisherDelegate;
                publishersCounter++;
            }
        }

        /// <summary>
        /// Slot order matches the subscriber order. Calls beyond subscribersNumber throw
        /// IndexOutOfRangeException.
        /// </summary>
        [Managed]
        public void AddSubscriberDelegates(SetData setDataDelegate, GetDataLengthSubscriber getDataLengthSubscriberDelegate)
        {
            if (subscribersNumber > 0)
            {
                setDataDelegateList[subscribersCounter] = setDataDelegate;
                getDataLengthSubscriberDelegateList[subscribersCounter] = getDataLengthSubscriberDelegate;
                subscribersCounter++;
            }
        }

        /// <summary>
        /// Initialize the NVDriver
        /// </summary>
        /// <param name="parameter">
        /// <publisherDataPacket maxEntries="32" reservedSlots="2" timeOut="500000" />
        /// <requestDataPacket maxEntries="32" reservedSlots="2" timeOut="500000" />
        /// <subscriberDataPacket maxEntries="32" reservedSlots="2" timeOut="500000" />
        /// </param>
        /// <param name="publishers">Array with publisher data information</param>
        /// <param name="subscribers">Array with subscriber data information</param>
        [Managed]
        public unsafe void Init(ref string parameter, ref PublisherInfo[] publishers, ref SubscriberInfo[] subscribers)
        {
            instance = this;
            //Default values:
            //Send data to the network periodically even if no changes occured            
            publisherSendRate = 1000;
            //Send a request to the network periodically            
            requestRate = 1000;
            //Send a signal that the device is alive periodically            
            lifeSignalRate = 1000;

            //allocate required memmory for the publisher and subscriber data buffers
            if (getDataLengthPublisherDelegateList != null)
            {
                // ByteArray is a struct, so assigning .data through the array element updates the
                // stored element in place. A publisher whose length delegate is null keeps a null
                // buffer. Lengths are read only here.
                for (int i = 0; i < publishersNumber; i++)
                {
                    GetDataLengthPublisher getDataLengthPublisherDelegate = getDataLengthPublisherDelegateList[i];
                    if (getDataLengthPublisherDelegate != null)
                    {
                        uint length = getDataLengthPublisherDelegate();
                        publisherDataList[i].data = new byte[length];
                    }
                }
            }
            if (getDataLengthSubscriberDelegateList != null)
            {
                for (int i = 0; i < subscribersNumber; i++)
                {
                    GetDataLengthSubscriber getDataLengthSubscriberDelegate = getDataLengthSubscriberDelegateList[i];
                    if (getDataLengthSubscriberDelegate != null)
                    {
                        uint length = getDataLengthSubscriberDelegate();
                        subscriberDataList[i].data = new byte[length];
                    }
                }
            }

            InitNative(parameter, publishers, subscribers);
            ThreadStart taskjob = new ThreadStart(process);
            Task task = Resource.CreateTask("TaskNVTCPUDP", TaskType.Interrupt, (ushort)taskPriority, taskjob, null);
            task.SetWatchdog(0);
            //Task period is the physical TCP cycle time, not real publishing time slice
            uint taskPeriod = 6000; //6000us
            task.SetTaskPeriod(taskPeriod);
            Resource.StartProcess();
        }

        [Managed]
        private unsafe void process()
        {
            // One tick value serves all rate checks in this cycle. Unsigned subtraction keeps
            // elapsed times right across counter wrap: last 0xFFFFFF00 and now 0x00000100 give
            // 0x200 (512).
            uint time = Eclr.Environment.GetMicroTickCount();
            //NVTCPUDP RMR Receive (Subscribe): if any new data received -> parse Data and put changed values into this.subscriberDataList
            bool newData = ProcessPublishersListener(subscriberDataList);
            // Life signals and requests are sent only when subscribers were configured. A
            // publisher-only setup sends neither.
            if (setDataDelegateList != null)
            {
                if (newData)
                {
                    // When new data is reported, every subscriber's SetData runs with its whole
                    // buffer, not only the subscribers whose values changed.
                    for (int i = 0; i < subscribersNumber; i++)
                    {
                        SetData setData = setDataDelegateList[i];
                        if (setData != null)
                        {
                            setData(subscriberDataList[i].data);
                        }
                    }
                }

                //send life sign to other devices
                if ((time - lastLifeSignalTime) >= lifeSignalRate)
                {
                    SendLifeSignal();
                    lastLifeSignalTime = time;
                }

                //send request to ANC network
                if ((time - lastRequestTime) >= requestRate)
                {
                    SendRequest();
                    lastRequestTime = time;
                }
            }

            if (getDataDelegateList != null)
            {
                //NVTCPUDP RMR Send (Publish):
                //in UC ANC - all network variables are updated if any of them is changed

                //at first receive data requests to determine, which variables from the publisher list should be send back (matched boolean8)
                ProcessSubscribersListener();

                //check if data has changed since the last publish
                if (isAnyDataChanged() || (time - lastPublishTime) >= publisherSendRate)
                {
                    // All publisher buffers are refreshed before Publish, so one publish carries
                    // values taken in the same cycle. An entry whose GetData is null keeps its
                    // previous contents.
                    for (int i = 0; i < publishersNumber; i++)
                    {
                        GetData getData = getDataDelegateList[i];
                        if (getData != null)
                        {
                            getData(publisherDataList[i].data);
                        }
                    }

                    Publish(publisherDataList);
                    lastPublishTime = time;
                }
            }
        }

        [Managed]
        private bool isAnyDataChanged()
        {
            return false;
        }

        private void InitNative(String parameter, PublisherInfo[] publishers, SubscriberInfo[] subscribers)
        {
            NVTCPUDPFirmware.InitNative(parameter, publishers, subscribers);
        }

        private void ProcessSubscribersListener()
        {
            NVTCPUDPFirmware.ProcessSubscribersListener();
        }

        private bool ProcessPublishersListener(ByteArray[] data)
        {
            //	returns if any data value received from network has changed
            return NVTCPUDPFirmware.ProcessPublishersListener(data?.Select(entry => entry.data).ToArray());
        }

        private void Publish(ByteArray[] data)
        {
            NVTCPUDPFirmware.Publish(data.Select(entry => entry.data).ToArray());
        }

        private void SendLifeSignal()
        {
            NVTCPUDPFirmware.SendLifeSignal();
        }

        private void SendRequest()
        {
            NVTCPUDPFirmware.SendRequest();
        }


        public static void EnterMutex()
        {
            NVTCPUDPFirmware.EnterMutex();
        }

        public static void LeaveMutex()
        {
            NVTCPUDPFirmware.LeaveMutex();
        }
        #endregion

        [Native]
        ~NVTCPUDP()
        {
        }

        /// <summary>
        /// Set by Init to the driver instance being initialised. Null before any Init.
        /// </summary>
        public static NVTCPUDP instance;
    };
}
