/*
 * Wraps an ActiveX control, identified by a fixed CLSID, in a Windows Forms AxHost so that a form
 * can call the control's methods and receive its COM events as ordinary .NET events. When the
 * control is created, AxHost calls AttachInterfaces, which stores the control's
 * _DBioExplorerClient interface in ocx. Each public method forwards to ocx and throws
 * InvalidActiveXStateException while ocx is null. CreateSink registers an
 * AxBioExplorerClientEventMulticaster as the COM event sink. The multicaster packs each incoming
 * call's arguments into a small event object and passes it to the parent's internal RaiseOn
 * methods, which fire the public events with the control as sender.
 */
namespace AxBIOEXPLORERCLIENTLib
{

	using System;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Runtime.InteropServices;

	/// <summary>
	/// DefaultEvent makes the designer wire OnConnect when the control is double-clicked. The CLSID
	/// in ClsidAttribute and the string passed to the base constructor name the same control and
	/// must be kept identical.
	/// </summary>
	[DefaultEvent("OnConnect")]
	[DesignTimeVisible(true)]
	[AxHost.ClsidAttribute("{512a42d5-82a8-4c74-817c-f21ea7085c27}")]
	public class AxBioExplorerClient : AxHost
	{
		
        /// <summary>
        /// Stays null until AttachInterfaces succeeds, and stays null if its cast fails. Every
        /// wrapper method checks it before forwarding.
        /// </summary>
        private BIOEXPLORERCLIENTLib._DBioExplorerClient ocx;
		

		// Constructors exposed to the container

		public AxBioExplorerClient() : base("512a42d5-82a8-4c74-817c-f21ea7085c27") 
		{
		}

	   // Events
		public event _DBioExplorerClientEvents_OnConnectEventHandler OnConnect;
		public event _DBioExplorerClientEvents_OnChannelAddedEventHandler OnChannelAdded;
		public event _DBioExplorerClientEvents_OnChannelRemovedEventHandler OnChannelRemoved;
		public event _DBioExplorerClientEvents_OnChannelSampleRateChangedEventHandler OnChannelSampleRateChanged;
		public event _DBioExplorerClientEvents_OnChannelNameChangedEventHandler OnChannelNameChanged;
		public event _DBioExplorerClientEvents_OnChannelSamplesEventHandler OnChannelSamples;
		/// <summary>
		/// The play, pause, stop and disconnect events use plain EventHandler because their COM
		/// counterparts carry no arguments. The multicaster passes a new EventArgs for each of
		/// them.
		/// </summary>
		public event EventHandler OnPlay;
		public event EventHandler OnPause;
		public event EventHandler OnStop;
		public event _DBioExplorerClientEvents_OnServerAddedEventHandler OnServerAdded;
		public event _DBioExplorerClientEvents_OnServerRemovedEventHandler OnServerRemoved;
		public event EventHandler OnDisconnect;
		

		/// <summary>
		/// The int from the control is returned exactly as received. No status value is checked or
		/// translated in this wrapper, so the caller must interpret it.
		/// </summary>
		public virtual int Initialize()
		{
		    // Without this check, a call made before the control exists would fail with a
		    // NullReferenceException. This exception instead names the method and says the ActiveX
		    // control is in the wrong state.
		    if (this.ocx == null) 
			{
				throw new AxHost.InvalidActiveXStateException("Initialize", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.Initialize();
		}


		public virtual int Shutdown()
		{
		    if (this.ocx == null) 
			{
				throw new AxHost.InvalidActiveXStateException("Shutdown", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.Shutdown();
		}


		/// <summary>
		/// serverName is forwarded untouched, so a null or empty name reaches the control as is.
		/// </summary>
		public virtual int Connect(string serverName)
		{
		    if (this.ocx == null) 
			{
				throw new AxHost.InvalidActiveXStateException("Connect", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.Connect(serverName);
		}


		public virtual int Disconnect()
		{
		    if (this.ocx == null) 
			{
				throw new AxHost.InvalidActiveXStateException("Disconnect", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.Disconnect();
		}


		public virtual int SetAutoConnect(bool fAutoConnect)
		{
		    if (this.ocx == null) 
			{
				throw new AxHost.InvalidActiveXStateException("SetAutoConnect", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.SetAutoConnect(fAutoConnect);
		}


		/// <summary>
		/// The result is an int, not a bool, and comes straight from the control. Compare it with
		/// whatever values the control defines rather than treating nonzero as true.
		/// </summary>
		public virtual int IsConnected()
		{
		    if (this.ocx == null) 
			{
				throw new AxHost.InvalidActiveXStateException("IsConnected", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.IsConnected();
		}


		/// <summary>
		/// This is the only wrapper without a return value. The flag is passed through unchanged.
		/// </summary>
		public virtual void ShowLogWindow(bool fShow)
		{
		    if (this.ocx == null) 
			{
				throw new AxHost.InvalidActiveXStateException("ShowLogWindow", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.ShowLogWindow(fShow);
		}
		

		/// <summary>
		/// The multicaster holds a reference back to this control. The cookie holds the
		/// connection-point registration, which DetachSink needs in order to undo it.
		/// </summary>
		AxBioExplorerClientEventMulticaster eventMulticaster;
		AxHost.ConnectionPointCookie cookie;

		/// <summary>
		/// Relies on ocx having been set by AttachInterfaces, because the cookie registers the sink
		/// against that object. The multicaster must exist before the cookie is built. Any failure
		/// is only reported through Debug.Fail, which does nothing in release builds, so the
		/// control then simply raises no events.
		/// </summary>
		protected override void CreateSink()
		{
			try
			{
				this.eventMulticaster = new AxBioExplorerClientEventMulticaster(this);
				this.cookie = new AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(BIOEXPLORERCLIENTLib._DBioExplorerClientEvents));
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Debug.Fail("Couldn't connect to OCX events - " + e.ToString());
			}
		}

		/// <summary>
		/// Ends the event registration made in CreateSink. If CreateSink failed, cookie was never
		/// assigned, and the resulting exception is caught and reported only through Debug.Fail.
		/// </summary>
		protected override void DetachSink()
		{
			 try
			 {
				 this.cookie.Disconnect();
			 }
			 catch (System.Exception e)
			 {
				 System.Diagnostics.Debug.Fail("Couldn't disconnect from OCX events - " + e.ToString());
			 }
		}
		/// <summary>
		/// GetOcx returns the underlying control object, which is cast to its dispatch interface.
		/// If the cast throws, the error is reported through Debug.Fail and ocx stays null, so
		/// every wrapper method will then throw InvalidActiveXStateException.
		/// </summary>
		protected override void AttachInterfaces()
		{
			 try
			 {
				 this.ocx = ((BIOEXPLORERCLIENTLib._DBioExplorerClient)(this.GetOcx()));
			 }
			 catch (System.Exception e)
			 {
				 System.Diagnostics.Debug.Fail("Couldn't get interface BIOEXPLORERCLIENTLib._DBioExplorerClient - " + e.ToString());
			 }
		}
		

		/// <summary>
		/// Called only by the multicaster, which passes this control as sender. When no handler is
		/// subscribed, the event is dropped without error.
		/// </summary>
		internal  void RaiseOnOnConnect(object sender, _DBioExplorerClientEvents_OnConnectEvent e)
        {
            if (OnConnect != null) 
			{
				OnConnect(sender, e);
			}
		}
		

		internal  void RaiseOnOnChannelAdded(object sender, _DBioExplorerClientEvents_OnChannelAddedEvent e)
        {
            if (OnChannelAdded != null) 
			{
				OnChannelAdded(sender, e);
			}
		}
		

		internal  void RaiseOnOnChannelRemoved(object sender, _DBioExplorerClientEvents_OnChannelRemovedEvent e)
        {
            if (OnChannelRemoved != null) 
			{
				OnChannelRemoved(sender, e);
			}
		}
		

		internal  void RaiseOnOnChannelSampleRateChanged(object sender, _DBioExplorerClientEvents_OnChannelSampleRateChangedEvent e)
        {
            if (OnChannelSampleRateChanged != null) 
			{
				OnChannelSampleRateChanged(sender, e);
			}
		}
		

		internal  void RaiseOnOnChannelNameChanged(object sender, _DBioExplorerClientEvents_OnChannelNameChangedEvent e)
        {
            if (OnChannelNameChanged != null) 
			{
				OnChannelNameChanged(sender, e);
			}
		}
		

		internal  void RaiseOnOnChannelSamples(object sender, _DBioExplorerClientEvents_OnChannelSamplesEvent e)
        {
            if (OnChannelSamples != null) 
			{
				OnChannelSamples(sender, e);
			}
		}
		

		internal  void RaiseOnOnPlay(object sender, EventArgs e)
        {
            if (OnPlay != null) 
			{
				OnPlay(sender, e);
			}
		}
		

		internal  void RaiseOnOnPause(object sender, EventArgs e)
        {
            if (OnPause != null) 
			{
				OnPause(sender, e);
			}
		}
		

		internal  void RaiseOnOnStop(object sender, EventArgs e)
        {
            if (OnStop != null) 
			{
				OnStop(sender, e);
			}
		}
		

		internal  void RaiseOnOnServerAdded(object sender, _DBioExplorerClientEvents_OnServerAddedEvent e)
        {
            if (OnServerAdded != null) 
			{
				OnServerAdded(sender, e);
			}
		}
		

		internal  void RaiseOnOnServerRemoved(object sender, _DBioExplorerClientEvents_OnServerRemovedEvent e)
        {
            if (OnServerRemoved != null) 
			{
				OnServerRemoved(sender, e);
			}
		}
		

		internal  void RaiseOnOnDisconnect(object sender, EventArgs e)
        {
            if (OnDisconnect != null) 
			{
				OnDisconnect(sender, e);
			}
		}
		
	}


	// Delegate declarations
	public delegate void _DBioExplorerClientEvents_OnConnectEventHandler(object sender, _DBioExplorerClientEvents_OnConnectEvent e);
	/// <summary>
	/// These delegates give each argument-carrying event a typed handler of the form (sender, event
	/// object), matching the classes below.
	/// </summary>
	public delegate void _DBioExplorerClientEvents_OnChannelAddedEventHandler(object sender, _DBioExplorerClientEvents_OnChannelAddedEvent e);
	public delegate void _DBioExplorerClientEvents_OnChannelRemovedEventHandler(object sender, _DBioExplorerClientEvents_OnChannelRemovedEvent e);
	public delegate void _DBioExplorerClientEvents_OnChannelSampleRateChangedEventHandler(object sender, _DBioExplorerClientEvents_OnChannelSampleRateChangedEvent e);
	public delegate void _DBioExplorerClientEvents_OnChannelNameChangedEventHandler(object sender, _DBioExplorerClientEvents_OnChannelNameChangedEvent e);
	public delegate void _DBioExplorerClientEvents_OnChannelSamplesEventHandler(object sender, _DBioExplorerClientEvents_OnChannelSamplesEvent e);
	public delegate void _DBioExplorerClientEvents_OnServerAddedEventHandler(object sender, _DBioExplorerClientEvents_OnServerAddedEvent e);
	public delegate void _DBioExplorerClientEvents_OnServerRemovedEventHandler(object sender, _DBioExplorerClientEvents_OnServerRemovedEvent e);

	//Supporting classes for event handling
	public class _DBioExplorerClientEvents_OnConnectEvent {
    
		/// <summary>
		/// These event classes are plain holders with public, writable fields, filled from the COM
		/// call's arguments. Only the samples field of the channel-samples event is read back after
		/// the handlers run.
		/// </summary>
		public string serverName;
        
		/// <summary>
		/// Stored exactly as the control reported it. It is not checked or converted here.
		/// </summary>
		public int hrConnect;
        
		public _DBioExplorerClientEvents_OnConnectEvent(string serverName, int hrConnect) {
			this.serverName = serverName;
			this.hrConnect = hrConnect;
		}
	}

	public class _DBioExplorerClientEvents_OnChannelAddedEvent {
    
		public int channelID;
        
		public string name;
        
		public double sampleRate;
        
		public _DBioExplorerClientEvents_OnChannelAddedEvent(int channelID, string name, double sampleRate) {
			this.channelID = channelID;
			this.name = name;
			this.sampleRate = sampleRate;
		}
	}

	public class _DBioExplorerClientEvents_OnChannelRemovedEvent {
    
		public int channelID;
        
		public _DBioExplorerClientEvents_OnChannelRemovedEvent(int channelID) {
			this.channelID = channelID;
		}
	}


	public class _DBioExplorerClientEvents_OnChannelSampleRateChangedEvent {
    
		public int channelID;
        
		public double sampleRate;
        
		public _DBioExplorerClientEvents_OnChannelSampleRateChangedEvent(int channelID, double sampleRate) {
			this.channelID = channelID;
			this.sampleRate = sampleRate;
		}
	}

	public class _DBioExplorerClientEvents_OnChannelNameChangedEvent {
    
		public int channelID;
        
		public string name;
        
		public _DBioExplorerClientEvents_OnChannelNameChangedEvent(int channelID, string name) {
			this.channelID = channelID;
			this.name = name;
		}
	}


	public class _DBioExplorerClientEvents_OnChannelSamplesEvent {
    
		public int channelID;
        
		/// <summary>
		/// A single double received by reference from the control. A handler may overwrite it, and
		/// the multicaster then writes the new value back to the COM caller.
		/// </summary>
		public double samples;
        
		public int sampleCount;
        
		public _DBioExplorerClientEvents_OnChannelSamplesEvent(int channelID, double samples, int sampleCount) {
			this.channelID = channelID;
			this.samples = samples;
			this.sampleCount = sampleCount;
		}
	}

	public class _DBioExplorerClientEvents_OnServerAddedEvent {
    
		public string serverName;
        
		public _DBioExplorerClientEvents_OnServerAddedEvent(string serverName) {
			this.serverName = serverName;
		}
	}


	public class _DBioExplorerClientEvents_OnServerRemovedEvent {
    
		public string serverName;
        
		public _DBioExplorerClientEvents_OnServerRemovedEvent(string serverName) {
			this.serverName = serverName;
		}
	}

	/// <summary>
	/// ClassInterfaceType.None stops COM interop from generating a class interface. The object is
	/// then reachable from COM only through the _DBioExplorerClientEvents interface it implements,
	/// which is what the connection point expects.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class AxBioExplorerClientEventMulticaster : BIOEXPLORERCLIENTLib._DBioExplorerClientEvents
	{
		/// <summary>
		/// Set once in the constructor. Every event method routes through it, so the sink only
		/// works while attached to the control that created it.
		/// </summary>
		AxBioExplorerClient parent;

		public AxBioExplorerClientEventMulticaster(AxBioExplorerClient parent)
		{
			this.parent = parent;
		}



		/// <summary>
		/// Each sink method builds a fresh event object from the COM arguments and raises it on the
		/// parent. The parent, not the multicaster, is used as sender.
		/// </summary>
		public virtual  void OnConnect(string serverName, int hrConnect)
		{
			_DBioExplorerClientEvents_OnConnectEvent e = new _DBioExplorerClientEvents_OnConnectEvent(serverName, hrConnect);
			parent.RaiseOnOnConnect(parent, e);
		}


		public virtual  void OnChannelAdded(int channelID, string name, double sampleRate)
		{
			_DBioExplorerClientEvents_OnChannelAddedEvent e = new _DBioExplorerClientEvents_OnChannelAddedEvent(channelID, name, sampleRate);
			parent.RaiseOnOnChannelAdded(parent, e);
		}


		public virtual  void OnChannelRemoved(int channelID)
		{
			_DBioExplorerClientEvents_OnChannelRemovedEvent e = new _DBioExplorerClientEvents_OnChannelRemovedEvent(channelID);
			parent.RaiseOnOnChannelRemoved(parent, e);
		}


		public virtual  void OnChannelSampleRateChanged(int channelID, double sampleRate)
		{
			_DBioExplorerClientEvents_OnChannelSampleRateChangedEvent e = new _DBioExplorerClientEvents_OnChannelSampleRateChangedEvent(channelID, sampleRate);
			parent.RaiseOnOnChannelSampleRateChanged(parent, e);
		}


		public virtual  void OnChannelNameChanged(int channelID, string name)
		{
			_DBioExplorerClientEvents_OnChannelNameChangedEvent e = new _DBioExplorerClientEvents_OnChannelNameChangedEvent(channelID, name);
			parent.RaiseOnOnChannelNameChanged(parent, e);
		}


		/// <summary>
		/// samples arrives by reference, so its value is copied into the event object before the
		/// handlers run. For example, if the control passes 1.5 and a handler sets e.samples to
		/// 2.0, the control sees 2.0 when this method returns.
		/// </summary>
		public virtual  void OnChannelSamples(int channelID, ref double samples, int sampleCount)
		{
			_DBioExplorerClientEvents_OnChannelSamplesEvent e = new _DBioExplorerClientEvents_OnChannelSamplesEvent(channelID, samples, sampleCount);
			parent.RaiseOnOnChannelSamples(parent, e);
			// Without this copy-back, a handler's change to e.samples would reach only the event
			// object and never the COM caller.
			samples = e.samples;
		}


		/// <summary>
		/// A new EventArgs is created on every call. It carries no data, so handlers get nothing
		/// beyond the notification itself.
		/// </summary>
		public virtual  void OnPlay()
		{
			System.EventArgs e = new System.EventArgs();
			parent.RaiseOnOnPlay(parent, e);
		}


		public virtual  void OnPause()
		{
			System.EventArgs e = new System.EventArgs();
			parent.RaiseOnOnPause(parent, e);
		}


		public virtual  void OnStop()
		{
			System.EventArgs e = new System.EventArgs();
			parent.RaiseOnOnStop(parent, e);
		}


		public virtual  void OnServerAdded(string serverName)
		{
			_DBioExplorerClientEvents_OnServerAddedEvent e = new _DBioExplorerClientEvents_OnServerAddedEvent(serverName);
			parent.RaiseOnOnServerAdded(parent, e);
		}


		public virtual  void OnServerRemoved(string serverName)
		{
			_DBioExplorerClientEvents_OnServerRemovedEvent e = new _DBioExplorerClientEvents_OnServerRemovedEvent(serverName);
			parent.RaiseOnOnServerRemoved(parent, e);
		}


		/// <summary>
		/// Mirrors the connect event, but without a server name or status value, so handlers learn
		/// only that a disconnect happened.
		/// </summary>
		public virtual  void OnDisconnect()
		{
			System.EventArgs e = new System.EventArgs();
			parent.RaiseOnOnDisconnect(parent, e);
		}

	}
}
