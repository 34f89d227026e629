/*
 * Implements _ICOMConnectionEvents as the sink that the connection event provider advises on the
 * native connection point. The native object calls OnSignal, OnThreshold1, OnThreshold2,
 * OnScaleMin or OnScaleMax with a float, and each forwards the value to its delegate field if set.
 * The provider sets one of these fields per sink, so each sink relays a single kind of event.
 */
using System.Runtime.InteropServices;

namespace COM_ConnectionServerLib
{
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _ICOMConnectionEvents_SinkHelper : _ICOMConnectionEvents
    {
        public _ICOMConnectionEvents_OnSignalEventHandler m_OnSignalDelegate;
        public _ICOMConnectionEvents_OnThreshold1EventHandler m_OnThreshold1Delegate;
        public _ICOMConnectionEvents_OnThreshold2EventHandler m_OnThreshold2Delegate;
        public _ICOMConnectionEvents_OnScaleMinEventHandler m_OnScaleMinDelegate;
        public _ICOMConnectionEvents_OnScaleMaxEventHandler m_OnScaleMaxDelegate;
        /// <summary>
        /// Filled in by IConnectionPoint.Advise through this public field and handed back to
        /// Unadvise to detach this sink alone.
        /// </summary>
        public int m_dwCookie;

        internal _ICOMConnectionEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnSignalDelegate = null;
            m_OnThreshold1Delegate = null;
            m_OnThreshold2Delegate = null;
            m_OnScaleMinDelegate = null;
            m_OnScaleMaxDelegate = null;
        }

        /// <summary>
        /// A null delegate turns the callback into a no-op, as on a sink registered for another
        /// event or one that has just been advised.
        /// </summary>
        public void OnSignal(float value)
        {
            if (m_OnSignalDelegate != null)
            {
                m_OnSignalDelegate(value);
            }
        }

        public void OnThreshold1(float value)
        {
            if (m_OnThreshold1Delegate != null)
            {
                m_OnThreshold1Delegate(value);
            }
        }

        public void OnThreshold2(float value)
        {
            if (m_OnThreshold2Delegate != null)
            {
                m_OnThreshold2Delegate(value);
            }
        }

        public void OnScaleMin(float value)
        {
            if (m_OnScaleMinDelegate != null)
            {
                m_OnScaleMinDelegate(value);
            }
        }

        public void OnScaleMax(float value)
        {
            if (m_OnScaleMaxDelegate != null)
            {
                m_OnScaleMaxDelegate(value);
            }
        }
    }
}
