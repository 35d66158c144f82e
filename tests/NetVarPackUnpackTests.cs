/*
 * Tests NetVarPackUnpack and PackUnpack on packed structs. It covers packing and unpacking a
 * Sample at a buffer offset, the length and CRC that GetDataInfo gives, the CRC16 helpers, and
 * each of the three error codes that PackUnpack keeps in err. Every value struct except WithString
 * uses Pack = 1, so sizeof is the sum of the field widths: Sample is 1 + 4 + (2 + 8) + 4 = 19
 * bytes and WideSample is 21. AnyOf builds the Any that a runtime would hand in, and RunJob calls
 * getCRCAndCopy directly with a chosen Jobs set.
 */
using System;
using System.Iec61131Lib;
using System.Runtime.InteropServices;
using System.Text;
using ProConOS_eCLR;
using Xunit;

namespace NetVar.Tests
{
    /// <summary>
    /// Nested inside Sample, so that walking a Sample must descend one level.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Inner
    {
        public short s;
        public double d;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Sample
    {
        public bool b;
        public int i;
        public Inner n;
        public float f;
    }

    /// <summary>
    /// Differs from Inner only in that s is an int, which changes the field widths, the packed size
    /// and the type CRC.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WideInner
    {
        public int s;
        public double d;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WideSample
    {
        public bool b;
        public int i;
        public WideInner n;
        public float f;
    }

    /// <summary>
    /// Needs 5 bytes, with the 4-byte int first; the no-room test gives it a 3-byte buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IntThenByte
    {
        public int i;
        public byte b;
    }

    /// <summary>
    /// The string field makes this type fail with TYPEERR in the test below.
    /// </summary>
    public struct WithString
    {
        public string s;
        public int i;
    }

    public unsafe class NetVarPackUnpackTests
    {
        /// <summary>
        /// Pairs the value's address and sizeof(T) with T's runtime type handle, the three things
        /// an Any carries.
        /// </summary>
        internal static Any AnyOf<T>(T* value) where T : unmanaged
        {
            return new Any { pValue = value, nLength = (uint)sizeof(T), pRuntimeTypeHandle = typeof(T).TypeHandle.Value };
        }

        /// <summary>
        /// The 19 bytes expected for NewSample. The pack test expects them after offset 4, and the
        /// unpack test reads them back into NewSample's values.
        /// </summary>
        private static readonly byte[] samplePacked =
        {
            0x01,
            0x78, 0x56, 0x34, 0x12,
            0xFE, 0xFF,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xF8, 0x3F,
            0x00, 0x00, 0x10, 0x40
        };

        // Runs jobs over type between the whole of buffer and value, as PackData and UnPackData do.
        private static PackUnpack RunJob(byte[] buffer, byte* value, Type type, Jobs jobs)
        {
            // The instance is thrown away, so only its constructor's effects matter before the CRC
            // work.
            new CRC16();
            PackUnpack pack = new PackUnpack();
            UInt16 crc = 0;
            fixed (byte* p = buffer)
            {
                pack.pPackD = p;
                pack.pData = value;
                // The whole buffer counts as room; the no-room test shows a too-short length
                // giving PBUFF2SMALL.
                pack.outArrSize = buffer.Length;
                pack.getCRCAndCopy(type.TypeHandle.Value, ref crc, jobs);
            }
            return pack;
        }

        private static Sample NewSample()
        {
            return new Sample { b = true, i = 0x12345678, n = new Inner { s = -2, d = 1.5 }, f = 2.25f };
        }

        [Fact]
        public void PackData_WritesLittleEndianFieldsBackToBackAndMovesOffset()
        {
            Sample value = NewSample();
            Any data = AnyOf(&value);
            byte[] buffer = new byte[40];
            // Offset 4 leaves four bytes in front untouched; packing 19 bytes moves the offset to
            // 4 + 19 = 23.
            UInt32 offset = 4;

            NetVarPackUnpack.PackData(ref data, buffer, ref offset);

            Assert.Equal(samplePacked, buffer[4..23]);
            // Bytes before 4 and from 23 on stay zero, so packing writes nothing outside its own
            // span.
            Assert.All(buffer[..4], b => Assert.Equal(0, b));
            Assert.All(buffer[23..], b => Assert.Equal(0, b));
            Assert.Equal(23u, offset);
        }

        [Fact]
        public void UnPackData_GivesBackThePackedValues()
        {
            byte[] buffer = new byte[40];
            samplePacked.CopyTo(buffer, 4);
            Sample value = new Sample();
            Any data = AnyOf(&value);
            UInt32 offset = 4;

            NetVarPackUnpack.UnPackData(buffer, ref offset, ref data);

            Assert.Equal(NewSample(), value);
            Assert.Equal(23u, offset);

            // The CRC and the copy in one unpacking pass read each element from its own slot.
            Sample single = new Sample();
            // GETCRC | STOREDATA sets bits 0x0002, 0x0004 and 0x0008, so one unpacking pass both
            // adds to the CRC and copies the data.
            PackUnpack pack = RunJob(samplePacked, (byte*)&single, typeof(Sample), Jobs.GETCRC | Jobs.STOREDATA);
            Assert.Equal(default(ErrorValues), pack.err);
            Assert.Equal(NewSample(), single);
        }

        [Fact]
        public void GetDataInfo_GivesLengthAndCrcOverUnsignedElementTypes()
        {
            Sample value = NewSample();
            Any data = AnyOf(&value);
            UInt32 size = 0, crc = 0;
            NetVarPackUnpack.GetDataInfo(ref data, ref size, ref crc);

            // Each field's unsigned type of the same width.
            UInt16 expected = 0;
            // The expected CRC is built from the unsigned type code of each field's width, in
            // field order: bool to Uint8, int to Uint32, short to Uint16, double to Uint64 and
            // float to Uint32, with no code for the nested Inner itself.
            foreach (ElemType type in new[] { ElemType.Uint8, ElemType.Uint32, ElemType.Uint16, ElemType.Uint64, ElemType.Uint32 })
            {
                CRC16.addByteToCRC16((byte)type, ref expected);
            }
            Assert.Equal(19u, size);
            Assert.Equal(expected, crc);

            WideSample wide = new WideSample();
            Any wideData = AnyOf(&wide);
            UInt32 wideSize = 0, wideCrc = 0;
            NetVarPackUnpack.GetDataInfo(ref wideData, ref wideSize, ref wideCrc);
            Assert.Equal(21u, wideSize);
            // WideInner's int s gives Uint32 where Inner gives Uint16, so the CRC differs and the
            // size grows by 2 to 21.
            Assert.NotEqual(crc, wideCrc);
        }

        [Fact]
        public void CRC16_OfCheckString()
        {
            new CRC16();
            byte[] stream = Encoding.ASCII.GetBytes("123456789");
            fixed (byte* p = stream)
            {
                // The whole-buffer CRC and the byte-by-byte running CRC below must reach the same
                // value, and each added byte must report success.
                Assert.Equal(0x2189, CRC16.calcCRC16(p, (UInt32)stream.Length));
            }

            UInt16 running = 0;
            foreach (byte b in stream)
            {
                Assert.True(CRC16.addByteToCRC16(b, ref running));
            }
            Assert.Equal(0x2189, running);
        }

        [Fact]
        public void NoRoom_IsPBUFF2SMALL_AndTheWalkStopsBeforeCopyingAnything()
        {
            IntThenByte value = new IntThenByte { i = 7, b = 9 };
            byte[] buffer = new byte[3];
            // The first element, a 4-byte int, does not fit in 3 bytes, so the walk stops with
            // PBUFF2SMALL and the buffer stays all zero.
            PackUnpack pack = RunJob(buffer, (byte*)&value, typeof(IntThenByte), Jobs.CRCANDCOPY);

            Assert.Equal(ErrorValues.PBUFF2SMALL, pack.err);
            Assert.Equal(new byte[3], buffer);
        }

        [Fact]
        public void FieldThatCannotBeMarshalled_IsTYPEERR()
        {
            PackUnpack pack = new PackUnpack();
            UInt16 crc = 0;

            // No buffer or value pointer is set, because RETGET_SIZE_CRC moves no cursor.
            pack.getCRCAndCopy(typeof(WithString).TypeHandle.Value, ref crc, Jobs.RETGET_SIZE_CRC);

            Assert.Equal(ErrorValues.TYPEERR, pack.err);
        }

        [Fact]
        public void NestingPastTwelveLevels_IsFORMATERR_AndEachLevelIsGivenBack()
        {
            new CRC16();
            PackUnpack pack = new PackUnpack();
            // Starting at depth 11, walking Inner adds one level to reach 12, which is allowed.
            // Sample holds Inner, so walking it needs 13 levels, which gives FORMATERR. In both
            // cases nDepth is back at 11 afterwards.
            pack.nDepth = 11;
            UInt16 crc = 0;

            pack.getCRCAndCopy(typeof(Inner).TypeHandle.Value, ref crc, Jobs.RETGET_SIZE_CRC);
            Assert.Equal(default(ErrorValues), pack.err);
            Assert.Equal(11, pack.nDepth);

            pack.getCRCAndCopy(typeof(Sample).TypeHandle.Value, ref crc, Jobs.RETGET_SIZE_CRC);
            Assert.Equal(ErrorValues.FORMATERR, pack.err);
            Assert.Equal(11, pack.nDepth);
        }

        [Fact]
        public void NullValueOrOffsetPastEnd_PacksNothingAndKeepsOffset()
        {
            Sample value = NewSample();
            Any data = AnyOf(&value);
            byte[] buffer = new byte[40];

            // An offset of 41 is past the end of the 40-byte buffer, so nothing is packed and the
            // offset stays 41.
            UInt32 offset = 41;
            NetVarPackUnpack.PackData(ref data, buffer, ref offset);
            Assert.Equal(41u, offset);

            // With a null pValue, nothing is packed even at the valid offset 4, and the buffer
            // stays all zero.
            data.pValue = null;
            offset = 4;
            NetVarPackUnpack.PackData(ref data, buffer, ref offset);
            Assert.Equal(4u, offset);
            Assert.Equal(new byte[40], buffer);
        }
    }
}
