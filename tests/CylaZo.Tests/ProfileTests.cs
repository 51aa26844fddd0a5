/*
 * Drives the connection list and the profile menu through the app's UI script, then checks the XML
 * the app writes: CylaZo.xml for the first profile and CylaZo1.xml for the next one created.
 * Connections are refused for an empty or duplicate name or a port in use, and can be stopped,
 * started and removed. Profiles are created, cloned, loaded and deleted, sent to and loaded from a
 * loopback server, and an old-format file is converted on load.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Xml;
using Xunit;

namespace CylaZo.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void ConnectionsListAddsChecksRemovesStopsAndStartsAndOkSaves()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                app.Do("tap Add");
                // The name entry starts as NewConnection1 and the port entry as 50005.
                app.Do("tap Yes");
                string name = app.Number("Entry 'NewConnection1'");
                app.Do("type " + name + " ");
                // An emptied name is refused on OK. Each message is closed with OK and the form
                // stays open for the next value.
                Assert.Contains("'Please, enter a name for this connection'", app.Do("tap OK"));
                app.Do("tap OK");
                app.Do("type " + name + " VelnonorDisplayUdp");
                Assert.Contains("'A connection with this name already exists'", app.Do("tap OK"));
                app.Do("tap OK");
                app.Do("type " + name + " Second");
                // Names are checked before ports: VelnonorDisplayUdp with port 50005 draws the
                // name message, and only the unique name Second reaches the port message.
                Assert.Contains("'A connection is already using this port'", app.Do("tap OK"));
                app.Do("tap OK");
                app.Do("type " + app.Number("Entry '50005'") + " 50011");
                app.Do("tap Search");
                Assert.Contains("Row 'Second' '50011'", app.Do("tap OK"));

                app.Do("tap Second");
                app.Do("tap Stop");
                // The row shows Stopped only after a short wait, while Start shows Running at
                // once.
                Assert.Contains("Row 'Second' '50011' 'Stopped'", app.Do("wait 300"));
                Assert.Contains("Row 'Second' '50011' 'Running'", app.Do("tap Start"));

                app.Do("tap VelnonorDisplayUdp");
                Assert.Contains("'Do you want to delete the connection VelnonorDisplayUdp?'", app.Do("tap Remove"));
                Assert.DoesNotContain("Row 'VelnonorDisplayUdp'", app.Do("tap Yes"));

                // The switch found in its off state is toggled before OK, and the saved file then
                // carries AUTOCONNECT="1".
                app.Do("toggle " + app.Number("Switch off"));
                app.Do("tap OK");
                // OK writes CylaZo.xml, holding the added connection with its port and no element
                // for the removed one.
                string saved = File.ReadAllText(Path.Combine(app.Folder, "CylaZo.xml"));
                Assert.Contains("<Second SRCTYPE=\"0\" KEY=\"1\" PORT=\"50011\"", saved);
                Assert.DoesNotContain("<VelnonorDisplayUdp", saved);
                Assert.Contains("AUTOCONNECT=\"1\"", saved);
            }
        }

        [Fact]
        public void ATypePickedAndPickedBackGivesAConnectionOfThatType()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                app.Do("tap Add");
                app.Do("tap Yes");
                // Switching the type away and back must still create the FARO_DISPLAY kind, which
                // the check at the end expects to be a UdpVelnonorDisplay.
                app.Do("pick #2 EXPEDITION");
                app.Do("pick #2 FARO_DISPLAY");
                app.Do("type " + app.Number("Entry '50005'") + " 50011");
                app.Do("tap Search");
                app.Do("wait 600");
                Assert.Contains("Row 'NewConnection1' '50011'", app.Do("tap OK"));
                app.Do("tap OK");
                Assert.IsType<UdpVelnonorDisplay>(app.Profile.DataSourceList[1]);
            }
        }

        [Fact]
        public void ASearchCancelledLeavesTheConnectionOnItsOldPortAndTheFormStops()
        {
            int port = AppOnDevice.FreePortPair();
            using (AppOnDevice app = new AppOnDevice())
            {
                app.Do("tap Edit");
                WeakReference form = app.FormHeldWeakly();
                app.Do("type " + app.Number("Entry '50005'") + " " + port);
                app.Do("tap Search");
                app.Do("tap Cancel");
                // Cancel keeps the old port 50005.
                Assert.Equal(50005, app.Profile.DataSourceList[0].Port);
                // Binding the searched port succeeds only if the cancelled search let go of it. A
                // port still held makes the UdpClient constructor throw SocketException.
                using (new UdpClient(port))
                {
                }
                // The form must then be collectable, which is checked through the weak reference
                // taken when it opened.
                Assert.True(app.Dropped(form));
            }
        }

        [Fact]
        public void ACreateThatFailsKeepsTheConnections()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                // A directory named CylaZo1.xml stands where the new profile's file would go, so
                // the create fails.
                Directory.CreateDirectory(Path.Combine(app.Folder, "CylaZo1.xml"));
                app.Do("tap Create a new Profile");
                Assert.Contains("'Error creating the new profile'", app.Do("tap Yes"));
                // The failed create leaves the connection list as it was, and OK still saves it.
                Assert.Contains("Row 'VelnonorDisplayUdp'", app.Do("tap OK"));
                app.Do("tap OK");
                Assert.Contains("<VelnonorDisplayUdp ", File.ReadAllText(Path.Combine(app.Folder, "CylaZo.xml")));
            }
        }

        [Fact]
        public void LocalProfilesCreateCloneLoadAndDelete()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                app.Do("tap Create a new Profile");
                // The new profile is named Profile1 and its clone Profile1_Clone, and each name
                // then shows in the profile entry.
                Assert.Contains("Entry 'Profile1'", app.Do("tap Yes"));
                app.Do("tap Clone this Profile");
                Assert.Contains("Entry 'Profile1_Clone'", app.Do("tap Yes"));

                app.Do("tap Load Profile");
                Assert.Contains("sheet 'Load Profile' [Default] [Profile1] [Profile1_Clone]", app.Screen);
                app.Do("tap Default");
                Assert.Contains("Entry 'Default'", app.Do("tap Yes"));

                app.Do("tap Delete a Profile");
                // The current profile, Default, cannot be deleted. Profile1 can, and its file
                // CylaZo1.xml goes with it.
                Assert.Contains("'You can't delete the current profile'", app.Do("tap Default"));
                app.Do("tap Ok");
                app.Do("tap Delete a Profile");
                app.Do("tap Profile1");
                app.Do("tap Yes");
                Assert.Equal(new[] { "Default", "Profile1_Clone" }, app.Main.ProfileMngr.Profiles.Select(p => p.ProfileName));
                Assert.False(File.Exists(Path.Combine(app.Folder, "CylaZo1.xml")));

                // Typing an existing profile's name into the name entry is refused on OK.
                app.Do("type #2 Profile1_Clone");
                Assert.Contains("'There is already a profile with this name'", app.Do("tap OK"));
            }
        }

        [Fact]
        public void OnlyProfileCannotBeDeleted()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                // With a single profile, Delete is refused at once.
                Assert.Contains("'This is the only profile'", app.Do("tap Delete a Profile"));
            }
        }

        [Fact]
        public void ProfilesGoToTheServerAndComeBack()
        {
            // SRV is the name the server is offered under in the send and load menus.
            using (ServerOnLoopback server = new ServerOnLoopback("SRV", "BS\n1\n"))
            using (AppOnDevice app = new AppOnDevice())
            {
                app.Connect(server);
                app.Do("tap Send Profile to Server");
                app.Do("tap SRV");
                // WaitFor matches a regular expression, so the '?' and '[' in later patterns are
                // escaped.
                app.WaitFor("dialog 'Sent Profile to Server' 'Profile Default saved on SRV'");
                app.Do("tap OK");
                // The server stores a sent profile as its name plus .xml in its own folder.
                Assert.Contains("<Page TYPE=\"0\" NAME=\"Page1\">", File.ReadAllText(Path.Combine(server.Folder, "Default.xml")));

                app.Do("tap Send Profile to Server");
                app.Do("tap SRV");
                app.WaitFor("dialog 'The Profile Default already exists on the server' 'Do you want to overwrite\\?'");
                app.Do("tap Yes");
                app.WaitFor("dialog 'Sent Profile to Server'");
                app.Do("tap OK");

                // A second server file, a copy of Default with Page1 renamed Moored, gives the
                // load list a profile the app does not have.
                File.WriteAllText(Path.Combine(server.Folder, "Harbour.xml"), File.ReadAllText(Path.Combine(server.Folder, "Default.xml")).Replace("Page1", "Moored"));
                app.Do("tap Load Profile");
                app.Do("tap Load from Server SRV");
                app.WaitFor("sheet 'Load Profile from SRV' \\[Default\\] \\[Harbour\\]");
                app.Do("tap Harbour");
                app.WaitFor("Entry 'Harbour'");
                Assert.Equal("Harbour", app.Profile.ProfileName);
                // Loading Harbour from the server makes it current and stores it locally as
                // CylaZo1.xml.
                Assert.Contains("NAME=\"Moored\"", File.ReadAllText(Path.Combine(app.Folder, "CylaZo1.xml")));
            }
        }

        [Fact]
        public void LoadFromServerAnsweredNoLeavesTheLocalProfileAndYesLoadsIt()
        {
            using (ServerOnLoopback server = new ServerOnLoopback("SRV", "BS\n1\n"))
            using (AppOnDevice app = new AppOnDevice())
            {
                // Creates Profile1 locally and then returns to Default, so the server's Profile1
                // clashes with a local profile that is not current.
                app.Do("tap Create a new Profile");
                app.Do("tap Yes");
                app.Do("tap Load Profile");
                app.Do("tap Default");
                app.Do("tap Yes");
                app.Connect(server);
                string local = File.ReadAllText(Path.Combine(app.Folder, "CylaZo1.xml"));
                // The server copy differs only in its page name, FromServer, so the local file
                // shows which version won.
                File.WriteAllText(Path.Combine(server.Folder, "Profile1.xml"), local.Replace("Page1", "FromServer"));

                for (int answer = 0; answer < 2; answer++)
                {
                    app.Do("tap Load Profile");
                    app.Do("tap Load from Server SRV");
                    app.WaitFor("sheet 'Load Profile from SRV'");
                    app.Do("tap Profile1");
                    app.WaitFor("dialog 'The Profile Profile1 already exists' 'Do you want to overwrite\\?'");
                    // No keeps the local file unchanged and leaves Default current; Yes replaces
                    // the file and loads Profile1.
                    if (answer == 0)
                    {
                        app.Do("tap No");
                        app.Do("tap OK");
                        Assert.Equal(local, File.ReadAllText(Path.Combine(app.Folder, "CylaZo1.xml")));
                        Assert.Equal("Default", app.Profile.ProfileName);
                    }
                    else
                    {
                        app.Do("tap Yes");
                        Assert.Equal("Profile1", app.Profile.ProfileName);
                        Assert.Contains("NAME=\"FromServer\"", File.ReadAllText(Path.Combine(app.Folder, "CylaZo1.xml")));
                    }
                }
            }
        }

        [Fact]
        public void OldFormatIsConvertedWithItsConnectionAndPagesInOrder()
        {
            // The old format keeps the port and host as root attributes and each page as an
            // element named after the page.
            string oldProfile =
                "<VELNONORDisplay UDPPORT=\"50021\" REMOTEHOST=\"OLDBOAT\" AUTOCONNECT=\"1\">" +
                "<Speed TYPE=\"0\" NAME=\"Speed\"><Struct0 SIZE=\"1\"><Var0 NAME=\"BS\" ALIAS=\"BS\" DECIMAL=\"1\" TYPE=\"0\" SIZE=\"1\" /></Struct0></Speed>" +
                "<Wind TYPE=\"0\" NAME=\"Wind\"><Struct0 SIZE=\"1\"><Var0 NAME=\"TWS\" ALIAS=\"TWS\" DECIMAL=\"1\" TYPE=\"0\" SIZE=\"1\" /></Struct0></Wind>" +
                "</VELNONORDisplay>";
            using (AppOnDevice app = new AppOnDevice(defaultProfile: oldProfile))
            {
                UdpVelnonorDisplay connection = (UdpVelnonorDisplay)Assert.Single(app.Profile.DataSourceList);
                Assert.Equal(50021, connection.Port);
                Assert.Equal("OLDBOAT", connection.RemoteHost);
                Assert.Equal(new[] { "Speed", "Wind" }, new[] { app.Main.NameOfPage(0), app.Main.NameOfPage(1) });
                Assert.Contains("Label 'Speed (Default)'", app.Screen);

                XmlDocument saved = new XmlDocument();
                saved.Load(Path.Combine(app.Folder, "CylaZo.xml"));
                // After conversion the root has no UDPPORT, which GetAttribute reports as "", and
                // the port sits on the first element under Sources.
                Assert.Equal("", saved.DocumentElement.GetAttribute("UDPPORT"));
                Assert.Equal("50021", ((XmlElement)saved.DocumentElement["Sources"].FirstChild).GetAttribute("PORT"));
            }
        }

        [Fact]
        public void CloneKeepsKeysAndHosts()
        {
            using (AppOnDevice app = new AppOnDevice())
            {
                UdpVelnonorDisplay connection = (UdpVelnonorDisplay)app.Profile.DataSourceList[0];
                connection.RemoteHost = "BOAT";
                // Leaves Second as the only connection, so the clone must carry its port and name;
                // the test expects its key to be 1.
                DataConnection second = app.Profile.CreateDataSource(0, 50013, "Second");
                app.Profile.DataSourceList.Add(second);
                app.Profile.DataSourceList.RemoveAt(0);

                // Each clone is loaded before its connections are read, and the first one must
                // report no error.
                FDProfile clone = app.Main.ProfileMngr.CloneProfile(app.Profile, false, out string error);
                clone.LoadProfile();

                Assert.Equal("", error);
                DataConnection cloned = Assert.Single(clone.DataSourceList);
                Assert.Equal(1, cloned.Key);
                Assert.Equal(50013, cloned.Port);
                Assert.Equal("Second", cloned.ConnectionName);

                // Putting the first connection back at index 0 checks that its RemoteHost, BOAT,
                // survives a clone.
                app.Profile.DataSourceList[0] = connection;
                clone = app.Main.ProfileMngr.CloneProfile(app.Profile, false, out error);
                clone.LoadProfile();
                Assert.Equal("BOAT", ((UdpVelnonorDisplay)clone.DataSourceList[0]).RemoteHost);
            }
        }
    }
}
