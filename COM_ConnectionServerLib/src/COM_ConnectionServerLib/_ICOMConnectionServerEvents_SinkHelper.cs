/*
 * Implements _ICOMConnectionServerEvents as the sink that the server event provider advises on the
 * native connection point. OnConnect, OnDisConnect, OnString and OnClientID each forward to their
 * delegate field when it is set and otherwise do nothing. The provider gives each sink one
 * delegate, so a sink passes on only that event.
 */
using System.Runtime.InteropServices;

namespace COM_ConnectionServerLib
{
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _ICOMConnectionServerEvents_SinkHelper : _ICOMConnectionServerEvents
    {
        public _ICOMConnectionServerEvents_OnConnectEventHandler m_OnConnectDelegate;
        public _ICOMConnectionServerEvents_OnDisConnectEventHandler m_OnDisConnectDelegate;
        public _ICOMConnectionServerEvents_OnStringEventHandler m_OnStringDelegate;
        public _ICOMConnectionServerEvents_OnClientIDEventHandler m_OnClientIDDelegate;
        /// <summary>
        /// Written by IConnectionPoint.Advise and passed back to Unadvise when this sink's handler
        /// is removed.
        /// </summary>
        public int m_dwCookie;

        internal _ICOMConnectionServerEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnConnectDelegate = null;
            m_OnDisConnectDelegate = null;
            m_OnStringDelegate = null;
            m_OnClientIDDelegate = null;
        }

        public void OnConnect()
        {
            if (m_OnConnectDelegate != null)
            {
                m_OnConnectDelegate();
            }
        }

        public void OnDisConnect()
        {
            if (m_OnDisConnectDelegate != null)
            {
                m_OnDisConnectDelegate();
            }
        }

        public void OnString(string text)
        {
            if (m_OnStringDelegate != null)
            {
                m_OnStringDelegate(text);
            }
        }

        /// <summary>
        /// The client ID arrives as a ushort and is passed to the handler unchanged.
        /// </summary>
        public void OnClientID(ushort clientId)
        {
            if (m_OnClientIDDelegate != null)
            {
                m_OnClientIDDelegate(clientId);
            }
        }
    }
}
