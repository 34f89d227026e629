/*
 * CoClass makes `new COMConnection()` create COMConnectionClass, with methods and events in one
 * type.
 */
using System.Runtime.InteropServices;

namespace COM_ConnectionServerLib
{
    [ComImport]
    [Guid("07E9D783-E243-4764-A1DA-96AF78E5CCA6")]
    [CoClass(typeof(COMConnectionClass))]
    public interface COMConnection : ICOMConnection, _ICOMConnectionEvents_Event
    {
    }
}
