/*
 * Adds the five connection events to the COM class that COMConnection's CoClass names. Because the
 * accessors are extern, they have no C# body here.
 */
namespace COM_ConnectionServerLib
{
    public partial class COMConnectionClass
    {
        public virtual extern event _ICOMConnectionEvents_OnSignalEventHandler OnSignal;

        public virtual extern event _ICOMConnectionEvents_OnThreshold1EventHandler OnThreshold1;

        public virtual extern event _ICOMConnectionEvents_OnThreshold2EventHandler OnThreshold2;

        public virtual extern event _ICOMConnectionEvents_OnScaleMinEventHandler OnScaleMin;

        public virtual extern event _ICOMConnectionEvents_OnScaleMaxEventHandler OnScaleMax;
    }
}
