using System;

namespace Confluent.Kafka.Internal.Interop;

internal abstract class SafeProducerHandle : SafeClientHandle
{
    /// <summary>
    /// Each ReleaseAfterDestroy call replaces the previous callback; only the last one runs.
    /// </summary>
    private Action? _afterDestroy;

    // The concrete class names its own producer destroyer.
    private protected abstract void DestroyClass(nint classPointer);

    private protected SafeProducerHandle(nint view, nint classPointer)
        : base(view, classPointer)
    {
    }

    // Runs after the class has been destroyed, whether or not the destroy succeeded.
    internal void ReleaseAfterDestroy(Action release)
        => _afterDestroy = release;

    /// <summary>
    /// Sealed so the callback always follows the concrete destroy, even when that destroy throws.
    /// </summary>
    protected sealed override void Destroy(nint classPointer)
    {
        try
        {
            DestroyClass(classPointer);
        }
        finally
        {
            _afterDestroy?.Invoke();
        }
    }
}
