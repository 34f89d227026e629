// Stand-in for the BioExplorer client ActiveX control (BEClient.dll, the OCX that AxBioExplorerClient
// hosts): it hears of the BioExplorer stand-ins running in this process, connects to one by name and calls
// its advised sinks for each event. Its ints are HRESULTs: S_OK, or E_FAIL for failure.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using BIOEXPLORERCLIENTLib;

namespace Stubs
{
    public class BioExplorerClientControl : _DBioExplorerClient, IConnectionPointContainer, IConnectionPoint
    {
        public const int S_OK = 0;
        public const int E_FAIL = unchecked((int)0x80004005);
        readonly Dictionary<int, _DBioExplorerClientEvents> sinks = new Dictionary<int, _DBioExplorerClientEvents>();
        readonly ListBox log = new ListBox { Dock = DockStyle.Fill };
        readonly Form logWindow = new Form { Text = "LogWindow [BEClient.dll]" };
        BioExplorer server;
        bool autoConnect;
        int nextCookie;

        public BioExplorerClientControl()
        {
            logWindow.Controls.Add(log);
        }

        public int Initialize()
        {
            log.Items.Add("Initialize");
            BioExplorer.Listeners.Add(this);
            foreach (BioExplorer running in BioExplorer.Running.ToArray())
            {
                Heard(running);
            }
            return S_OK;
        }

        internal void Heard(BioExplorer started)
        {
            Raise("OnServerAdded " + started.Name, e => e.OnServerAdded(started.Name));
            if (autoConnect && server == null)
            {
                Connect(started.Name);
            }
        }

        public int Shutdown()
        {
            log.Items.Add("Shutdown");
            if (server != null)
            {
                Disconnect();
            }
            BioExplorer.Listeners.Remove(this);
            return S_OK;
        }

        public int Connect(string serverName)
        {
            log.Items.Add("Connect " + serverName);
            if (server != null)
            {
                Disconnect();
            }
            server = BioExplorer.Running.Find(running => running.Name == serverName);
            if (server == null)
            {
                Raise("OnConnect " + serverName + " E_FAIL", e => e.OnConnect(serverName, E_FAIL));
                return E_FAIL;
            }
            server.Clients.Add(this);
            Raise("OnConnect " + serverName + " S_OK", e => e.OnConnect(serverName, S_OK));
            foreach (KeyValuePair<int, BioExplorer.Channel> channel in server.Channels)
            {
                Raise("OnChannelAdded " + channel.Key + " " + channel.Value.Name + " " + channel.Value.SampleRate,
                    e => e.OnChannelAdded(channel.Key, channel.Value.Name, channel.Value.SampleRate));
            }
            return S_OK;
        }

        public int Disconnect()
        {
            log.Items.Add("Disconnect");
            server?.Clients.Remove(this);
            server = null;
            Raise("OnDisconnect", e => e.OnDisconnect());
            return S_OK;
        }

        public int SetAutoConnect(bool fAutoConnect)
        {
            log.Items.Add("SetAutoConnect " + fAutoConnect);
            autoConnect = fAutoConnect;
            return S_OK;
        }

        public int IsConnected() => server != null ? 1 : 0;

        public void ShowLogWindow(bool fShow) => logWindow.Visible = fShow;

        internal void Raise(string line, Action<_DBioExplorerClientEvents> call)
        {
            log.Items.Add(line);
            foreach (_DBioExplorerClientEvents sink in new List<_DBioExplorerClientEvents>(sinks.Values))
            {
                call(sink);
            }
        }

        /// <summary>
        /// Any riid gets this same point in this stub, whereas under the IConnectionPointContainer
        /// contract FindConnectionPoint fails with CONNECT_E_NOCONNECTION for an interface it has
        /// no point for.
        /// </summary>
        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) => ppCP = this;

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = ++nextCookie;
            sinks[pdwCookie] = (_DBioExplorerClientEvents)pUnkSink;
        }

        /// <summary>
        /// An unknown cookie is silently ignored here, where the IConnectionPoint contract answers
        /// CONNECT_E_NOCONNECTION.
        /// </summary>
        public void Unadvise(int dwCookie) => sinks.Remove(dwCookie);

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotImplementedException();

        public void GetConnectionInterface(out Guid pIID) => pIID = typeof(_DBioExplorerClientEvents).GUID;

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => ppCPC = this;

        public void EnumConnections(out IEnumConnections ppEnum) => throw new NotImplementedException();
    }
}
