// Stand-in for the driver contract that the controller runtime hands a network-variable driver:
// the delegates through which it reaches each variable's data, and the publisher and subscriber
// descriptions that only the firmware's native half reads.

namespace Eclr
{
    /// <summary>
    /// Fills the buffer with a publisher's current data.
    /// </summary>
    public delegate void GetData(byte[] data);

    /// <summary>
    /// Hands a subscriber the data received for it.
    /// </summary>
    public delegate void SetData(byte[] data);

    public delegate uint GetDataLengthPublisher();

    public delegate uint GetDataLengthSubscriber();

    public struct PublisherInfo
    {
    }

    public struct SubscriberInfo
    {
    }
}
