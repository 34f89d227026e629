/*
 * CoClass makes `new COMConnectionServer()`, as the tests call it, create
 * COMConnectionServerClass.
 */
using System.Runtime.InteropServices;

namespace COM_ConnectionServerLib
{
    [ComImport]
    [Guid("ED85E0AA-EB1D-491C-B4E2-81F3E87DA06D")]
    [CoClass(typeof(COMConnectionServerClass))]
    public interface COMConnectionServer : ICOMConnectionServer, _ICOMConnectionServerEvents_Event
    {
    }
}
