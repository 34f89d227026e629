/*
 * Declares the managed view of an unmanaged COM connection server so .NET code can call it: one
 * dual interface that sets up a producer or consumer connection, manages sockets and sends
 * strings, packets, the sampling rate and a client ID, plus two dispatch-only event interfaces.
 * Two enums supply the numeric codes, and the delegates mirror the event methods one to one. No
 * type holds state or logic, since the COM runtime supplies every body. The Guid and DispId values
 * must match the component's type library.
 */
namespace COM_ConnectionServerLib
{
        using System;
        using System.Runtime.CompilerServices;
        using System.Runtime.InteropServices;



        /// <summary>
        /// The interface is dual with no InterfaceType attribute, so .NET calls it through vtable
        /// slots taken from declaration order. Adding, removing or reordering members breaks calls
        /// even if the DispIds stay correct. The Guid must equal the component's interface ID, or
        /// the cast to this interface fails.
        /// </summary>
        [Guid("ED85E0AA-EB1D-491C-B4E2-81F3E87DA06D"), ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
        public interface ICOMConnectionServer
        {
                /// <summary>
                /// With ComImport, InternalCall leaves the body empty, and the runtime forwards the
                /// call to the COM object. The enum crosses as its integer value, and the IP string
                /// is converted to a BSTR.
                /// </summary>
                [MethodImpl(MethodImplOptions.InternalCall)]
                [DispId(1)]
                void CreateConnectionServer([In] _EConnectionType eConnectionType, [In, MarshalAs(UnmanagedType.BStr)] string strProducerIP);
                [MethodImpl(MethodImplOptions.InternalCall)]
                [DispId(2)]
                [return: MarshalAs(UnmanagedType.Interface)]
                COMConnection CreateConnection([In] ushort nConnectionID);
                [MethodImpl(MethodImplOptions.InternalCall)]
                [DispId(4)]
                void SignalReady();
                /// <summary>
                /// Without PreserveSig, a failing HRESULT surfaces as an exception, so this bool is
                /// the component's own result, not the call status.
                /// </summary>
                [MethodImpl(MethodImplOptions.InternalCall)]
                [DispId(8)]
                bool InitializeSockets();
                [MethodImpl(MethodImplOptions.InternalCall)]
                [DispId(9)]
                void ShutdownSockets();
                [MethodImpl(MethodImplOptions.InternalCall)]
                [DispId(10)]
                void SendStringMessage([In, MarshalAs(UnmanagedType.BStr)] string strMsg);
                [MethodImpl(MethodImplOptions.InternalCall)]
                [DispId(11)]
                void SendControlPacket([In, MarshalAs(UnmanagedType.BStr)] string strPacket, [In] ushort nBuffer);
                [MethodImpl(MethodImplOptions.InternalCall)]
                [DispId(12)]
                void SendStreamPacket([In, MarshalAs(UnmanagedType.BStr)] string strPacket, [In] ushort nBufferSize);
                [MethodImpl(MethodImplOptions.InternalCall)]
                [DispId(13)]
                void SendSamplingRate();
                [MethodImpl(MethodImplOptions.InternalCall)]
                [DispId(14)]
                void SendClientID([In] short nClientID);
        }

        /// <summary>
        /// The values are the distinct bits 1, 2 and 4, but the enum has no Flags attribute. The
        /// number is what reaches the component, so existing values must not change.
        /// </summary>
        public enum _EConnectionType
        {
                CTYPE_PRODUCER = 1,
                CTYPE_PRODUCER_TCPSTRING = 2,
                CTYPE_CONSUMER = 4
        }

        /// <summary>
        /// Members take implicit values counting from zero, so ETYPE_INIT is 0 and ETYPE_PROBE is
        /// 11. Inserting a member anywhere but the end shifts every later value.
        /// </summary>
        public enum _EEventType
        {
                ETYPE_INIT,
                ETYPE_CLOSE,
                ETYPE_CONNECTION,
                ETYPE_SIGNAL,
                ETYPE_THRESHOLD1,
                ETYPE_THRESHOLD2,
                ETYPE_CLIENTID,
                ETYPE_SCALEMIN,
                ETYPE_SCALEMAX,
                ETYPE_STRING,
                ETYPE_SAMPLINGRATE,
                ETYPE_PROBE
        }

        /// <summary>
        /// Calls on this interface go through IDispatch by DispId, so the DispIds, not the
        /// declaration order, must match the component. PreserveSig keeps a failing HRESULT from
        /// becoming an exception.
        /// </summary>
        [ComImport]
        [TypeLibType(TypeLibTypeFlags.FDispatchable)]
        [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        [Guid("BD03C534-ED82-4C18-B6A8-336734F441DF")]
        public interface _ICOMConnectionEvents
        {
                [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
                [DispId(1)]
                void OnSignal(float fValue);
                [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
                [DispId(2)]
                void OnThreshold1(float fValue);
                [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
                [DispId(3)]
                void OnThreshold2(float fValue);
                [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
                [DispId(4)]
                void OnScaleMin(float fValue);
                [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
                [DispId(5)]
                void OnScaleMax(float fValue);
        }

        /// <summary>
        /// Each delegate copies the parameter list of one _ICOMConnectionEvents method.
        /// ComVisible(false) keeps them out of any type library exported from this assembly.
        /// </summary>
        [ComVisible(false)]
        public delegate void _ICOMConnectionEvents_OnSignalEventHandler(float fValue);

        [ComVisible(false)]
        public delegate void _ICOMConnectionEvents_OnThreshold1EventHandler(float fValue);

        [ComVisible(false)]
        public delegate void _ICOMConnectionEvents_OnThreshold2EventHandler(float fValue);

        [ComVisible(false)]
        public delegate void _ICOMConnectionEvents_OnScaleMinEventHandler(float fValue);

        [ComVisible(false)]
        public delegate void _ICOMConnectionEvents_OnScaleMaxEventHandler(float fValue);

        /// <summary>
        /// The same dispatch rules apply as for _ICOMConnectionEvents: DispIds 1 to 4 identify the
        /// methods, and OnString's BSTR arrives as a managed string.
        /// </summary>
        [ComImport]
        [TypeLibType(TypeLibTypeFlags.FDispatchable)]
        [Guid("BDCFBF6B-D4BF-4972-A2D8-76E8FEB2A9CD")]
        [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        public interface _ICOMConnectionServerEvents
        {
                [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
                [DispId(1)]
                void OnConnect();
                [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
                [DispId(2)]
                void OnDisConnect();
                [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
                [DispId(3)]
                void OnString([MarshalAs(UnmanagedType.BStr)] string strMessage);
                [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
                [DispId(4)]
                void OnClientID(ushort nClientID);
        }

        /// <summary>
        /// There is one delegate per _ICOMConnectionServerEvents method, each with the same
        /// parameters.
        /// </summary>
        [ComVisible(false)]
        public delegate void _ICOMConnectionServerEvents_OnConnectEventHandler();

        [ComVisible(false)]
        public delegate void _ICOMConnectionServerEvents_OnDisConnectEventHandler();

        [ComVisible(false)]
        public delegate void _ICOMConnectionServerEvents_OnStringEventHandler([MarshalAs(UnmanagedType.BStr)] string strMessage);

        [ComVisible(false)]
        public delegate void _ICOMConnectionServerEvents_OnClientIDEventHandler(ushort nClientID);
}
