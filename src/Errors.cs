/*
 * Defines exception types that each extend a fitting .NET exception base and implement
 * IExceptionText. Every public constructor forwards to an internal constructor that takes a
 * CoreError, a message and an inner exception. That constructor gives the base class the message
 * with null replaced by an empty string, and keeps the message as passed in _givenMessage.
 * IExceptionText.TypeAndMessage hands the instance and the kept message to
 * JavaText.TypeAndMessage, so each class leaves the formatting of that text to JavaText.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka
{
    /// <summary>Thrown when concurrent access is detected (kafka.common.ConcurrentModificationException).</summary>
    public class ConcurrentModificationException : System.InvalidOperationException, IExceptionText
    {
        /// <summary>
        /// Keeps the caller's message exactly, null included, because the base Message never sees
        /// null; TypeAndMessage reads this field so it can tell a missing message from an empty
        /// one.
        /// </summary>
        private readonly string _givenMessage;

        /// <summary>
        /// With no arguments, Message ends up as an empty string while _givenMessage stays null.
        /// </summary>
        public ConcurrentModificationException() : this(default(CoreError), null, null) { }
        public ConcurrentModificationException(string message) : this(default(CoreError), message, null) { }
        /// <summary>
        /// The message comes from JavaText.ToString(innerException) only when one is given; a null
        /// inner exception yields a null message, the same as the parameterless constructor.
        /// </summary>
        public ConcurrentModificationException(System.Exception innerException) : this(default(CoreError), (innerException == null) ? null : JavaText.ToString(innerException), innerException) { }
        public ConcurrentModificationException(string message, System.Exception innerException) : this(default(CoreError), message, innerException) { }
        /// <summary>
        /// The CoreError argument is never read, and public constructors pass its default. The null
        /// message becomes an empty string because System.Exception would otherwise supply its own
        /// generic text for Message.
        /// </summary>
        internal ConcurrentModificationException(CoreError _, string message, System.Exception innerException) : base(message ?? string.Empty, innerException) => _givenMessage = message;

        /// <summary>
        /// Declared explicitly, so it is reachable only through an IExceptionText reference, not as
        /// a public member of the exception.
        /// </summary>
        string IExceptionText.TypeAndMessage() => JavaText.TypeAndMessage(this, _givenMessage);
    }

    /// <summary>Thrown when retrieving the result of an operation that failed with an exception.</summary>
    public class ExecutionException : System.Exception, IExceptionText
    {
        /// <summary>
        /// Keeps the message as given, null included, for TypeAndMessage.
        /// </summary>
        private readonly string _givenMessage;

        /// <summary>
        /// No parameterless or message-only constructor exists here, so every public construction
        /// passes an inner-exception argument, which may still be null.
        /// </summary>
        public ExecutionException(string message, System.Exception innerException) : this(default(CoreError), message, innerException) { }
        /// <summary>
        /// A null innerException leaves both the message and the cause null, and Message becomes
        /// empty.
        /// </summary>
        public ExecutionException(System.Exception innerException) : this(default(CoreError), (innerException == null) ? null : JavaText.ToString(innerException), innerException) { }
        internal ExecutionException(CoreError _, string message, System.Exception innerException) : base(message ?? string.Empty, innerException) => _givenMessage = message;

        string IExceptionText.TypeAndMessage() => JavaText.TypeAndMessage(this, _givenMessage);
    }

    /// <summary>Thrown to indicate that a method has been passed an illegal or inappropriate argument.</summary>
    public class IllegalArgumentException : System.ArgumentException, IExceptionText
    {
        /// <summary>
        /// Holds the unmodified message, while the ArgumentException base sees an empty string in
        /// place of null.
        /// </summary>
        private readonly string _givenMessage;

        public IllegalArgumentException() : this(default(CoreError), null, null) { }
        public IllegalArgumentException(string message) : this(default(CoreError), message, null) { }
        public IllegalArgumentException(string message, System.Exception innerException) : this(default(CoreError), message, innerException) { }
        public IllegalArgumentException(System.Exception innerException) : this(default(CoreError), (innerException == null) ? null : JavaText.ToString(innerException), innerException) { }
        /// <summary>
        /// No constructor passes a parameter name, so ParamName stays null and Message carries no
        /// parameter suffix.
        /// </summary>
        internal IllegalArgumentException(CoreError _, string message, System.Exception innerException) : base(message ?? string.Empty, innerException) => _givenMessage = message;

        string IExceptionText.TypeAndMessage() => JavaText.TypeAndMessage(this, _givenMessage);
    }

    /// <summary>Signals that a method has been invoked at an illegal or inappropriate time.</summary>
    public class IllegalStateException : System.InvalidOperationException, IExceptionText
    {
        /// <summary>
        /// Holds the unmodified message for TypeAndMessage.
        /// </summary>
        private readonly string _givenMessage;

        public IllegalStateException() : this(default(CoreError), null, null) { }
        public IllegalStateException(string message) : this(default(CoreError), message, null) { }
        public IllegalStateException(string message, System.Exception innerException) : this(default(CoreError), message, innerException) { }
        /// <summary>
        /// As in the other classes, the text of a non-null cause becomes the message.
        /// </summary>
        public IllegalStateException(System.Exception innerException) : this(default(CoreError), (innerException == null) ? null : JavaText.ToString(innerException), innerException) { }
        internal IllegalStateException(CoreError _, string message, System.Exception innerException) : base(message ?? string.Empty, innerException) => _givenMessage = message;

        string IExceptionText.TypeAndMessage() => JavaText.TypeAndMessage(this, _givenMessage);
    }

    /// <summary>Thrown when attempting to access an element that lies beyond the bounds of an array or list.</summary>
    public class IndexOutOfBoundsException : System.ArgumentOutOfRangeException, IExceptionText
    {
        /// <summary>
        /// Holds the unmodified message; the ArgumentOutOfRangeException base receives an empty
        /// string instead of null.
        /// </summary>
        private readonly string _givenMessage;

        /// <summary>
        /// Only the parameterless and message-only constructors are public, so user code cannot
        /// attach a cause.
        /// </summary>
        public IndexOutOfBoundsException() : this(default(CoreError), null, null) { }
        public IndexOutOfBoundsException(string message) : this(default(CoreError), message, null) { }
        /// <summary>
        /// Uses the (message, innerException) base overload, which leaves ParamName and ActualValue
        /// null.
        /// </summary>
        internal IndexOutOfBoundsException(CoreError _, string message, System.Exception innerException) : base(message ?? string.Empty, innerException) => _givenMessage = message;

        string IExceptionText.TypeAndMessage() => JavaText.TypeAndMessage(this, _givenMessage);
    }

    /// <summary>Thrown to indicate that a Next call or iterator failed because no more elements exist.</summary>
    public class NoSuchElementException : System.InvalidOperationException, IExceptionText
    {
        /// <summary>
        /// Holds the unmodified message for TypeAndMessage.
        /// </summary>
        private readonly string _givenMessage;

        public NoSuchElementException() : this(default(CoreError), null, null) { }
        public NoSuchElementException(string message) : this(default(CoreError), message, null) { }
        /// <summary>
        /// Code that catches InvalidOperationException also catches this type, since that is its
        /// base.
        /// </summary>
        internal NoSuchElementException(CoreError _, string message, System.Exception innerException) : base(message ?? string.Empty, innerException) => _givenMessage = message;

        string IExceptionText.TypeAndMessage() => JavaText.TypeAndMessage(this, _givenMessage);
    }

    /// <summary>Thrown to indicate that a blocking operation has timed out.</summary>
    public class TimeoutException : System.TimeoutException, IExceptionText
    {
        /// <summary>
        /// Holds the unmodified message for TypeAndMessage.
        /// </summary>
        private readonly string _givenMessage;

        public TimeoutException() : this(default(CoreError), null, null) { }
        public TimeoutException(string message) : this(default(CoreError), message, null) { }
        /// <summary>
        /// The base is written as System.TimeoutException because this class shares its simple
        /// name; a catch of System.TimeoutException also catches it.
        /// </summary>
        internal TimeoutException(CoreError _, string message, System.Exception innerException) : base(message ?? string.Empty, innerException) => _givenMessage = message;

        string IExceptionText.TypeAndMessage() => JavaText.TypeAndMessage(this, _givenMessage);
    }

    /// <summary>Thrown when an operation or method call is invoked on an instance that does not support it.</summary>
    public class UnsupportedOperationException : System.NotSupportedException, IExceptionText
    {
        /// <summary>
        /// Holds the unmodified message for TypeAndMessage.
        /// </summary>
        private readonly string _givenMessage;

        public UnsupportedOperationException() : this(default(CoreError), null, null) { }
        public UnsupportedOperationException(string message) : this(default(CoreError), message, null) { }
        public UnsupportedOperationException(string message, System.Exception innerException) : this(default(CoreError), message, innerException) { }
        /// <summary>
        /// A null innerException gives a null message, which the internal constructor turns into an
        /// empty Message.
        /// </summary>
        public UnsupportedOperationException(System.Exception innerException) : this(default(CoreError), (innerException == null) ? null : JavaText.ToString(innerException), innerException) { }
        internal UnsupportedOperationException(CoreError _, string message, System.Exception innerException) : base(message ?? string.Empty, innerException) => _givenMessage = message;

        /// <summary>
        /// JavaText receives this instance together with the raw message, so it can use both the
        /// runtime type and whether a message was given.
        /// </summary>
        string IExceptionText.TypeAndMessage() => JavaText.TypeAndMessage(this, _givenMessage);
    }
}
