/*
 * Bridges the native object's _ICOMConnectionEvents connection point to .NET events. Each handler
 * added to OnSignal, OnThreshold1, OnThreshold2, OnScaleMin or OnScaleMax gets its own sink
 * helper, which is advised on the connection point and kept in one shared list. The connection
 * point is looked up lazily on the first add and released once the last sink of any kind is
 * removed, so the next add looks it up again. All five events lock the same object, so their adds
 * and removes never interleave.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace COM_ConnectionServerLib
{
    internal sealed partial class _ICOMConnectionEvents_EventProvider : _ICOMConnectionEvents_Event, IDisposable
    {
        /// <summary>
        /// Supplied by the constructor; Init asks it for the connection point each time the point
        /// has been released.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds the sink helpers of all five events together, in add order. It is null before the
        /// first add and again after the last remove.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means no sinks are advised; each add tests this field to decide whether Init must
        /// run first.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        public _ICOMConnectionEvents_EventProvider(object connectionPointContainer)
        {
            // The cast throws InvalidCastException at construction if the object does not
            // implement IConnectionPointContainer, rather than failing at the first add.
            m_ConnectionPointContainer = (IConnectionPointContainer)connectionPointContainer;
        }

        private void Init()
        {
            // The events interface's GUID, taken from its ComImport metadata, selects which of the
            // container's connection points to use.
            Guid eventsInterfaceId = typeof(_ICOMConnectionEvents).GUID;
            // If the lookup throws, m_ConnectionPoint stays null and no list is created, so the
            // failing add propagates the exception and the next add tries Init again.
            m_ConnectionPointContainer.FindConnectionPoint(ref eventsInterfaceId, out m_ConnectionPoint);
            m_aEventSinkHelpers = new ArrayList();
        }

        public event _ICOMConnectionEvents_OnSignalEventHandler OnSignal
        {
            add
            {
                // Locks on the provider instance, the same lock used by every add and remove in
                // this class, so the null test and Init below cannot race.
                lock (this)
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    // One sink per handler: only one of the sink's delegates is set, and its
                    // cookie identifies it alone to Unadvise.
                    _ICOMConnectionEvents_SinkHelper sinkHelper = new _ICOMConnectionEvents_SinkHelper();
                    // Advise runs before the delegate is set, so a callback arriving in between
                    // finds a null delegate and is dropped. If Advise throws, the sink never
                    // reaches the list.
                    m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnSignalDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    // A null list means nothing is advised, so removing any handler is a no-op.
                    if (m_aEventSinkHelpers == null)
                    {
                        return;
                    }
                    // The count is taken before removal. The loop breaks right after RemoveAt, so
                    // the cached bound is never used on the shortened list, and count <= 1 below
                    // means the list has just become empty.
                    int count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _ICOMConnectionEvents_SinkHelper sinkHelper = (_ICOMConnectionEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Delegate equality compares target and method, so the removed handler
                        // must equal the added one; a null value never matches. Only the first
                        // match is removed, so a handler added twice needs two removes.
                        if (sinkHelper.m_OnSignalDelegate != null && sinkHelper.m_OnSignalDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            // Unadvise takes the cookie that Advise filled in, detaching just this
                            // sink from the native object.
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // The threshold counts sinks of every event. For example, with one
                            // OnSignal and one OnScaleMin handler, removing OnSignal sees count 2
                            // and keeps the point; removing OnScaleMin then sees 1 and releases
                            // it.
                            if (count <= 1)
                            {
                                // Releasing the runtime wrapper and nulling both fields returns
                                // the provider to its initial state, so a later add runs Init
                                // again.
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
        /// Same steps as OnSignal, but the sink carries only m_OnThreshold1Delegate, so it ignores
        /// the native object's other callbacks.
        /// </summary>
        public event _ICOMConnectionEvents_OnThreshold1EventHandler OnThreshold1
        {
            add
            {
                lock (this)
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    _ICOMConnectionEvents_SinkHelper sinkHelper = new _ICOMConnectionEvents_SinkHelper();
                    m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnThreshold1Delegate = value;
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
                        _ICOMConnectionEvents_SinkHelper sinkHelper = (_ICOMConnectionEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Only sinks registered for OnThreshold1 can match; sinks of other events
                        // have a null delegate here and are skipped.
                        if (sinkHelper.m_OnThreshold1Delegate != null && sinkHelper.m_OnThreshold1Delegate.Equals(value))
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
        /// A native OnThreshold2 call reaches every advised sink, but only sinks whose
        /// m_OnThreshold2Delegate is set pass it on.
        /// </summary>
        public event _ICOMConnectionEvents_OnThreshold2EventHandler OnThreshold2
        {
            add
            {
                lock (this)
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    _ICOMConnectionEvents_SinkHelper sinkHelper = new _ICOMConnectionEvents_SinkHelper();
                    m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnThreshold2Delegate = value;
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
                        _ICOMConnectionEvents_SinkHelper sinkHelper = (_ICOMConnectionEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if (sinkHelper.m_OnThreshold2Delegate != null && sinkHelper.m_OnThreshold2Delegate.Equals(value))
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
        /// OnScaleMin follows the same add and remove steps, and its sinks count toward the shared
        /// release threshold like any other.
        /// </summary>
        public event _ICOMConnectionEvents_OnScaleMinEventHandler OnScaleMin
        {
            add
            {
                lock (this)
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    _ICOMConnectionEvents_SinkHelper sinkHelper = new _ICOMConnectionEvents_SinkHelper();
                    m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnScaleMinDelegate = value;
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
                        _ICOMConnectionEvents_SinkHelper sinkHelper = (_ICOMConnectionEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if (sinkHelper.m_OnScaleMinDelegate != null && sinkHelper.m_OnScaleMinDelegate.Equals(value))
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
        /// Removing the last OnScaleMax handler releases the connection point only if no handler of
        /// another event remains.
        /// </summary>
        public event _ICOMConnectionEvents_OnScaleMaxEventHandler OnScaleMax
        {
            add
            {
                lock (this)
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    _ICOMConnectionEvents_SinkHelper sinkHelper = new _ICOMConnectionEvents_SinkHelper();
                    m_ConnectionPoint.Advise(sinkHelper, out sinkHelper.m_dwCookie);
                    sinkHelper.m_OnScaleMaxDelegate = value;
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
                        _ICOMConnectionEvents_SinkHelper sinkHelper = (_ICOMConnectionEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if (sinkHelper.m_OnScaleMaxDelegate != null && sinkHelper.m_OnScaleMaxDelegate.Equals(value))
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
        /// Hands cleanup to ReleaseConnectionPoint and then suppresses finalization of this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            ReleaseConnectionPoint();
            GC.SuppressFinalize(this);
        }
    }
}
