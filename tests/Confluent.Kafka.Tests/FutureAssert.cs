using System;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Xunit;

namespace Confluent.Kafka.Tests
{
    // Waits on a future that must fail, and returns the exception it failed with. The test classes bring these
    // in with `using static`.
    internal static class FutureAssert
    {
        internal static T FailsWith<T>(Action wait) where T : Exception
            => Assert.IsType<T>(Assert.Throws<ExecutionException>(wait).InnerException);

        internal static async Task<T> FailsWithAsync<T>(Func<Task> wait) where T : Exception
            => Assert.IsType<T>((await Assert.ThrowsAsync<ExecutionException>(wait)).InnerException);

        internal static T FailsWith<T>(KafkaFuture future) where T : Exception => FailsWith<T>(() => future.Get());

        internal static Task<T> FailsWithAsync<T>(AsyncKafkaFuture future) where T : Exception => FailsWithAsync<T>(() => future.Get());
    }
}
