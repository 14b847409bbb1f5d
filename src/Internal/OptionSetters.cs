/*
 * Records which setters have run, each name once, ordered so that the most recently run setter
 * comes last.
 */
using System.Collections.Generic;

namespace Confluent.Kafka.Internal
{
    internal sealed class OptionSetters
    {
        /// <summary>
        ///     The setters, most recently used last.
        /// </summary>
        internal IReadOnlyList<string> InOrder => _ran;
        internal void Ran(string setter)
        {
            // Removing the name first moves a repeated setter to the end instead of listing it
            // twice.
            _ran.Remove(setter);
            _ran.Add(setter);
        }
        private readonly List<string> _ran = new List<string>();
    }
}
