// Stand-in for the controller runtime's System.Iec61131Lib.Any: a variable as the runtime hands
// it in, by address, length and runtime type handle.
using System;

namespace System.Iec61131Lib
{
    public unsafe struct Any
    {
        public void* pValue;
        public UInt32 nLength;
        public IntPtr pRuntimeTypeHandle;
    }
}
