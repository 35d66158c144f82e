// Does the runtime's part: hands a publisher's and a subscriber's variable to the library as Any,
// starts an NVTCPUDP with one publisher and one subscriber, and prints the subscriber's variable
// as it follows the publisher's.
using System;
using System.Iec61131Lib;
using System.Runtime.InteropServices;
using System.Threading;
using Eclr;
using ProConOS_eCLR;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct Measurement
{
    public bool valid;
    public int count;
    public double level;
}

static unsafe class Program
{
    static void Main()
    {
        // Native zeroed memory gives each struct a fixed address, which the Any values below point
        // to for the whole run.
        Measurement* published = (Measurement*)NativeMemory.AllocZeroed((nuint)sizeof(Measurement));
        Measurement* subscribed = (Measurement*)NativeMemory.AllocZeroed((nuint)sizeof(Measurement));
        // Both variables share one type handle and length, so packing and unpacking walk the same
        // field list and the same 13 bytes.
        IntPtr typeHandle = typeof(Measurement).TypeHandle.Value;
        Any publisherVariable = new Any { pValue = published, nLength = (uint)sizeof(Measurement), pRuntimeTypeHandle = typeHandle };
        Any subscriberVariable = new Any { pValue = subscribed, nLength = (uint)sizeof(Measurement), pRuntimeTypeHandle = typeHandle };

        uint size = 0, crc = 0;
        // GetDataInfo fills in the packed size and a type CRC; that size is then what both length
        // delegates report.
        NetVarPackUnpack.GetDataInfo(ref publisherVariable, ref size, ref crc);
        Console.WriteLine($"Measurement: {size} bytes, type CRC 0x{crc:X4}");

        NVTCPUDP driver = new NVTCPUDP();
        driver.SetGroupNumbers(1, 1);
        // Packs from offset 0 of the driver's buffer under the mutex, so the main loop's write to
        // *published never lands in the middle of a pack.
        driver.AddPublisherDelegates(data =>
        {
            NVTCPUDP.EnterMutex();
            uint offset = 0;
            NetVarPackUnpack.PackData(ref publisherVariable, data, ref offset);
            NVTCPUDP.LeaveMutex();
        }, () => size);
        // Unpacks into the subscriber's struct under the same mutex that the main loop takes
        // before it reads *subscribed.
        driver.AddSubscriberDelegates(data =>
        {
            NVTCPUDP.EnterMutex();
            uint offset = 0;
            NetVarPackUnpack.UnPackData(data, ref offset, ref subscriberVariable);
            NVTCPUDP.LeaveMutex();
        }, () => size);

        string parameter =
            "<publisherDataPacket maxEntries=\"32\" reservedSlots=\"2\" timeOut=\"500000\" />" +
            "<requestDataPacket maxEntries=\"32\" reservedSlots=\"2\" timeOut=\"500000\" />" +
            "<subscriberDataPacket maxEntries=\"32\" reservedSlots=\"2\" timeOut=\"500000\" />";
        // One publisher and one subscriber, as in SetGroupNumbers(1, 1).
        PublisherInfo[] publishers = new PublisherInfo[1];
        SubscriberInfo[] subscribers = new SubscriberInfo[1];
        driver.Init(ref parameter, ref publishers, ref subscribers);

        Measurement[] values =
        {
            new Measurement { valid = true, count = 1, level = 0.25 },
            new Measurement { valid = false, count = 2, level = 7.5 }
        };
        foreach (Measurement value in values)
        {
            // The struct is written under the mutex, so the publisher delegate only ever sees a
            // whole value.
            NVTCPUDP.EnterMutex();
            *published = value;
            NVTCPUDP.LeaveMutex();
            Console.WriteLine($"publisher:  valid={value.valid} count={value.count} level={value.level}");

            // Gives the driver's cycles time to carry the value across. Nothing here waits for it
            // to arrive, so the subscriber line can still show the earlier value.
            Thread.Sleep(100);
            NVTCPUDP.EnterMutex();
            // The struct is copied out under the mutex, so the value printed is never half
            // unpacked.
            Measurement seen = *subscribed;
            NVTCPUDP.LeaveMutex();
            Console.WriteLine($"subscriber: valid={seen.valid} count={seen.count} level={seen.level}");
        }
    }
}
