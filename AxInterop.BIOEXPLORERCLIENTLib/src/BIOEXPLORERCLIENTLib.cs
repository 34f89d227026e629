/*
 * Declares the BioExplorer client control's methods, which return integer status codes, and the
 * twelve events through which the control reports servers, connection, channels, samples and
 * playback.
 */
namespace BIOEXPLORERCLIENTLib
{

	public interface _DBioExplorerClient
	{
		int Initialize();
		int Shutdown();
		int Connect(string serverName);
		int Disconnect();
		int SetAutoConnect(bool fAutoConnect);
		int IsConnected();
		void ShowLogWindow(bool fShow);
	}

	public interface _DBioExplorerClientEvents
	{
		void OnConnect(string serverName, int hrConnect);
		void OnChannelAdded(int channelID, string name, double sampleRate);
		void OnChannelRemoved(int channelID);
		void OnChannelSampleRateChanged(int channelID, double sampleRate);
		void OnChannelNameChanged(int channelID, string name);
		/// <summary>
		/// samples is the first of sampleCount values and is passed by reference, so a handler's
		/// write reaches the sender's array.
		/// </summary>
		void OnChannelSamples(int channelID, ref double samples, int sampleCount);
		void OnPlay();
		void OnPause();
		void OnStop();
		void OnServerAdded(string serverName);
		void OnServerRemoved(string serverName);
		void OnDisconnect();
	}
}
