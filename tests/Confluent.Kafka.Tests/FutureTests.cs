/*
 * Checks that futures which are already finished, both the awaited AsyncKafkaFuture and the
 * blocking KafkaFuture, report completion, transform their value through ThenApply, keep a thrown
 * exception as a failed future instead of throwing it, and combine through AllOf, where one failed
 * input fails the whole.
 */
using System;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Xunit;

namespace Confluent.Kafka.Tests
{
    public class FutureTests
    {
        [Fact]
        public async Task AsyncFuturesCompleteComposeAndFail()
        {
            AsyncKafkaFuture<int> five = AsyncKafkaFuture.CompletedFuture(5);
            Assert.True(five.IsDone());
            Assert.Equal(5, await five.Get());

            // ThenApply on a completed future yields a completed one, so 5 doubled reads back as
            // 10 without any waiting.
            AsyncKafkaFuture<int> ten = five.ThenApply(new KafkaFuture.BaseFunction<int, int>(x => x * 2));
            Assert.Equal(10, await ten.Get());

            var boom = new InvalidOperationException("boom");
            // The throwing function does not throw out of ThenApply; Get wraps the stored
            // exception in ExecutionException, while ToCompletionStage surfaces the same instance
            // unwrapped.
            AsyncKafkaFuture<int> failed = five.ThenApply<int>(new KafkaFuture.BaseFunction<int, int>(_ => throw boom));
            Assert.True(failed.IsCompletedExceptionally());
            ExecutionException wrapped = await Assert.ThrowsAsync<ExecutionException>(() => failed.Get());
            Assert.Same(boom, wrapped.InnerException);
            Assert.Same(boom, await Assert.ThrowsAsync<InvalidOperationException>(() => failed.ToCompletionStage()));

            AsyncKafkaFuture all = AsyncKafkaFuture.AllOf(five, ten);
            Assert.True(all.IsDone());
            Assert.False(all.IsCompletedExceptionally());
            // One failed input fails AllOf, and its Get reports that input's own exception.
            AsyncKafkaFuture someFailed = AsyncKafkaFuture.AllOf(five, failed);
            Assert.True(someFailed.IsCompletedExceptionally());
            Assert.Same(boom, (await Assert.ThrowsAsync<ExecutionException>(() => someFailed.Get())).InnerException);
        }

        [Fact]
        public void BlockingFuturesComposeAndFail()
        {
            // AllOf with no futures is already done, so the parameterless function passed to
            // ThenApply runs and Get returns 3.
            KafkaFuture none = KafkaFuture.AllOf();
            Assert.True(none.IsDone());
            Assert.Equal(3, none.ThenApply(() => 3).Get());

            var boom = new InvalidOperationException("boom");
            KafkaFuture<int> failed = none.ThenApply<int>(() => throw boom);
            Assert.True(failed.IsCompletedExceptionally());
            Assert.Same(boom, Assert.Throws<ExecutionException>(() => failed.Get()).InnerException);
            Assert.True(KafkaFuture.AllOf(failed, none).IsCompletedExceptionally());
        }
    }
}
