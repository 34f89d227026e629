/*
 * Event view of _ICOMConnectionServerEvents. The provider type named in ComEventInterface hooks
 * its four handlers to the server object's connection point, and ComVisible(false) with FHidden
 * keeps the interface away from COM and type-library browsers.
 */
using System.Runtime.InteropServices;

namespace COM_ConnectionServerLib
{
    [ComEventInterface(typeof(_ICOMConnectionServerEvents), typeof(_ICOMConnectionServerEvents_EventProvider))]
    [ComVisible(false)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _ICOMConnectionServerEvents_Event
    {
        event _ICOMConnectionServerEvents_OnConnectEventHandler OnConnect;

        event _ICOMConnectionServerEvents_OnDisConnectEventHandler OnDisConnect;

        event _ICOMConnectionServerEvents_OnStringEventHandler OnString;

        event _ICOMConnectionServerEvents_OnClientIDEventHandler OnClientID;
    }
}
