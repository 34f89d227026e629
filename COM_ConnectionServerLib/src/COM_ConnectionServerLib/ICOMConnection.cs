/*
 * Declares the COM interface for a single connection, with DispIds matching COMConnectionClass. It
 * covers sending a float, a string or a float array tagged with an _EEventType, setting a scale
 * per event type, and switching normalization on or off.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace COM_ConnectionServerLib
{
    /// <summary>
    /// The FDual flag marks the interface as callable both through its vtable and through IDispatch
    /// by DispId, so the DispIds here have to match the native object's.
    /// </summary>
    [ComImport]
    [Guid("07E9D783-E243-4764-A1DA-96AF78E5CCA6")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICOMConnection
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void Send_Float([In] _EEventType eEventType, [In] float fSend);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void Send_String([In] _EEventType eEventType, [In] [MarshalAs(UnmanagedType.BStr)] string strBuffer);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void Send_FloatArray([In] _EEventType eEventType, [In] [MarshalAs(UnmanagedType.Struct)] object pFloatArray, [In] ushort nSampleCount);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        void SetScale([In] _EEventType eEventType, float fNewScale);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        void Normalize([In] bool bNormalize);
    }
}
