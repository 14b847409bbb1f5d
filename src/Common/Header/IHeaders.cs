using System.Collections;
using System.Collections.Generic;


namespace Confluent.Kafka.Common.Header
{
    /// <summary>
    ///     Message headers.
    /// </summary>
    /// <remarks>
    ///     Duplicate header keys are allowed.
    /// </remarks>
    public interface IHeaders : IEnumerable<IHeader>
    {
        /// <summary>
        ///     Add specified IHeader to the collection of headers.
        /// </summary>
        /// <returns>
        ///     Returns the modified collection.
        /// </returns>
        IHeaders Add(IHeader header);

        /// <summary>
        ///     Add specified key and value to the collection of headers.
        /// </summary>
        /// <returns>
        ///     Returns the modified collection.
        /// </returns>
        IHeaders Add(string key, byte[] value);
        
        /// <summary>
        ///     Removes all the headers with the specified key from the collection of headers.
        /// </summary>
        /// <returns>
        ///     Returns the modified collection.
        /// </returns>
        IHeaders Remove(string key);

        /// <summary>
        ///     Gets the last header with the specified key.
        /// </summary>
        IHeader LastHeader(string key);

        /// <summary>
        ///     Gets all headers with the specified key.
        /// </summary>
        IEnumerable<IHeader> Headers(string key);

        /// <summary>
        ///     Returns all headers in the collection.
        /// </summary>
        IHeader[] ToArray();
    }
}
