using System.Runtime.InteropServices;

namespace COM_ConnectionServerLib
{
    internal sealed partial class _ICOMConnectionServerEvents_EventProvider
    {
        public void Finalize()
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    return;
                }
                int count = m_aEventSinkHelpers.Count;
                for (int i = 0; i < count; i++)
                {
                    _ICOMConnectionServerEvents_SinkHelper sinkHelper = (_ICOMConnectionServerEvents_SinkHelper)m_aEventSinkHelpers[i];
                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                }
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }
}
