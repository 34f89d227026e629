// Stand-in for the native COM_ConnectionServer (COMConnectionServerClass and COMConnectionClass), which
// this machine lacks: it carries the packets between a producer and a consumer over TCP, a line a packet:
// the connection id (0 for the server's own), the _EEventType name and the payload. Register() registers
// its class object through the libole32.so stand-in, so that new COMConnectionServer() creates it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using COM_ConnectionServerLib;

namespace Stubs
{
    public class ConnectionServer : NativeConnectionPointContainer, ICOMConnectionServer
    {
        public const int Port = 5234;
        readonly Dictionary<ushort, Connection> connections = new Dictionary<ushort, Connection>();
        TcpListener listener;
        TcpClient link;
        StreamWriter writer;
        volatile bool closing;

        public static void Register()
        {
            Guid clsid = typeof(COMConnectionServerClass).GUID;
            Marshal.ThrowExceptionForHR(CoRegisterClassObject(ref clsid, new ClassFactory(), 4, 1, out uint registration));
        }

        public bool InitializeSockets() => true;

        public void CreateConnectionServer(_EConnectionType eConnectionType, string strProducerIP)
        {
            closing = false;
            IPAddress address = IPAddress.Parse(strProducerIP);
            if (eConnectionType == _EConnectionType.CTYPE_CONSUMER)
            {
                var client = new TcpClient();
                client.Connect(address, Port);
                Start(client);
                return;
            }
            listener = new TcpListener(address, Port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(() =>
            {
                try { Start(listener.AcceptTcpClient()); }
                catch (Exception) when (closing) { }
            }) { IsBackground = true }.Start();
        }

        void Start(TcpClient client)
        {
            link = client;
            writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            var reader = new StreamReader(client.GetStream());
            Raise<_ICOMConnectionServerEvents>(sink => sink.OnConnect());
            new Thread(() => Receive(reader)) { IsBackground = true }.Start();
        }

        void Receive(StreamReader reader)
        {
            try
            {
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    string[] packet = line.Split(new[] { ' ' }, 3);
                    Dispatch(ushort.Parse(packet[0]), (_EEventType)Enum.Parse(typeof(_EEventType), packet[1]), packet[2]);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            if (!closing)
            {
                Raise<_ICOMConnectionServerEvents>(sink => sink.OnDisConnect());
            }
        }

        void Dispatch(ushort id, _EEventType type, string payload)
        {
            if (type == _EEventType.ETYPE_STRING)
            {
                Raise<_ICOMConnectionServerEvents>(sink => sink.OnString(payload));
            }
            else if (type == _EEventType.ETYPE_CLIENTID)
            {
                Raise<_ICOMConnectionServerEvents>(sink => sink.OnClientID(ushort.Parse(payload)));
            }
            else
            {
                Connection connection;
                lock (connections)
                {
                    connections.TryGetValue(id, out connection);
                }
                connection?.Receive(type, payload);
            }
        }

        internal void Send(ushort id, _EEventType type, string payload)
        {
            lock (this)
            {
                writer.WriteLine(id + " " + type + " " + payload);
            }
        }

        public void ShutdownSockets()
        {
            closing = true;
            link?.Close();
            listener?.Stop();
        }

        public void SignalReady() => Send(0, _EEventType.ETYPE_INIT, "");

        public void SendSamplingRate() => Send(0, _EEventType.ETYPE_SAMPLINGRATE, "");

        public void SendStringMessage(string strMsg) => Send(0, _EEventType.ETYPE_STRING, strMsg);

        public void SendControlPacket(string strPacket, ushort nBuffer) => SendStringMessage(strPacket.Substring(0, nBuffer));

        public void SendStreamPacket(string strPacket, ushort nBufferSize) => SendControlPacket(strPacket, nBufferSize);

        public void SendClientID(short nClientID) => Send(0, _EEventType.ETYPE_CLIENTID, ((ushort)nClientID).ToString());

        public COMConnection CreateConnection(ushort nConnectionID)
        {
            var connection = new Connection(this, nConnectionID);
            lock (connections)
            {
                connections[nConnectionID] = connection;
            }
            return connection;
        }
    }

    public class Connection : NativeConnectionPointContainer, COMConnection
    {
        readonly ConnectionServer server;
        readonly ushort id;
        float scaleMin, scaleMax = 1;
        bool normalize;

        internal Connection(ConnectionServer server, ushort id)
        {
            this.server = server;
            this.id = id;
        }

        public void Send_Float(_EEventType eEventType, float fSend)
        {
            if (normalize && eEventType == _EEventType.ETYPE_SIGNAL)
            {
                fSend = (fSend - scaleMin) / (scaleMax - scaleMin);
            }
            server.Send(id, eEventType, fSend.ToString("R", CultureInfo.InvariantCulture));
        }

        public void Send_String(_EEventType eEventType, string strBuffer) => server.Send(id, _EEventType.ETYPE_STRING, strBuffer);

        public void Send_FloatArray(_EEventType eEventType, object pFloatArray, ushort nSampleCount)
        {
            var values = (float[])pFloatArray;
            for (int i = 0; i < nSampleCount; i++)
            {
                Send_Float(eEventType, values[i]);
            }
        }

        public void SetScale(_EEventType eEventType, float fNewScale)
        {
            if (eEventType == _EEventType.ETYPE_SCALEMIN)
            {
                scaleMin = fNewScale;
            }
            else if (eEventType == _EEventType.ETYPE_SCALEMAX)
            {
                scaleMax = fNewScale;
            }
            Send_Float(eEventType, fNewScale);
        }

        public void Normalize(bool bNormalize) => normalize = bNormalize;

        internal void Receive(_EEventType type, string payload)
        {
            Action<_ICOMConnectionEvents, float> raise;
            switch (type)
            {
                case _EEventType.ETYPE_SIGNAL: raise = (sink, v) => sink.OnSignal(v); break;
                case _EEventType.ETYPE_THRESHOLD1: raise = (sink, v) => sink.OnThreshold1(v); break;
                case _EEventType.ETYPE_THRESHOLD2: raise = (sink, v) => sink.OnThreshold2(v); break;
                case _EEventType.ETYPE_SCALEMIN: raise = (sink, v) => sink.OnScaleMin(v); break;
                case _EEventType.ETYPE_SCALEMAX: raise = (sink, v) => sink.OnScaleMax(v); break;
                default: return;
            }
            float value = float.Parse(payload, CultureInfo.InvariantCulture);
            Raise<_ICOMConnectionEvents>(sink => raise(sink, value));
        }

        _ICOMConnectionEvents_Event Provider => ComEvents.Of<_ICOMConnectionEvents_Event>(this);

        public event _ICOMConnectionEvents_OnSignalEventHandler OnSignal { add { Provider.OnSignal += value; } remove { Provider.OnSignal -= value; } }

        public event _ICOMConnectionEvents_OnThreshold1EventHandler OnThreshold1 { add { Provider.OnThreshold1 += value; } remove { Provider.OnThreshold1 -= value; } }

        public event _ICOMConnectionEvents_OnThreshold2EventHandler OnThreshold2 { add { Provider.OnThreshold2 += value; } remove { Provider.OnThreshold2 -= value; } }

        public event _ICOMConnectionEvents_OnScaleMinEventHandler OnScaleMin { add { Provider.OnScaleMin += value; } remove { Provider.OnScaleMin -= value; } }

        public event _ICOMConnectionEvents_OnScaleMaxEventHandler OnScaleMax { add { Provider.OnScaleMax += value; } remove { Provider.OnScaleMax -= value; } }
    }

    [ComImport]
    [Guid("00000001-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IClassFactory
    {
        void CreateInstance([MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, ref Guid riid, out IntPtr ppvObject);

        void LockServer(bool fLock);
    }

    public class ClassFactory : IClassFactory
    {
        /// <summary>
        /// pUnkOuter is ignored here, whereas under the IClassFactory contract a class that cannot
        /// be aggregated returns CLASS_E_NOAGGREGATION when pUnkOuter is not null.
        /// </summary>
        public void CreateInstance(object pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(new ConnectionServer());
            Marshal.ThrowExceptionForHR(Marshal.QueryInterface(unknown, ref riid, out ppvObject));
            Marshal.Release(unknown);
        }

        /// <summary>
        /// An empty body: the lock count that IClassFactory.LockServer keeps the server loaded by
        /// is not kept in this stub.
        /// </summary>
        public void LockServer(bool fLock)
        {
        }
    }

    // A container of one native connection point of the libole32.so stand-in: a fresh RCW for each
    // FindConnectionPoint, as the providers release theirs, and the advised sinks, which come back as the
    // project's sink helpers.
    public abstract class NativeConnectionPointContainer : IConnectionPointContainer
    {
        readonly IntPtr connectionPoint = StandInConnectionPoint_Create();

        [DllImport("ole32")]
        internal static extern int CoRegisterClassObject(ref Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnk, uint dwClsContext, uint flags, out uint lpdwRegister);

        [DllImport("ole32")]
        static extern IntPtr StandInConnectionPoint_Create();

        [DllImport("ole32")]
        static extern int StandInConnectionPoint_Sinks(IntPtr connectionPoint, [Out] IntPtr[] sinks, int max);

        protected void Raise<T>(Action<T> call)
        {
            var sinks = new IntPtr[64];
            int count = StandInConnectionPoint_Sinks(connectionPoint, sinks, sinks.Length);
            for (int i = 0; i < count; i++)
            {
                var sink = (T)Marshal.GetObjectForIUnknown(sinks[i]);
                Marshal.Release(sinks[i]);
                call(sink);
            }
        }

        /// <summary>
        /// Any riid gets this one point in this stub, whereas under the IConnectionPointContainer
        /// contract an unsupported interface gives CONNECT_E_NOCONNECTION.
        /// </summary>
        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) => ppCP = (IConnectionPoint)Marshal.GetObjectForIUnknown(connectionPoint);

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotImplementedException();
    }
}
