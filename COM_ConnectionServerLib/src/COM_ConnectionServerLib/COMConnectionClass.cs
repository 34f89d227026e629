/*
 * Exposes a native COM connection object to managed code. Each extern method forwards through the
 * runtime's COM interop to that object and is dispatched by the DispId shown. The
 * ComSourceInterfaces attribute lets managed code subscribe to the object's _ICOMConnectionEvents
 * callbacks through the _ICOMConnectionEvents_Event members.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace COM_ConnectionServerLib
{
    [ComImport]
    [Guid("65684DB9-144A-460A-9B06-D066C4C98E8F")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("COM_ConnectionServerLib._ICOMConnectionEvents\0\0")]
    public partial class COMConnectionClass : ICOMConnection, COMConnection, _ICOMConnectionEvents_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void Send_Float([In] _EEventType eEventType, [In] float fSend);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void Send_String([In] _EEventType eEventType, [In] [MarshalAs(UnmanagedType.BStr)] string strBuffer);

        /// <summary>
        /// The float array travels as an object marshaled as a VARIANT (UnmanagedType.Struct). Its
        /// sample count is passed separately as a ushort, so it cannot exceed 65535.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern void Send_FloatArray([In] _EEventType eEventType, [In] [MarshalAs(UnmanagedType.Struct)] object pFloatArray, [In] ushort nSampleCount);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern void SetScale([In] _EEventType eEventType, float fNewScale);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern void Normalize([In] bool bNormalize);
    }
}
