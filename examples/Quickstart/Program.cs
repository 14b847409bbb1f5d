// Quickstart: creates a topic, writes the given values to it, reads them back in a group, commits, and shows the
// group's committed offsets. Usage: dotnet run --project examples/Quickstart -- <topic> <value>... [--bootstrap host:port]
using System.Text;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Header.Internals;
using Confluent.Kafka.Common.Serialization;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Producer;

// args becomes a mutable list so the --bootstrap pair can be cut out before the topic and values
// are read by position.
var arguments = args.ToList();
string bootstrap = "localhost:9092";
// IndexOf finds only the first --bootstrap. If the flag is the last argument it has no value after
// it, so the check below skips it and it stays in the list as a topic or value.
int flag = arguments.IndexOf("--bootstrap");
if (flag >= 0 && flag + 1 < arguments.Count)
{
    bootstrap = arguments[flag + 1];
    // Removing the flag and its value together keeps the topic first; for example [t, --bootstrap,
    // h:1, a] becomes [t, a].
    arguments.RemoveRange(flag, 2);
}
// A topic and at least one value are needed; with fewer, the program prints usage and exits with
// status 1.
if (arguments.Count < 2)
{
    Console.WriteLine("usage: Quickstart <topic> <value> [<value>...] [--bootstrap host:port]  (default localhost:9092)");
    return 1;
}
string topic = arguments[0];
// Every argument after the topic is a value, sent in order, so value i gets key key-i and header
// index=i.
List<string> values = arguments.Skip(1).ToList();
const string group = "quickstart-group";

using (KafkaAdminClient admin = KafkaAdminClient.Create(new Dictionary<string, object> { ["bootstrap.servers"] = bootstrap }))
{
    // Two partitions, replication factor 1; Get() waits for creation to complete before any record
    // is produced.
    admin.CreateTopics(new[] { new NewTopic(topic, 2, 1) }).All().Get();
    Console.WriteLine($"created topic {topic} with 2 partitions");
}

// String serializers for key and value match the string deserializers that the consumer uses
// below.
using (var producer = KafkaProducer<string, string>.Create(
    new Dictionary<string, object> { ["bootstrap.servers"] = bootstrap }, new StringSerializer(), new StringSerializer()))
{
    for (int i = 0; i < values.Count; i++)
    {
        // Each record carries its list position as a UTF-8 header named index, which the consumer
        // decodes to show which value it received.
        var headers = new RecordHeaders(new[] { new RecordHeader("index", Encoding.UTF8.GetBytes(i.ToString())) });
        // Get() waits for each send, so records go out one at a time and the printed partition and
        // offset are those of the stored record.
        RecordMetadata sent = producer.Send(new ProducerRecord<string, string>(topic, null, $"key-{i}", values[i], headers)).Get();
        Console.WriteLine($"sent     {values[i]} to partition {sent.Partition()} at offset {sent.Offset()}");
    }
}

// With auto.offset.reset set to earliest, a group with no committed offsets starts from the
// beginning, so it sees the values just sent.
using (var consumer = KafkaConsumer<string, string>.Create(
    new Dictionary<string, object> { ["bootstrap.servers"] = bootstrap, ["group.id"] = group, ["auto.offset.reset"] = "earliest" },
    new StringDeserializer(), new StringDeserializer()))
{
    consumer.Subscribe(new[] { topic });
    int read = 0;
    // Stops when every sent value has been read or after 50 polls of 200 ms, about 10 seconds, so
    // a record that never arrives cannot hang the program.
    for (int attempt = 0; read < values.Count && attempt < 50; attempt++)
    {
        foreach (ConsumerRecord<string, string> record in consumer.Poll(TimeSpan.FromMilliseconds(200)))
        {
            // Every record sent above carries one index header, which LastHeader returns.
            string index = Encoding.UTF8.GetString(record.Headers().LastHeader("index").Value());
            Console.WriteLine($"received {record.Value()} (key {record.Key()}, header index={index}) from partition {record.Partition()} at offset {record.Offset()}");
            // Counts records, not polls, so one poll that returns several records advances the
            // count by each of them.
            read++;
        }
    }
    // Commits the positions of what was polled, which the admin query below reads back for the
    // group.
    consumer.Commit();
}

// A new admin client, because the first one was disposed after the topic was created.
using (KafkaAdminClient admin = KafkaAdminClient.Create(new Dictionary<string, object> { ["bootstrap.servers"] = bootstrap }))
{
    // Get() blocks until the group's committed offsets arrive.
    IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> committed = admin.ListConsumerGroupOffsets(group).PartitionsToOffsetAndMetadata().Get();
    // Sorted by partition number so the output order is the same from run to run.
    foreach (var entry in committed.OrderBy(e => e.Key.Partition()))
        Console.WriteLine($"committed offset of {group} on {entry.Key}: {entry.Value.Offset()}");
}
return 0;
