using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AxBIOEXPLORERCLIENTLib;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BioExplorerClientTests : IDisposable
{
    /// <summary>
    /// COM's generic failure HRESULT. unchecked turns 0x80004005 into the negative int that Connect
    /// returns for an unknown server.
    /// </summary>
    const int E_FAIL = unchecked((int)0x80004005);
    readonly AxBioExplorerClient client = new AxBioExplorerClient();
    readonly List<string> seen = new List<string>();
    /// <summary>
    /// Created per test, so Studio is already running before Initialize. Dispose closes it so that
    /// later tests do not hear of it.
    /// </summary>
    readonly BioExplorer bioExplorer = new BioExplorer("Studio");

    public BioExplorerClientTests()
    {
        bioExplorer.AddChannel(1, "EEG", 256);
        bioExplorer.AddChannel(2, "EMG", 1024);
    }

    /// <summary>
    /// Sites the control, then records each of its twelve events as the event name followed by its
    /// arguments.
    /// </summary>
    void Site()
    {
        ActiveXSite.Site(client);
        client.OnServerAdded += (s, e) => seen.Add("OnServerAdded " + e.serverName);
        client.OnServerRemoved += (s, e) => seen.Add("OnServerRemoved " + e.serverName);
        client.OnConnect += (s, e) => seen.Add("OnConnect " + e.serverName + " " + e.hrConnect);
        client.OnDisconnect += (s, e) => seen.Add("OnDisconnect");
        client.OnChannelAdded += (s, e) => seen.Add("OnChannelAdded " + e.channelID + " " + e.name + " " + e.sampleRate);
        client.OnChannelRemoved += (s, e) => seen.Add("OnChannelRemoved " + e.channelID);
        client.OnChannelNameChanged += (s, e) => seen.Add("OnChannelNameChanged " + e.channelID + " " + e.name);
        client.OnChannelSampleRateChanged += (s, e) => seen.Add("OnChannelSampleRateChanged " + e.channelID + " " + e.sampleRate);
        // e.samples is only the first sample, not the array, so the line shows one value and the
        // count.
        client.OnChannelSamples += (s, e) => seen.Add("OnChannelSamples " + e.channelID + " " + e.samples + " " + e.sampleCount);
        client.OnPlay += (s, e) => seen.Add("OnPlay");
        client.OnPause += (s, e) => seen.Add("OnPause");
        client.OnStop += (s, e) => seen.Add("OnStop");
    }

    /// <summary>
    /// Leaves the client connected to Studio and clears OnServerAdded, OnConnect and the replayed
    /// channels, so tests see only what follows.
    /// </summary>
    void Connected()
    {
        Site();
        Assert.Equal(0, client.Initialize());
        Assert.Equal(0, client.Connect("Studio"));
        seen.Clear();
    }

    public void Dispose()
    {
        // GetOcx is null in a test that never sited the control, such as the first one, so
        // Shutdown is called only on a sited control.
        if (client.GetOcx() != null)
        {
            client.Shutdown();
        }
        bioExplorer.Close();
    }

    [Fact]
    public void ACallBeforeTheControlIsInPlaceThrows()
    {
        // Before Site the control has no OCX instance, so AxHost rejects the call.
        Assert.Throws<AxHost.InvalidActiveXStateException>(() => client.Initialize());
    }

    [Fact]
    public void InitializeHearsOfRunningAndStartedServersUntilShutdown()
    {
        Site();
        Assert.Equal(0, client.Initialize());
        // A server started after Initialize is heard of at once, and its Close reports
        // OnServerRemoved.
        new BioExplorer("Later").Close();
        Assert.Equal(0, client.Shutdown());
        // After Shutdown the client no longer listens, so this server's start and close are not
        // recorded.
        new BioExplorer("AfterShutdown").Close();
        Assert.Equal(new[] { "OnServerAdded Studio", "OnServerAdded Later", "OnServerRemoved Later" }, seen);
    }

    [Fact]
    public void ConnectReplaysTheChannelsAndDisconnectEndsTheLink()
    {
        Site();
        client.Initialize();
        seen.Clear();
        // No server is named Nowhere, so Connect returns E_FAIL, still raises OnConnect with that
        // code, and the client stays disconnected.
        Assert.Equal(E_FAIL, client.Connect("Nowhere"));
        Assert.Equal(0, client.IsConnected());
        // Connecting replays each existing channel as OnChannelAdded, 1 then 2, as the expected
        // list shows.
        Assert.Equal(0, client.Connect("Studio"));
        Assert.Equal(1, client.IsConnected());
        Assert.Equal(0, client.Disconnect());
        Assert.Equal(0, client.IsConnected());
        // No OnPlay is recorded, which shows that Disconnect removed the client from the server.
        bioExplorer.Play();
        Assert.Equal(new[] { "OnConnect Nowhere " + E_FAIL, "OnConnect Studio 0", "OnChannelAdded 1 EEG 256", "OnChannelAdded 2 EMG 1024", "OnDisconnect" }, seen);
    }

    [Fact]
    public void AutoConnectConnectsToTheNextServerHeardOf()
    {
        Site();
        client.Initialize();
        // Auto-connect alone does not connect to Studio, which was already running.
        Assert.Equal(0, client.SetAutoConnect(true));
        Assert.Equal(0, client.IsConnected());
        seen.Clear();
        // The listening client hears the new server inside its constructor, and auto-connect
        // connects to it at once.
        var next = new BioExplorer("Next");
        Assert.Equal(1, client.IsConnected());
        // Close disconnects clients before telling listeners, so OnDisconnect comes before
        // OnServerRemoved.
        next.Close();
        Assert.Equal(new[] { "OnServerAdded Next", "OnConnect Next 0", "OnDisconnect", "OnServerRemoved Next" }, seen);
    }

    [Fact]
    public void ShowLogWindowShowsWhatTheClientDid()
    {
        Connected();
        client.ShowLogWindow(true);
        // The window is found by its title, and Single fails the test if none or several are open.
        Form window = Application.OpenForms.Cast<Form>().Single(form => form.Text == "LogWindow [BEClient.dll]");
        Assert.True(window.Visible);
        // The log names the connect result S_OK, where the event carried 0.
        Assert.Contains("OnConnect Studio S_OK", ((ListBox)window.Controls[0]).Items.Cast<string>());
        client.ShowLogWindow(false);
        Assert.False(window.Visible);
    }

    [Fact]
    public void EveryServerEventReachesTheControlsEvent()
    {
        Connected();
        // Each server call reaches the client synchronously, so seen holds the events in call
        // order.
        bioExplorer.AddChannel(3, "Temp", 32);
        bioExplorer.RenameChannel(1, "Cz");
        bioExplorer.SetSampleRate(2, 2048);
        bioExplorer.Play();
        bioExplorer.Pause();
        bioExplorer.Stop();
        bioExplorer.RemoveChannel(3);
        Assert.Equal(new[] { "OnChannelAdded 3 Temp 32", "OnChannelNameChanged 1 Cz", "OnChannelSampleRateChanged 2 2048", "OnPlay", "OnPause", "OnStop", "OnChannelRemoved 3" }, seen);
    }

    [Fact]
    public void OnChannelSamplesCarriesTheFirstSampleByRef()
    {
        Connected();
        // This handler is added after the recorder, so it runs second and negates the first sample
        // through the by-ref argument.
        client.OnChannelSamples += (s, e) => e.samples = -e.samples;
        var samples = new[] { 12.5, 13, 11 };
        bioExplorer.PushSamples(1, samples);
        Assert.Equal(new[] { "OnChannelSamples 1 12.5 3" }, seen);
        // Only element 0 changes, because the event carries a reference to the first sample plus a
        // count.
        Assert.Equal(new[] { -12.5, 13, 11 }, samples);
    }
}
