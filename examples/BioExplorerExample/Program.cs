// Example: an AxBioExplorerClient, sited on the BioExplorer client control stand-in, connected to a
// BioExplorer stand-in that streams two channels. Run under xvfb-run -a.
using System;
using System.Diagnostics;
using System.Windows.Forms;
using AxBIOEXPLORERCLIENTLib;
using Stubs;

class Program
{
    static void Main()
    {
        var bioExplorer = new BioExplorer("BioExplorer");
        bioExplorer.AddChannel(1, "EEG", 256);
        bioExplorer.AddChannel(2, "EMG", 1024);

        var client = new AxBioExplorerClient();
        // Site sets a BioExplorerClientControl as the AxHost instance and advises the control's
        // event multicaster to it, so the calls below reach that control and its events reach the
        // handlers below.
        ActiveXSite.Site(client);
        // The handlers go on before Initialize, which at once raises OnServerAdded for each
        // BioExplorer already running; handlers added after it would miss those.
        client.OnServerAdded += (s, e) => Console.WriteLine("OnServerAdded " + e.serverName);
        client.OnServerRemoved += (s, e) => Console.WriteLine("OnServerRemoved " + e.serverName);
        client.OnConnect += (s, e) => Console.WriteLine("OnConnect " + e.serverName + " hrConnect=0x" + e.hrConnect.ToString("X8"));
        client.OnDisconnect += (s, e) => Console.WriteLine("OnDisconnect");
        client.OnChannelAdded += (s, e) => Console.WriteLine("OnChannelAdded " + e.channelID + " " + e.name + " " + e.sampleRate + " Hz");
        client.OnChannelRemoved += (s, e) => Console.WriteLine("OnChannelRemoved " + e.channelID);
        client.OnChannelNameChanged += (s, e) => Console.WriteLine("OnChannelNameChanged " + e.channelID + " " + e.name);
        client.OnChannelSampleRateChanged += (s, e) => Console.WriteLine("OnChannelSampleRateChanged " + e.channelID + " " + e.sampleRate + " Hz");
        client.OnChannelSamples += (s, e) => Console.WriteLine("OnChannelSamples " + e.channelID + " first " + e.samples + " count " + e.sampleCount);
        client.OnPlay += (s, e) => Console.WriteLine("OnPlay");
        client.OnPause += (s, e) => Console.WriteLine("OnPause");
        client.OnStop += (s, e) => Console.WriteLine("OnStop");

        Console.WriteLine("Initialize: " + client.Initialize());
        // When no running BioExplorer has the name, the control raises OnConnect with E_FAIL and
        // returns it; that HRESULT is a negative int, so X8 shows it as 80004005 instead of a
        // signed decimal.
        Console.WriteLine("Connect(\"Nowhere\"): 0x" + client.Connect("Nowhere").ToString("X8"));
        // A name that is found brings OnConnect with S_OK, then one OnChannelAdded per channel the
        // server already has, so channels 1 and 2 are reported here while channel 3 is only added
        // afterwards.
        Console.WriteLine("Connect(\"BioExplorer\"): " + client.Connect("BioExplorer"));
        bioExplorer.AddChannel(3, "Temp", 32);
        bioExplorer.RenameChannel(1, "EEG Cz");
        bioExplorer.SetSampleRate(2, 2048);
        bioExplorer.Play();
        bioExplorer.PushSamples(1, new[] { 12.5, 13.0, 11.75 });
        bioExplorer.Pause();
        bioExplorer.Stop();
        bioExplorer.RemoveChannel(3);
        Console.WriteLine("IsConnected: " + client.IsConnected());

        client.ShowLogWindow(true);
        // DoEvents pumps the window messages for three seconds so the log window is drawn and
        // usable while it is open; a plain sleep would leave it unpainted.
        for (Stopwatch shown = Stopwatch.StartNew(); shown.ElapsedMilliseconds < 3000;)
        {
            Application.DoEvents();
        }
        client.ShowLogWindow(false);
        Console.WriteLine("Disconnect: " + client.Disconnect());
        Console.WriteLine("IsConnected: " + client.IsConnected());
        // Shutdown disconnects only while still connected, so after the Disconnect above it just
        // stops listening for new servers.
        Console.WriteLine("Shutdown: " + client.Shutdown());
    }
}
