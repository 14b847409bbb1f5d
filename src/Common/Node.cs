namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     A broker of the cluster.
    /// </summary>
    public class Node
    {
        private readonly int _id;
        private readonly string _host;
        private readonly int _port;
        private readonly string _rack;
        private readonly bool _isFenced;

        /// <param name="rack">
        ///     The broker's rack, <c>null</c> when it has none.
        /// </param>
        public Node(int id, string host, int port, string rack, bool isFenced)
        {
            _id = id;
            _host = host;
            _port = port;
            _rack = rack;
            _isFenced = isFenced;
        }

        public int Id() => _id;

        public string Host() => _host;

        public int Port() => _port;

        /// <summary>
        ///     The broker's rack, or <c>null</c>.
        /// </summary>
        public string Rack() => _rack;

        public bool IsFenced() => _isFenced;
    }
}
