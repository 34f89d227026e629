/*
 * Event view of _ICOMConnectionEvents. ComEventInterface names _ICOMConnectionEvents_EventProvider
 * as the type that ties handlers to the object's connection point, and ComEvents.Of creates one
 * per object. ComVisible(false) keeps the interface out of COM's view.
 */
using System.Runtime.InteropServices;

namespace COM_ConnectionServerLib
{
    [ComEventInterface(typeof(_ICOMConnectionEvents), typeof(_ICOMConnectionEvents_EventProvider))]
    [ComVisible(false)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _ICOMConnectionEvents_Event
    {
        event _ICOMConnectionEvents_OnSignalEventHandler OnSignal;

        event _ICOMConnectionEvents_OnThreshold1EventHandler OnThreshold1;

        event _ICOMConnectionEvents_OnThreshold2EventHandler OnThreshold2;

        event _ICOMConnectionEvents_OnScaleMinEventHandler OnScaleMin;

        event _ICOMConnectionEvents_OnScaleMaxEventHandler OnScaleMax;
    }
}
