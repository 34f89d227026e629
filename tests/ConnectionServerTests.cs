/*
 * Tests the connection server library between a producer and a consumer over the loopback address.
 * Each test creates both servers, connects them, and records server events and per-ID connection
 * events as text lines in a BlockingCollection. Next takes one recorded event, waiting up to 10 s,
 * and Expect checks the next events in order. The static constructor calls
 * ConnectionServer.Register before any instance exists, and Dispose shuts down both sides'
 * sockets.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using COM_ConnectionServerLib;
using Stubs;
using Xunit;

public class ConnectionServerTests : IDisposable
{
    const string Loopback = "127.0.0.1";
    /// <summary>
    /// Thread-safe queue of recorded lines. Next removes them in the order they were added.
    /// </summary>
    readonly BlockingCollection<string> seen = new BlockingCollection<string>();
    readonly COMConnectionServer producer, consumer;

    /// <summary>
    /// Runs once, before the first test creates a COMConnectionServer.
    /// </summary>
    static ConnectionServerTests()
    {
        ConnectionServer.Register();
    }

    public ConnectionServerTests()
    {
        producer = new COMConnectionServer();
        consumer = new COMConnectionServer();
    }

    /// <summary>
    /// ComEvents.Of keeps one provider per server object, so repeated calls for the same server add
    /// and remove handlers on the same provider.
    /// </summary>
    static _ICOMConnectionServerEvents_Event Events(COMConnectionServer server) => ComEvents.Of<_ICOMConnectionServerEvents_Event>(server);

    /// <summary>
    /// Subscribes both sides' server events, opens sockets and starts the producer, then the
    /// consumer, on loopback. It returns once both OnConnect events are taken, sorted so the check
    /// ignores which side reported first.
    /// </summary>
    void Connect(_EConnectionType producerType = _EConnectionType.CTYPE_PRODUCER)
    {
        // side.Item1 prefixes each recorded line with that side's role.
        foreach (var side in new[] { Tuple.Create("producer", producer), Tuple.Create("consumer", consumer) })
        {
            _ICOMConnectionServerEvents_Event events = Events(side.Item2);
            events.OnConnect += () => seen.Add(side.Item1 + " OnConnect");
            events.OnDisConnect += () => seen.Add(side.Item1 + " OnDisConnect");
            events.OnString += text => seen.Add(side.Item1 + " OnString " + text);
            events.OnClientID += id => seen.Add(side.Item1 + " OnClientID " + id);
        }
        Assert.True(producer.InitializeSockets());
        Assert.True(consumer.InitializeSockets());
        producer.CreateConnectionServer(producerType, Loopback);
        consumer.CreateConnectionServer(_EConnectionType.CTYPE_CONSUMER, Loopback);
        Assert.Equal(new[] { "consumer OnConnect", "producer OnConnect" }, new[] { Next(), Next() }.OrderBy(e => e));
    }

    string Next()
    {
        // TryTake returns false after 10000 ms with nothing queued, which fails the test with this
        // message instead of hanging.
        Assert.True(seen.TryTake(out string e, 10000), "no event within 10 s");
        return e;
    }

    void Expect(params string[] events)
    {
        // Next is called once for each expected string as Assert.Equal enumerates the sequence, so
        // later events stay queued.
        Assert.Equal(events, events.Select(e => Next()));
    }

    /// <summary>
    /// Records the five connection events under name and returns the same connection, so it can
    /// wrap CreateConnection inline.
    /// </summary>
    COMConnection Watch(string name, COMConnection connection)
    {
        connection.OnSignal += v => seen.Add(name + " OnSignal " + v);
        connection.OnThreshold1 += v => seen.Add(name + " OnThreshold1 " + v);
        connection.OnThreshold2 += v => seen.Add(name + " OnThreshold2 " + v);
        connection.OnScaleMin += v => seen.Add(name + " OnScaleMin " + v);
        connection.OnScaleMax += v => seen.Add(name + " OnScaleMax " + v);
        return connection;
    }

    /// <summary>
    /// Also runs after a test that has already shut down the consumer.
    /// </summary>
    public void Dispose()
    {
        consumer.ShutdownSockets();
        producer.ShutdownSockets();
    }

    [Fact]
    public void ProducerAndConsumerConnectAndThePeerSeesTheShutdown()
    {
        Connect(_EConnectionType.CTYPE_PRODUCER_TCPSTRING);
        // SignalReady and SendSamplingRate record nothing here, because the next expected event is
        // the string.
        producer.SignalReady();
        producer.SendSamplingRate();
        producer.SendStringMessage("ready");
        Expect("consumer OnString ready");
        // The peer, not the side shutting down, reports OnDisConnect.
        consumer.ShutdownSockets();
        Expect("producer OnDisConnect");
    }

    [Fact]
    public void ServerMessagesReachThePeer()
    {
        Connect();
        producer.SendStringMessage("hello consumer");
        // Each count covers only the text before ';' ('CTRL:start' is 10 characters, 'STREAM:01'
        // is 9), and OnString gets only that part.
        producer.SendControlPacket("CTRL:start;rest", 10);
        producer.SendStreamPacket("STREAM:01;rest", 9);
        producer.SendClientID(7);
        Expect("consumer OnString hello consumer", "consumer OnString CTRL:start", "consumer OnString STREAM:01", "consumer OnClientID 7");
        // Client IDs flow both ways.
        consumer.SendClientID(8);
        Expect("producer OnClientID 8");
    }

    [Fact]
    public void ConnectionsCarryValuesScalesAndStrings()
    {
        Connect();
        // Connections are matched by ID across sides. The sender's connection 1 reaches the
        // consumer's connection 1, and connection 2 records nothing.
        COMConnection sending = producer.CreateConnection(1);
        Watch("1", consumer.CreateConnection(1));
        Watch("2", consumer.CreateConnection(2));
        sending.Send_Float(_EEventType.ETYPE_SIGNAL, 2.5f);
        // Count 2 sends only 3 and 5, each as its own OnSignal.
        sending.Send_FloatArray(_EEventType.ETYPE_SIGNAL, new[] { 3f, 5f, 7f }, 2);
        // A string sent on a connection surfaces as the consumer server's OnString, not as a
        // connection event.
        sending.Send_String(_EEventType.ETYPE_STRING, "text");
        sending.SetScale(_EEventType.ETYPE_SCALEMIN, 2f);
        sending.SetScale(_EEventType.ETYPE_SCALEMAX, 6f);
        // With normalization on, a signal maps into the scale: (5 - 2) / (6 - 2) = 0.75. The
        // threshold that follows still arrives as 5.
        sending.Normalize(true);
        sending.Send_Float(_EEventType.ETYPE_SIGNAL, 5f);
        sending.Send_Float(_EEventType.ETYPE_THRESHOLD1, 5f);
        sending.Normalize(false);
        // With normalization off again, 5 arrives unchanged.
        sending.Send_Float(_EEventType.ETYPE_SIGNAL, 5f);
        Expect("1 OnSignal 2.5", "1 OnSignal 3", "1 OnSignal 5", "consumer OnString text", "1 OnScaleMin 2", "1 OnScaleMax 6",
            "1 OnSignal 0.75", "1 OnThreshold1 5", "1 OnSignal 5");
    }

    [Fact]
    public void EachEventTypeReachesItsOwnEvent()
    {
        Connect();
        COMConnection sending = producer.CreateConnection(3);
        Watch("3", consumer.CreateConnection(3));
        // Each type other than string and client ID is sent as its own numeric value, so the
        // recorded number names the type: 3 signal, 4 and 5 thresholds, 7 and 8 scales.
        foreach (_EEventType type in Enum.GetValues(typeof(_EEventType)).Cast<_EEventType>().Where(t => t != _EEventType.ETYPE_STRING && t != _EEventType.ETYPE_CLIENTID))
        {
            sending.Send_Float(type, (float)type);
        }
        // The closing string means any extra event from the loop would come before 'end' and fail
        // Expect.
        producer.SendStringMessage("end");
        Expect("3 OnSignal 3", "3 OnThreshold1 4", "3 OnThreshold2 5", "3 OnScaleMin 7", "3 OnScaleMax 8", "consumer OnString end");
    }

    [Fact]
    public void ARemovedHandlerGetsNothingMore()
    {
        Connect();
        _ICOMConnectionServerEvents_Event events = Events(consumer);
        // Handlers are removed by delegate, so the same variable is used for += and -=.
        _ICOMConnectionServerEvents_OnStringEventHandler removed = text => seen.Add("removed " + text);
        events.OnString += removed;
        events.OnString -= removed;
        COMConnection sending = producer.CreateConnection(4), receiving = consumer.CreateConnection(4);
        _ICOMConnectionEvents_OnSignalEventHandler first = v => seen.Add("first " + v), again = v => seen.Add("again " + v);
        receiving.OnSignal += first;
        receiving.OnSignal -= first;
        receiving.OnSignal += again;
        sending.Send_Float(_EEventType.ETYPE_SIGNAL, 1f);
        // 'removed end' or 'first 1' would come before this marker if either removal had failed.
        producer.SendStringMessage("end");
        Expect("again 1", "consumer OnString end");
    }

    [Fact]
    public void RemovingAHandlerNeverAddedChangesNothing()
    {
        Connect();
        // Each lambda here is a new delegate that was never added, so removing it must leave
        // existing subscriptions intact.
        Events(consumer).OnClientID -= id => seen.Add("never " + id);
        COMConnection sending = producer.CreateConnection(6), receiving = consumer.CreateConnection(6);
        receiving.OnSignal -= v => seen.Add("never " + v);
        Watch("6", receiving);
        sending.Send_Float(_EEventType.ETYPE_SIGNAL, 1f);
        producer.SendClientID(6);
        Expect("6 OnSignal 1", "consumer OnClientID 6");
    }

    [Fact]
    public void DisposeStopsEveryHandler()
    {
        Connect();
        COMConnection sending = producer.CreateConnection(5), receiving = Watch("5", consumer.CreateConnection(5));
        ((IDisposable)ComEvents.Of<_ICOMConnectionEvents_Event>(receiving)).Dispose();
        ((IDisposable)Events(consumer)).Dispose();
        // The providers were disposed above, so the handlers from Watch and Connect are gone and
        // SendClientID(9) records nothing. Handlers added after Dispose still receive events.
        receiving.OnSignal += v => seen.Add("again " + v);
        Events(consumer).OnString += text => seen.Add("again " + text);
        sending.Send_Float(_EEventType.ETYPE_SIGNAL, 1f);
        producer.SendClientID(9);
        producer.SendStringMessage("end");
        Expect("again 1", "again end");
    }
}
