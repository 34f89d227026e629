/*
 * Gives the server COM class its four extern events for connect, disconnect, string messages and
 * client IDs. Their accessors have no C# body here.
 */
namespace COM_ConnectionServerLib
{
    public partial class COMConnectionServerClass
    {
        public virtual extern event _ICOMConnectionServerEvents_OnConnectEventHandler OnConnect;

        public virtual extern event _ICOMConnectionServerEvents_OnDisConnectEventHandler OnDisConnect;

        public virtual extern event _ICOMConnectionServerEvents_OnStringEventHandler OnString;

        public virtual extern event _ICOMConnectionServerEvents_OnClientIDEventHandler OnClientID;
    }
}
