/*
 * Wraps a creatable COM server object whose extern methods forward through COM interop by DispId.
 * It sets up a server from a connection type and a producer IP string, hands out connection
 * objects by ID, and sends strings, control and stream packets, a sampling rate and a client ID.
 * Its _ICOMConnectionServerEvents callbacks (connect, disconnect, string, client ID) reach managed
 * handlers through the _ICOMConnectionServerEvents_Event members.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace COM_ConnectionServerLib
{
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("5E857CF3-87F4-466B-8B1E-3BA5CE08EC51")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("COM_ConnectionServerLib._ICOMConnectionServerEvents\0\0")]
    public partial class COMConnectionServerClass : ICOMConnectionServer, COMConnectionServer, _ICOMConnectionServerEvents_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void CreateConnectionServer([In] _EConnectionType eConnectionType, [In] [MarshalAs(UnmanagedType.BStr)] string strProducerIP);

        /// <summary>
        /// Returns the native connection as a COM interface pointer typed as COMConnection, the
        /// interface that COMConnectionClass implements. Send_Float, SetScale and the other
        /// per-connection calls act on this returned object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern COMConnection CreateConnection([In] ushort nConnectionID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern void SignalReady();

        /// <summary>
        /// The native result comes back as a managed bool. A failing HRESULT instead surfaces as an
        /// exception, because this signature does not preserve it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern bool InitializeSockets();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern void ShutdownSockets();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern void SendStringMessage([In] [MarshalAs(UnmanagedType.BStr)] string strMsg);

        /// <summary>
        /// The packet goes as a BSTR with a separate ushort size, so the caller supplies the length
        /// and it is limited to 65535.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern void SendControlPacket([In] [MarshalAs(UnmanagedType.BStr)] string strPacket, [In] ushort nBuffer);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        public virtual extern void SendStreamPacket([In] [MarshalAs(UnmanagedType.BStr)] string strPacket, [In] ushort nBufferSize);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        public virtual extern void SendSamplingRate();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        public virtual extern void SendClientID([In] short nClientID);
    }
}
