using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using CylaZo.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using Xunit;

namespace CylaZo.Tests
{
    /// <summary>
    /// The app started through the iOS head's AppDelegate on the stand-in device, in a fresh
    /// profile folder; commands are the device's typed commands.
    /// </summary>
    sealed class AppOnDevice : IDisposable
    {
        public readonly string Folder;
        readonly bool myOwnFolder;
        public string Screen { get; private set; }

        /// <summary>
        /// Starts in the given profile folder, which stays, else in a new one, where the Default
        /// profile file holds the given XML if there is any.
        /// </summary>
        public AppOnDevice(string folder = null, string defaultProfile = null)
        {
            myOwnFolder = folder == null;
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "cylazo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            if (defaultProfile != null)
            {
                File.WriteAllText(Path.Combine(Folder, "CylaZo.xml"), defaultProfile);
            }
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
            StandInDevice.Launch(new CylaZo.iOS.AppDelegate());
            Do("wait 100");
        }

        public string Do(string command)
        {
            Screen = StandInDevice.Command(command);
            Assert.DoesNotContain("error:", Screen);
            return Screen;
        }

        /// <summary>Lets the app run until the printed screen matches the pattern.</summary>
        public string WaitFor(string pattern, int milliseconds = 8000)
        {
            Until(() => Regex.IsMatch(Screen, pattern), "'" + pattern + "' on the screen", milliseconds);
            return Screen;
        }

        /// <summary>The number (#n) of the first printed view whose line contains the text.</summary>
        public string Number(string text, int occurrence = 1)
        {
            MatchCollection matches = Regex.Matches(Screen, "(#\\d+) [^\\n]*" + Regex.Escape(text));
            Assert.True(matches.Count >= occurrence, "no '" + text + "' on the screen:\n" + Screen);
            return matches[occurrence - 1].Groups[1].Value;
        }

        /// <summary>
        /// On the Connections form: edits the first connection to listen on the server's port and
        /// read the host it announces, and comes back to the Connections form once the restarted
        /// connection has heard from the server again and asked it for the names.
        /// </summary>
        public void Connect(ServerOnLoopback server)
        {
            Do("tap VelnonorDisplayUdp");
            Do("tap Edit");
            Do("type " + Number("Entry '50005'") + " " + server.Port);
            Do("tap Search");
            WaitFor("Row '" + server.Host + "'");
            Assert.Contains("Label '$FRLSV," + server.Host + ",", Screen);
            Do("tap " + server.Host);
            int asked = server.Received("FRGSN");
            Do("tap OK");
            Until(() => server.Received("FRGSN") > asked, "the names asked for");
        }

        /// <summary>Lets the app run until the condition holds.</summary>
        public void Until(Func<bool> condition, string what, int milliseconds = 8000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "no " + what + ":\n" + Screen);
                Do("wait 100");
            }
        }

        /// <summary>
        /// Leaves the Connections form for the main page with the first connection reading the
        /// frames of host H.
        /// </summary>
        public UdpVelnonorDisplay ReadingHostH()
        {
            Do("tap OK");
            UdpVelnonorDisplay connection = (UdpVelnonorDisplay)Profile.DataSourceList[0];
            connection.RemoteHost = "H";
            return connection;
        }

        public MainPage Main => (MainPage)((NavigationPage)StandInDevice.App.MainPage).RootPage;

        public FDProfile Profile => Main.ProfileMngr.CurrentProfile;

        /// <summary>
        /// The form on the screen (the page in the top modal NavigationPage), held so weakly that it
        /// can go once the app drops it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WeakReference FormHeldWeakly() => new WeakReference(((NavigationPage)Main.Navigation.ModalStack.Last()).CurrentPage);

        /// <summary>Whether a form held weakly is gone once the app has run past a 500 ms timer tick.</summary>
        public bool Dropped(WeakReference form)
        {
            Do("wait 600");
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return !form.IsAlive;
        }

        /// <summary>The tiles of the page on the screen, in their order.</summary>
        public List<ucVar> Tiles()
        {
            List<ucVar> tiles = new List<ucVar>();
            Collect(Main, tiles);
            return tiles;
        }

        static void Collect(Element element, List<ucVar> tiles)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is ucVar tile)
            {
                tiles.Add(tile);
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                Collect(child, tiles);
            }
        }

        public ucVar Tile(string name) => Tiles().First(t => t.VarName == name);

        /// <summary>A UDP port P on loopback with P + 1 free too, for a display and its server.</summary>
        public static int FreePortPair()
        {
            while (true)
            {
                using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    int port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
                    if (port < 65535)
                    {
                        try
                        {
                            using (new UdpClient(port + 1))
                            {
                                return port;
                            }
                        }
                        catch (SocketException)
                        {
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            foreach (FDProfile profile in Main.ProfileMngr.Profiles)
            {
                foreach (DataConnection connection in profile.DataSourceList.Where(c => c != null))
                {
                    connection.CloseConnection();
                }
            }
            StandInDevice.Pump(50);
            StandInDevice.Quit();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (myOwnFolder)
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
