using System.Runtime.InteropServices;

namespace Confluent.Kafka.Internal.Interop;

// The common base of the native handles: zero is the invalid value and the handle is owned.
internal abstract class SafeHandleZeroIsInvalid : SafeHandle
{
    protected SafeHandleZeroIsInvalid()
        : base(invalidHandleValue: 0, ownsHandle: true)
    {
    }

    /// <summary>
    /// Only zero is treated as no handle; every other value is released.
    /// </summary>
    public override bool IsInvalid => handle == 0;
}
