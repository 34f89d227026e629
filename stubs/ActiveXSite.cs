// Stand-in for Windows Forms' ActiveX hosting, which Mono lacks on Linux: it creates the OCX (the
// BioExplorer client control stand-in) for an AxBioExplorerClient, puts it in as AxHost's instance, calls the
// control's AttachInterfaces, and connects the control's event multicaster to the OCX's connection point,
// as AxHost.ConnectionPointCookie would.
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using AxBIOEXPLORERCLIENTLib;
using BIOEXPLORERCLIENTLib;

namespace Stubs
{
    public static class ActiveXSite
    {
        public static void Site(AxBioExplorerClient control)
        {
            var ocx = new BioExplorerClientControl();
            typeof(AxHost).GetField("instance", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(control, ocx);
            typeof(AxBioExplorerClient).GetMethod("AttachInterfaces", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, null);
            var events = typeof(_DBioExplorerClientEvents).GUID;
            ((IConnectionPointContainer)ocx).FindConnectionPoint(ref events, out IConnectionPoint connectionPoint);
            connectionPoint.Advise(new AxBioExplorerClientEventMulticaster(control), out int cookie);
        }
    }
}
