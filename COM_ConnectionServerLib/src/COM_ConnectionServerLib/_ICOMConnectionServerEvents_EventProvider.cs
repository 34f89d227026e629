/*
 * Connects .NET handlers for OnConnect, OnDisConnect, OnString and OnClientID to the native
 * server's _ICOMConnectionServerEvents connection point. Every add creates a sink helper holding
 * just that handler, advises it on the connection point and appends it to one list shared by all
 * four events. Every remove finds the first sink holding an equal delegate, unadvises it and drops
 * it. The connection point is found on the first add and released when the list empties, after
 * which the cycle can start again.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace COM_ConnectionServerLib
{
    internal sealed partial class _ICOMConnectionServerEvents_EventProvider : _ICOMConnectionServerEvents_Event, IDisposable
    {
        /// <summary>
        /// Kept from construction; Init queries it for the server-events connection point on each
        /// first add after a release.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One list for the sinks of all four events. It and m_ConnectionPoint are created together
        /// in Init and nulled together when the last sink is removed.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;

        public _ICOMConnectionServerEvents_EventProvider(object connectionPointContainer)
        {
            // An object lacking IConnectionPointContainer makes this cast throw
            // InvalidCastException here.
            m_ConnectionPointContainer = (IConnectionPointContainer)connectionPointContainer;
        }

        private void Init()
        {
            Guid eventsInterfaceId = typeof(_ICOMConnectionServerEvents).GUID;
            // Uses the GUID of _ICOMConnectionServerEvents. If the lookup throws,
            // m_ConnectionPoint stays null and the next add retries Init.
            m_ConnectionPointContainer.FindConnectionPoint(ref eventsInterfaceId, out m_ConnectionPoint);
            m_aEventSinkHelpers = new ArrayList();
        }

        public event _ICOMConnectionServerEvents_OnConnectEventHandler OnConnect
        {
            add
            {
                // A single lock on this instance guards the shared list and the connection point
                // across all four events.
                lock (this)
                {
                    // True on the very first add and on the first add after the list emptied.
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    _ICOMConnectionServerEvents_SinkHelper sinkHelper = new _ICOMConnectionServerEvents_SinkHelper();
                    // The cookie comes back through the sink's public field. Until the delegate is
                    // set on the next line, a native OnConnect reaching this sink is ignored.
                    m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnConnectDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    // Removing before any add, or after everything was removed, does nothing.
                    if (m_aEventSinkHelpers == null)
                    {
                        return;
                    }
                    int count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _ICOMConnectionServerEvents_SinkHelper sinkHelper = (_ICOMConnectionServerEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Sinks added for other events have a null m_OnConnectDelegate and fail
                        // this test, so only OnConnect sinks can match.
                        if (sinkHelper.m_OnConnectDelegate != null && sinkHelper.m_OnConnectDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // count was read before RemoveAt, so 1 means the list is now empty.
                            // For example, with OnConnect and OnString handlers, removing
                            // OnConnect sees count 2 and keeps the connection point.
                            if (count <= 1)
                            {
                                // Drops the runtime wrapper's reference to the connection point
                                // before the field is cleared.
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            // Stopping at the first match means one remove undoes one add, even
                            // when the same handler was added several times.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as OnConnect, storing the handler in m_OnDisConnectDelegate.
        /// </summary>
        public event _ICOMConnectionServerEvents_OnDisConnectEventHandler OnDisConnect
        {
            add
            {
                lock (this)
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    _ICOMConnectionServerEvents_SinkHelper sinkHelper = new _ICOMConnectionServerEvents_SinkHelper();
                    m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnDisConnectDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if (m_aEventSinkHelpers == null)
                    {
                        return;
                    }
                    int count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _ICOMConnectionServerEvents_SinkHelper sinkHelper = (_ICOMConnectionServerEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Only sinks registered for OnDisConnect can match here.
                        if (sinkHelper.m_OnDisConnectDelegate != null && sinkHelper.m_OnDisConnectDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// OnString handlers get their own sinks in the same list. Each native string callback
        /// reaches every advised sink, and only those with m_OnStringDelegate set forward it.
        /// </summary>
        public event _ICOMConnectionServerEvents_OnStringEventHandler OnString
        {
            add
            {
                lock (this)
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    _ICOMConnectionServerEvents_SinkHelper sinkHelper = new _ICOMConnectionServerEvents_SinkHelper();
                    m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnStringDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if (m_aEventSinkHelpers == null)
                    {
                        return;
                    }
                    int count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _ICOMConnectionServerEvents_SinkHelper sinkHelper = (_ICOMConnectionServerEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if (sinkHelper.m_OnStringDelegate != null && sinkHelper.m_OnStringDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// OnClientID follows the same pattern; its sinks share the list and the release threshold
        /// with the other three events.
        /// </summary>
        public event _ICOMConnectionServerEvents_OnClientIDEventHandler OnClientID
        {
            add
            {
                lock (this)
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    _ICOMConnectionServerEvents_SinkHelper sinkHelper = new _ICOMConnectionServerEvents_SinkHelper();
                    m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnClientIDDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if (m_aEventSinkHelpers == null)
                    {
                        return;
                    }
                    int count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _ICOMConnectionServerEvents_SinkHelper sinkHelper = (_ICOMConnectionServerEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if (sinkHelper.m_OnClientIDDelegate != null && sinkHelper.m_OnClientIDDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // The release happens only if no handler of any event remains, not
                            // merely none for OnClientID.
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cleanup goes through ReleaseConnectionPoint, then finalization is suppressed for this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            ReleaseConnectionPoint();
            GC.SuppressFinalize(this);
        }
    }
}
