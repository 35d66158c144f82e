// Stand-in for the controller firmware's native half of the NVTCPUDP driver: a loopback on this
// machine. What is published is kept, and the next receive copies kept buffer i into subscriber
// buffer i; the other calls are counted, and the mutex is one lock.
using System;
using System.Threading;

namespace Eclr
{
    public static class NVTCPUDPFirmware
    {
        private static readonly object mutex = new object();
        private static volatile byte[][] published = new byte[0][];

        public static int InitNativeCalls;
        public static int SubscribersListenerCalls;
        public static int LifeSignalsSent;
        public static int RequestsSent;

        public static void InitNative(string parameter, PublisherInfo[] publishers, SubscriberInfo[] subscribers)
        {
            Interlocked.Increment(ref InitNativeCalls);
        }

        public static void ProcessSubscribersListener()
        {
            Interlocked.Increment(ref SubscribersListenerCalls);
        }

        /// <summary>
        /// Copies kept buffer i into subscriber buffer i where both exist and their lengths match.
        /// Returns whether any byte changed.
        /// </summary>
        public static bool ProcessPublishersListener(byte[][] subscriberBuffers)
        {
            bool changed = false;
            byte[][] kept = published;
            for (int i = 0; subscriberBuffers != null && i < subscriberBuffers.Length && i < kept.Length; i++)
            {
                byte[] source = kept[i];
                byte[] target = subscriberBuffers[i];
                if (source != null && target != null && source.Length == target.Length && !source.AsSpan().SequenceEqual(target))
                {
                    source.CopyTo(target, 0);
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Keeps a copy of each publisher buffer.
        /// </summary>
        public static void Publish(byte[][] publisherBuffers)
        {
            published = Array.ConvertAll(publisherBuffers, buffer => (byte[])buffer?.Clone());
        }

        public static void SendLifeSignal()
        {
            Interlocked.Increment(ref LifeSignalsSent);
        }

        public static void SendRequest()
        {
            Interlocked.Increment(ref RequestsSent);
        }

        public static void EnterMutex()
        {
            Monitor.Enter(mutex);
        }

        public static void LeaveMutex()
        {
            Monitor.Exit(mutex);
        }
    }
}
