/*
 * Tests the NVTCPUDP driver against the loopback firmware's counters and buffers. The first part
 * drives a publisher-only driver and checks the priority its task was created with, that its
 * cycles run, and that no life signal or request goes out. The second part drives a driver with
 * one publisher and one subscriber, whose delegates pack and unpack a Sample through
 * NetVarPackUnpack, and waits for the published value to arrive. The driver's cycles run on
 * threads of their own, so each check polls with WaitUntil and takes the shared mutex before it
 * touches the variables.
 */
using System;
using System.Diagnostics;
using System.Iec61131Lib;
using System.Runtime.InteropServices;
using System.Threading;
using Eclr;
using ProConOS_eCLR;
using Xunit;

// A driver's task never stops and every call shares one PackUnpack: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetVar.Tests
{
    public unsafe class DriverTests
    {
        /// <summary>
        /// Polls every 10 ms for up to 5 s, then evaluates the condition once more, so a condition
        /// that turns true right at the deadline still passes.
        /// </summary>
        private static bool WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            return condition();
        }

        /// <summary>
        /// The parameter string holds only a publisher packet; the arrays are sized to the counts
        /// given, matching the driver's SetGroupNumbers arguments in each caller.
        /// </summary>
        private static void Init(NVTCPUDP driver, int publishersNumber, int subscribersNumber)
        {
            string parameter = "<publisherDataPacket maxEntries=\"32\" reservedSlots=\"2\" timeOut=\"500000\" />";
            PublisherInfo[] publishers = new PublisherInfo[publishersNumber];
            SubscriberInfo[] subscribers = new SubscriberInfo[subscribersNumber];
            driver.Init(ref parameter, ref publishers, ref subscribers);
        }

        [Fact]
        public void PublisherOnlySendsNoLifeSignalOrRequest_AndPublishedValueReachesSubscriber()
        {
            // Publisher only, at the priority set before Init: its cycles run, but no life signal
            // and no request go out.
            NVTCPUDP.SetPriority(3);
            NVTCPUDP publisherOnly = new NVTCPUDP();
            publisherOnly.SetGroupNumbers(1, 0);
            publisherOnly.AddPublisherDelegates(data => data[0]++, () => 4);
            // The firmware counter is static and counts the cycles of every driver so far, so the
            // test waits for three calls past this baseline rather than for an absolute count.
            int cycles = NVTCPUDPFirmware.SubscribersListenerCalls;
            Init(publisherOnly, 1, 0);
            // SetPriority(3) was called before Init, and the stub's CreateTask records the
            // priority of the last task created, so this shows that Init created the task at that
            // priority.
            Assert.Equal(3, Eclr.Pcos.Resource.LastCreatedPriority);
            Assert.True(WaitUntil(() => NVTCPUDPFirmware.SubscribersListenerCalls >= cycles + 3));
            Assert.Equal(0, NVTCPUDPFirmware.LifeSignalsSent);
            Assert.Equal(0, NVTCPUDPFirmware.RequestsSent);

            // Publisher and subscriber of one variable type, through the loopback.
            Sample* published = (Sample*)NativeMemory.AllocZeroed((nuint)sizeof(Sample));
            Sample* subscribed = (Sample*)NativeMemory.AllocZeroed((nuint)sizeof(Sample));
            Any publisherVariable = NetVarPackUnpackTests.AnyOf(published);
            Any subscriberVariable = NetVarPackUnpackTests.AnyOf(subscribed);
            // The driver's task keeps calling both delegates after the test returns, so the
            // finally block clears this flag, and from then on the delegates leave the native
            // Sample memory alone.
            bool packing = true;
            NVTCPUDP driver = new NVTCPUDP();
            driver.SetGroupNumbers(1, 1);
            driver.AddPublisherDelegates(data =>
            {
                NVTCPUDP.EnterMutex();
                uint offset = 0;
                if (packing)
                {
                    NetVarPackUnpack.PackData(ref publisherVariable, data, ref offset);
                }
                NVTCPUDP.LeaveMutex();
            }, () => publisherVariable.nLength);
            driver.AddSubscriberDelegates(data =>
            {
                NVTCPUDP.EnterMutex();
                uint offset = 0;
                if (packing)
                {
                    NetVarPackUnpack.UnPackData(data, ref offset, ref subscriberVariable);
                }
                NVTCPUDP.LeaveMutex();
            }, () => subscriberVariable.nLength);
            Init(driver, 1, 1);

            Sample value = new Sample { b = true, i = 42, n = new Inner { s = -7, d = 0.5 }, f = 3.75f };
            // The write is done under the mutex so that the publisher delegate, which packs under
            // the same mutex, never packs a half-written Sample.
            NVTCPUDP.EnterMutex();
            *published = value;
            NVTCPUDP.LeaveMutex();
            try
            {
                // Compares the whole struct under the mutex, so a Sample that is still being
                // unpacked is never compared.
                Assert.True(WaitUntil(() =>
                {
                    NVTCPUDP.EnterMutex();
                    bool arrived = subscribed->Equals(value);
                    NVTCPUDP.LeaveMutex();
                    return arrived;
                }));
                // Unlike the publisher-only driver, a driver with a subscriber is expected to send
                // both life signals and requests.
                Assert.True(NVTCPUDPFirmware.LifeSignalsSent > 0);
                Assert.True(NVTCPUDPFirmware.RequestsSent > 0);
            }
            finally
            {
                // Clearing the flag under the mutex means no delegate is part way through a pack
                // or unpack when the test ends.
                NVTCPUDP.EnterMutex();
                packing = false;
                NVTCPUDP.LeaveMutex();
            }
        }
    }
}
