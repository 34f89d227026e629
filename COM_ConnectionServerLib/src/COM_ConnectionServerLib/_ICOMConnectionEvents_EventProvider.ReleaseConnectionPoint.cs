using System.Runtime.InteropServices;

namespace COM_ConnectionServerLib
{
    internal sealed partial class _ICOMConnectionEvents_EventProvider
    {
        // Dispose's release of the sinks and the connection point. It is no finalizer: under Mono a finalizer
        // that calls the connection point aborts the runtime (its RCW may be released first).
        private void ReleaseConnectionPoint()
        {
            lock (this)
            {
                // Null means nothing is advised or everything is already released, so a second
                // Dispose does nothing.
                if (m_ConnectionPoint == null)
                {
                    return;
                }
                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; i++)
                {
                    _ICOMConnectionEvents_SinkHelper sinkHelper = (_ICOMConnectionEvents_SinkHelper)m_aEventSinkHelpers[i];
                    // Every cookie must be unadvised before the connection point is released;
                    // otherwise the source keeps calling the sinks.
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                }
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                // Clearing both fields together lets a later add run Init again.
                m_aEventSinkHelpers = null;
            }
        }
    }
}
