// Stand-in for BioExplorer, the program that streams a design's channels from its device: a plain named
// server in this process that a program or test drives. Each change reaches the clients connected to it
// as their event, on the caller's thread; the BioExplorer client control stand-in hears of it starting
// and closing.
using System;
using System.Collections.Generic;
using BIOEXPLORERCLIENTLib;

namespace Stubs
{
    public class BioExplorer
    {
        internal static readonly List<BioExplorer> Running = new List<BioExplorer>();
        internal static readonly List<BioExplorerClientControl> Listeners = new List<BioExplorerClientControl>();
        internal readonly SortedDictionary<int, Channel> Channels = new SortedDictionary<int, Channel>();
        internal readonly List<BioExplorerClientControl> Clients = new List<BioExplorerClientControl>();

        public BioExplorer(string name)
        {
            Name = name;
            Running.Add(this);
            foreach (BioExplorerClientControl listener in Listeners.ToArray())
            {
                listener.Heard(this);
            }
        }

        public string Name { get; }

        public void AddChannel(int channelID, string name, double sampleRate)
        {
            Channels[channelID] = new Channel { Name = name, SampleRate = sampleRate };
            Tell("OnChannelAdded " + channelID + " " + name + " " + sampleRate, e => e.OnChannelAdded(channelID, name, sampleRate));
        }

        public void RemoveChannel(int channelID)
        {
            Channels.Remove(channelID);
            Tell("OnChannelRemoved " + channelID, e => e.OnChannelRemoved(channelID));
        }

        public void RenameChannel(int channelID, string name)
        {
            Channels[channelID].Name = name;
            Tell("OnChannelNameChanged " + channelID + " " + name, e => e.OnChannelNameChanged(channelID, name));
        }

        public void SetSampleRate(int channelID, double sampleRate)
        {
            Channels[channelID].SampleRate = sampleRate;
            Tell("OnChannelSampleRateChanged " + channelID + " " + sampleRate, e => e.OnChannelSampleRateChanged(channelID, sampleRate));
        }

        public void PushSamples(int channelID, double[] samples)
        {
            Tell("OnChannelSamples " + channelID + " " + samples.Length, e => e.OnChannelSamples(channelID, ref samples[0], samples.Length));
        }

        public void Play() => Tell("OnPlay", e => e.OnPlay());

        public void Pause() => Tell("OnPause", e => e.OnPause());

        public void Stop() => Tell("OnStop", e => e.OnStop());

        public void Close()
        {
            Running.Remove(this);
            foreach (BioExplorerClientControl client in Clients.ToArray())
            {
                client.Disconnect();
            }
            foreach (BioExplorerClientControl listener in Listeners.ToArray())
            {
                listener.Raise("OnServerRemoved " + Name, e => e.OnServerRemoved(Name));
            }
        }

        void Tell(string line, Action<_DBioExplorerClientEvents> call)
        {
            foreach (BioExplorerClientControl client in Clients.ToArray())
            {
                client.Raise(line, call);
            }
        }

        internal class Channel
        {
            public string Name;
            public double SampleRate;
        }
    }
}
