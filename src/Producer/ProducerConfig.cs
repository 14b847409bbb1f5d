namespace Confluent.Kafka.Producer;

/// <summary>Configuration property names for the producer.</summary>
public class ProducerConfig
{
    /// <summary>
    /// The cluster bootstrap address(es) for broker discovery, as a comma-separated
    /// set of <c>host:port</c> entries.
    /// </summary>
    public const string BOOTSTRAP_SERVERS_CONFIG = "bootstrap.servers";

    /// <summary>Controls how the client resolves broker DNS names.</summary>
    public const string CLIENT_DNS_LOOKUP_CONFIG = "client.dns.lookup";

    /// <summary>The period after which cached cluster metadata is refreshed.</summary>
    public const string METADATA_MAX_AGE_CONFIG = "metadata.max.age.ms";

    /// <summary>The last-use interval after which a per-broker metadata record is discarded.</summary>
    public const string METADATA_MAX_IDLE_CONFIG = "metadata.max.idle.ms";

    /// <summary>The maximum size in bytes of one per-partition batch.</summary>
    public const string BATCH_SIZE_CONFIG = "batch.size";

    /// <summary>Allows the partitioner to shift records away from slower partitions.</summary>
    public const string PARTITIONER_ADAPTIVE_PARTITIONING_ENABLE_CONFIG = "partitioner.adaptive.partitioning.enable";

    /// <summary>How long a partition may go unavailable before it is considered unusable for sticky assignment.</summary>
    public const string PARTITIONER_AVAILABILITY_TIMEOUT_MS_CONFIG = "partitioner.availability.timeout.ms";

    /// <summary>Makes the partitioner ignore the key, combining with adaptive partitioning for the best distribution.</summary>
    public const string PARTITIONER_IGNORE_KEYS_CONFIG = "partitioner.ignore.keys";

    /// <summary>Makes the partitioner prefer partitions with a matching broker rack.</summary>
    public const string PARTITIONER_RACK_AWARE_CONFIG = "partitioner.rack.aware";

    /// <summary>The number of broker acknowledgements required before a request completes.</summary>
    public const string ACKS_CONFIG = "acks";

    /// <summary>Milliseconds the producer waits to fill a batch before sending it.</summary>
    public const string LINGER_MS_CONFIG = "linger.ms";

    /// <summary>The maximum time the client waits for a response to a request.</summary>
    public const string REQUEST_TIMEOUT_MS_CONFIG = "request.timeout.ms";

    /// <summary>The upper bound on the time from send completion until the message is considered delivered.</summary>
    public const string DELIVERY_TIMEOUT_MS_CONFIG = "delivery.timeout.ms";

    /// <summary>The client identifier included in requests to the brokers.</summary>
    public const string CLIENT_ID_CONFIG = "client.id";

    /// <summary>The client rack identifier.</summary>
    public const string CLIENT_RACK_CONFIG = "client.rack";

    /// <summary>The default value of the client rack property.</summary>
    public const string DEFAULT_CLIENT_RACK = "";

    /// <summary>The TCP send buffer size in bytes (SO_SNDBUF).</summary>
    public const string SEND_BUFFER_CONFIG = "send.buffer.bytes";

    /// <summary>The TCP receive buffer size in bytes (SO_RCVBUF).</summary>
    public const string RECEIVE_BUFFER_CONFIG = "receive.buffer.bytes";

    /// <summary>The maximum size of a request.</summary>
    public const string MAX_REQUEST_SIZE_CONFIG = "max.request.size";

    /// <summary>The fixed delay before retrying to connect to a broker. Exposed as a client-level property.</summary>
    public const string RECONNECT_BACKOFF_MS_CONFIG = "reconnect.backoff.ms";

    /// <summary>The upper bound of the exponential reconnect backoff. Exposed as a client-level property.</summary>
    public const string RECONNECT_BACKOFF_MAX_MS_CONFIG = "reconnect.backoff.max.ms";

    /// <summary>The maximum time Send() or transactional calls may block when metadata is unavailable or buffer space is exhausted.</summary>
    public const string MAX_BLOCK_MS_CONFIG = "max.block.ms";

    /// <summary>The total memory in bytes the producer uses to buffer records awaiting transmission.</summary>
    public const string BUFFER_MEMORY_CONFIG = "buffer.memory";

    /// <summary>How the producer memory pool is divided: 'full' (no dynamic allocation) or 'incremental'.</summary>
    public const string BUFFER_MEMORY_ALLOCATION_STRATEGY_CONFIG = "buffer.memory.allocation.strategy";

    /// <summary>The 'full' memory allocation strategy name.</summary>
    public const string BUFFER_MEMORY_ALLOCATION_STRATEGY_FULL = "full";

    /// <summary>The 'incremental' memory allocation strategy name.</summary>
    public const string BUFFER_MEMORY_ALLOCATION_STRATEGY_INCREMENTAL = "incremental";

    /// <summary>The initial delay before retrying a failed request. Exposed as a client-level property.</summary>
    public const string RETRY_BACKOFF_MS_CONFIG = "retry.backoff.ms";

    /// <summary>The upper bound of the exponential retry backoff for failed requests. Exposed as a client-level property.</summary>
    public const string RETRY_BACKOFF_MAX_MS_CONFIG = "retry.backoff.max.ms";

    /// <summary>The maximum time bootstrap.servers hostnames are resolved and used as the discovery set.</summary>
    public const string BOOTSTRAP_RESOLVE_TIMEOUT_MS_CONFIG = "bootstrap.resolve.timeout.ms";

    /// <summary>Whether to enable pushing of client metrics to the cluster.</summary>
    public const string ENABLE_METRICS_PUSH_CONFIG = "enable.metrics.push";

    /// <summary>The documentation text for <see cref="ENABLE_METRICS_PUSH_CONFIG" />.</summary>
    public const string ENABLE_METRICS_PUSH_DOC = "Whether to enable pushing of client metrics to the cluster, if the cluster has a client metrics subscription which matches this client.";

    /// <summary>The codec used to compress record data (for example 'gzip').</summary>
    public const string COMPRESSION_TYPE_CONFIG = "compression.type";

    /// <summary>Level of compression to use on a gzip-compressed data batch. Level determines CPU and compression trade-off.</summary>
    public const string COMPRESSION_GZIP_LEVEL_CONFIG = "compression.gzip.level";

    /// <summary>Level of compression to use on an lz4-compressed data batch. Level determines CPU and compression trade-off.</summary>
    public const string COMPRESSION_LZ4_LEVEL_CONFIG = "compression.lz4.level";

    /// <summary>Level of compression to use on a zstd-compressed data batch. Level determines CPU and compression trade-off.</summary>
    public const string COMPRESSION_ZSTD_LEVEL_CONFIG = "compression.zstd.level";

    /// <summary>Wall-clock milliseconds between metric sample windows. Exposed as a client-level property.</summary>
    public const string METRICS_SAMPLE_WINDOW_MS_CONFIG = "metrics.sample.window.ms";

    /// <summary>Number of metric sample windows to track before overwriting the oldest. Exposed as a client-level property.</summary>
    public const string METRICS_NUM_SAMPLES_CONFIG = "metrics.num.samples";

    /// <summary>Metric recording verbosity: INFO or DEBUG. Exposed as a client-level property.</summary>
    public const string METRICS_RECORDING_LEVEL_CONFIG = "metrics.recording.level";

    /// <summary>Optional list of class names to use as metric reporters.</summary>
    public const string METRIC_REPORTER_CLASSES_CONFIG = "metric.reporters";

    /// <summary>The maximum number of unacknowledged requests per connection.</summary>
    public const string MAX_IN_FLIGHT_REQUESTS_PER_CONNECTION = "max.in.flight.requests.per.connection";

    /// <summary>The number of times a request is retried before delivery is treated as failed.</summary>
    public const string RETRIES_CONFIG = "retries";

    /// <summary>The type name of the key serializer used when none is given explicitly.</summary>
    public const string KEY_SERIALIZER_CLASS_CONFIG = "key.serializer";

    /// <summary>Documentation for KEY_SERIALIZER_CLASS_CONFIG</summary>
    public const string KEY_SERIALIZER_CLASS_DOC = "Serializer class for key that implements the <code>org.apache.kafka.common.serialization.Serializer</code> interface.";

    /// <summary>The type name of the value serializer used when none is given explicitly.</summary>
    public const string VALUE_SERIALIZER_CLASS_CONFIG = "value.serializer";

    /// <summary>Documentation for VALUE_SERIALIZER_CLASS_CONFIG</summary>
    public const string VALUE_SERIALIZER_CLASS_DOC = "Serializer class for value that implements the <code>org.apache.kafka.common.serialization.Serializer</code> interface.";

    /// <summary>How long the client waits for a broker connection to be established, with backoff. Exposed as a client-level property.</summary>
    public const string SOCKET_CONNECTION_SETUP_TIMEOUT_MS_CONFIG = "socket.connection.setup.timeout.ms";

    /// <summary>The upper bound of the connection setup timeout backoff. Exposed as a client-level property.</summary>
    public const string SOCKET_CONNECTION_SETUP_TIMEOUT_MAX_MS_CONFIG = "socket.connection.setup.timeout.max.ms";

    /// <summary>Close idle broker connections after this many milliseconds. Exposed as a client-level property.</summary>
    public const string CONNECTIONS_MAX_IDLE_MS_CONFIG = "connections.max.idle.ms";
    /// <summary>The type name of the partitioner used to place records on partitions.</summary>
    public const string PARTITIONER_CLASS_CONFIG = "partitioner.class";

    /// <summary>A list of classes to use as interceptors.</summary>
    public const string INTERCEPTOR_CLASSES_CONFIG = "interceptor.classes";

    /// <summary>Documentation for INTERCEPTOR_CLASSES_CONFIG</summary>
    public const string INTERCEPTOR_CLASSES_DOC = "A list of classes to use as interceptors. Implementing the <code>org.apache.kafka.clients.producer.ProducerInterceptor</code> interface allows you to intercept (and possibly mutate) the records received by the producer before they are published to the Kafka cluster. By default, there are no interceptors.";

    /// <summary>When 'true', the producer ensures exactly one copy of each message is written (idempotent delivery).</summary>
    public const string ENABLE_IDEMPOTENCE_CONFIG = "enable.idempotence";

    /// <summary>Documentation for ENABLE_IDEMPOTENCE_CONFIG</summary>
    public const string ENABLE_IDEMPOTENCE_DOC = "When set to 'true', the producer will ensure that exactly one copy of each message is written in the stream. If 'false', producer retries due to broker failures, etc., may write duplicates of the retried message in the stream. Note that enabling idempotence requires <code>max.in.flight.requests.per.connection</code> to be less than or equal to 5 (with message ordering preserved for any allowable value), <code>retries</code> to be greater than 0, and <code>acks</code> must be 'all'. <p>Idempotence is enabled by default if no conflicting configurations are set. If conflicting configurations are set and idempotence is not explicitly enabled, idempotence is disabled. If idempotence is explicitly enabled and conflicting configurations are set, a <code>ConfigException</code> is thrown.";

    /// <summary>The maximum transaction duration before the coordinator proactively aborts it.</summary>
    public const string TRANSACTION_TIMEOUT_CONFIG = "transaction.timeout.ms";

    /// <summary>Documentation for TRANSACTION_TIMEOUT_CONFIG</summary>
    public const string TRANSACTION_TIMEOUT_DOC = "The maximum amount of time in milliseconds that a transaction will remain open before the coordinator proactively aborts it. The start of the transaction is set at the time that the first partition is added to it. If this value is larger than the <code>transaction.max.timeout.ms</code> setting in the broker, the request will fail with a <code>InvalidTxnTimeoutException</code> error.";

    /// <summary>The TransactionalId enabling cross-session transactional delivery; implies idempotence.</summary>
    public const string TRANSACTIONAL_ID_CONFIG = "transactional.id";

    /// <summary>Documentation for TRANSACTIONAL_ID_CONFIG</summary>
    public const string TRANSACTIONAL_ID_DOC = "The TransactionalId to use for transactional delivery. This enables reliability semantics which span multiple producer sessions since it allows the client to guarantee that transactions using the same TransactionalId have been completed prior to starting any new transactions. If no TransactionalId is provided, then the producer is limited to idempotent delivery. If a TransactionalId is configured, <code>enable.idempotence</code> is implied. By default the TransactionId is not configured, which means transactions cannot be used. Note that, by default, transactions require a cluster of at least three brokers which is the recommended setting for production; for development you can change this, by adjusting broker setting <code>transaction.state.log.replication.factor</code>.";
    /// <summary>
    /// Like every key here, this is a const string, so its value is compiled into the assemblies
    /// that use it. Changing it means rebuilding those callers.
    /// </summary>
    public const string TRANSACTION_TWO_PHASE_COMMIT_ENABLE_CONFIG = "transaction.two.phase.commit.enable";

    /// <summary>Comma-separated list of security provider aliases to apply on startup (before any security provider lookups).</summary>
    public const string SECURITY_PROVIDERS_CONFIG = "security.providers";
    /// <summary>Property to enable/disable construction of external configuration providers. If true, we construct providers, if false, we do not.</summary>
    public const string AUTOMATIC_CONFIG_PROVIDERS_PROPERTY = "org.apache.kafka.automatic.config.providers";

    /// <summary>Comma-separated list of aliases for external configuration providers (for example for external passwords, credentials, API keys).</summary>
    public const string CONFIG_PROVIDERS_CONFIG = "config.providers";

    /// <summary>Documentation for CONFIG_PROVIDERS_CONFIG</summary>
    public const string CONFIG_PROVIDERS_DOC = "Comma-separated alias names for classes implementing the <code>ConfigProvider</code> interface. This enables loading configuration data (such as passwords, API keys, and other credentials) from external sources. For example, see <a href=\"https://kafka.apache.org/documentation/#config_providers\">Configuration Providers</a>.";

    /// <summary>
    /// The constructor is private because the class only holds key constants. It cannot be
    /// instantiated, and no type outside it can derive from it.
    /// </summary>
    private ProducerConfig()
    {
    }
}
