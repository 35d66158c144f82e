// Stand-in for the controller runtime's Eclr attributes. On the controller they tell the
// runtime which members the firmware implements natively and which driver a class is; here
// they only mark the code.
using System;

namespace Eclr
{
    /// <summary>
    /// Marks a type or member whose implementation is the firmware's.
    /// </summary>
    public class NativeAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a member of a native class that runs as managed code.
    /// </summary>
    public class ManagedAttribute : Attribute
    {
    }

    /// <summary>
    /// Names the network-variable driver that a class implements.
    /// </summary>
    public class NetVarDriverAttribute : Attribute
    {
        public NetVarDriverAttribute(string name)
        {
        }
    }
}
