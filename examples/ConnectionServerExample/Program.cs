// Example: a producer and a consumer COM_ConnectionServer in one process, on the IP given as argument.
using System;
using System.Threading;
using COM_ConnectionServerLib;
using Stubs;

class Program
{
    static void Main(string[] args)
    {
        // Register must run before the two new COMConnectionServer() calls, since they are created
        // through the class object it registers.
        ConnectionServer.Register();
        COMConnectionServer producer = new COMConnectionServer();
        COMConnectionServer consumer = new COMConnectionServer();
        var connected = new CountdownEvent(2);
        Subscribe("producer", producer, connected);
        Subscribe("consumer", consumer, connected);
        Console.WriteLine("InitializeSockets: " + (producer.InitializeSockets() && consumer.InitializeSockets()));
        // The producer listens on args[0] at port 5234 and the consumer connects there, so the
        // producer has to start first; args[0] must parse as an IP address.
        producer.CreateConnectionServer(_EConnectionType.CTYPE_PRODUCER, args[0]);
        consumer.CreateConnectionServer(_EConnectionType.CTYPE_CONSUMER, args[0]);
        // Wait holds until both sides raised OnConnect, which is when each side's writer exists; a
        // send before that would have none to write to.
        connected.Wait();

        // Both sides register id 1: a packet goes out tagged with its connection id and is handed
        // to the connection of that id on the other side, or dropped when there is none.
        COMConnection sending = producer.CreateConnection(1);
        COMConnection receiving = consumer.CreateConnection(1);
        Subscribe("producer connection 1", sending);
        Subscribe("consumer connection 1", receiving);
        // These go out as id 0, which no connection holds, so the other side drops them.
        producer.SignalReady();
        producer.SendSamplingRate();
        producer.SendStringMessage("hello consumer");
        consumer.SendStringMessage("hello producer");
        // Only the first nBuffer characters are sent as a string message: 10 of
        // "CTRL:start;ignored" give "CTRL:start", and 11, 6 and 9 below likewise cut each packet
        // at its semicolon.
        producer.SendControlPacket("CTRL:start;ignored", 10);
        producer.SendStreamPacket("STREAM:0102;ignored", 11);
        consumer.SendControlPacket("ACK:ok;ignored", 6);
        consumer.SendStreamPacket("STREAM:99;ignored", 9);
        producer.SendClientID(7);
        consumer.SendClientID(8);
        sending.Send_Float(_EEventType.ETYPE_SIGNAL, 2.5f);
        sending.Send_Float(_EEventType.ETYPE_THRESHOLD1, 1f);
        sending.Send_Float(_EEventType.ETYPE_THRESHOLD2, 4f);
        // Only the first nSampleCount values go out: 3 and 5, not 7.
        sending.Send_FloatArray(_EEventType.ETYPE_SIGNAL, new[] { 3f, 5f, 7f }, 2);
        sending.Send_String(_EEventType.ETYPE_STRING, "a string on connection 1");
        receiving.Send_String(_EEventType.ETYPE_STRING, "a string back on connection 1");
        sending.SetScale(_EEventType.ETYPE_SCALEMIN, 2f);
        sending.SetScale(_EEventType.ETYPE_SCALEMAX, 6f);
        sending.Normalize(true);
        // With normalizing on, 5 goes out as (5 - 2) / (6 - 2) = 0.75; after Normalize(false) the
        // next 5 goes out unchanged.
        sending.Send_Float(_EEventType.ETYPE_SIGNAL, 5f);
        sending.Normalize(false);
        sending.Send_Float(_EEventType.ETYPE_SIGNAL, 5f);
        receiving.Send_Float(_EEventType.ETYPE_SIGNAL, -1f);
        receiving.Send_FloatArray(_EEventType.ETYPE_THRESHOLD1, new[] { 0.5f, 1.5f }, 2);
        // The receive threads are background threads, so the pauses let them print before Main
        // ends; the consumer closes first, so only the producer, not yet closing, reports
        // OnDisConnect.
        Thread.Sleep(500);
        consumer.ShutdownSockets();
        Thread.Sleep(500);
        producer.ShutdownSockets();
    }

    static void Subscribe(string name, COMConnectionServer server, CountdownEvent connected)
    {
        _ICOMConnectionServerEvents_Event events = ComEvents.Of<_ICOMConnectionServerEvents_Event>(server);
        events.OnConnect += () => { Console.WriteLine(name + ": OnConnect"); connected.Signal(); };
        events.OnDisConnect += () => Console.WriteLine(name + ": OnDisConnect");
        events.OnString += text => Console.WriteLine(name + ": OnString " + text);
        events.OnClientID += id => Console.WriteLine(name + ": OnClientID " + id);
    }

    static void Subscribe(string name, COMConnection connection)
    {
        connection.OnSignal += value => Console.WriteLine(name + ": OnSignal " + value);
        connection.OnThreshold1 += value => Console.WriteLine(name + ": OnThreshold1 " + value);
        connection.OnThreshold2 += value => Console.WriteLine(name + ": OnThreshold2 " + value);
        connection.OnScaleMin += value => Console.WriteLine(name + ": OnScaleMin " + value);
        connection.OnScaleMax += value => Console.WriteLine(name + ": OnScaleMax " + value);
    }
}
