/*
 * A configuration page for one profile: it shows the profile's data connections, edits its name
 * and auto-connect flag, and switches, creates, clones, deletes, uploads or downloads profiles. A
 * 500 ms timer polls every connection for data and status changes. It also reads replies from
 * connections of type 0, which take part in a request and reply exchange with remote servers keyed
 * by the codes FRDFP, FRSFP and FRLFP. The connection editor sends results back through the
 * "DataConfig" message, which the constructor subscribes to. InitForm must run after construction,
 * because it sets myProfile, which most handlers use. Closing the page through OK or Cancel closes
 * every connection and sends "ConfigProfile".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PDALib;

namespace CylaZo.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormConfigProfile : ContentPage
    {
        /// <summary>
        /// Main page that supplies ProfileMngr, LocalHost and LoadProfile. Every profile switch
        /// goes through it.
        /// </summary>
        private MainPage myFM;
        /// <summary>
        /// The working list of connections, bound to lvDataSource. Its entries are the profile's
        /// own DataConnection objects, so starting or stopping one here changes the profile's
        /// objects too.
        /// </summary>
        public ObservableCollection<DataConnection>  myDataSources { get; private set; }
        private bool myAutoconnect = false;
        private FDProfile myProfile;
        /// <summary>
        /// Type-0 connections with at most one entry per RemoteHost. ListVelnonorServers rebuilds
        /// it, and it fills the server menus.
        /// </summary>
        private List<UdpVelnonorDisplay> myListVelnonorServer;
        /// <summary>
        /// Target of a pending upload. Only MenuSend_Clicked sets it. While it is non-null, the
        /// next FRDFP reply is handled as an upload instead of a download menu. It is cleared after
        /// sending, after a declined overwrite, and in InitForm.
        /// </summary>
        private UdpVelnonorDisplay myChosenServer = null;
        public FormConfigProfile(MainPage fm)
        {
            InitializeComponent();
            this.menuOK.IsEnabled = true;
            myFM = fm;
            myDataSources = new ObservableCollection<DataConnection>();
            myListVelnonorServer = new List<UdpVelnonorDisplay>();

            // Device.StartTimer repeats while the callback returns true. Every path in OnTimer
            // returns true, so polling continues for as long as the timer runs.
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 500), OnTimer);
            MessagingCenter.Subscribe<FormConfigDataSource, DataConnection>(this, "DataConfig", (sender, dataSource) =>
            {
                // A connection missing from the list is new, for example one from btPlus_Click. A
                // connection already in the list was edited in place.
                int index = myDataSources.IndexOf(dataSource);
                if (index < 0)
                {
                    dataSource.InitConnection();
                    myDataSources.Add(dataSource);
                    // The server list must be rebuilt here, because the new connection may be of
                    // type 0 on a host not yet listed.
                    ListVelnonorServers();
                }
                else
                {
                    // Removing and inserting at the same index makes the ObservableCollection
                    // raise change events, so the ListView redraws the edited row.
                    myDataSources.RemoveAt(index);
                    myDataSources.Insert(index, dataSource);
                }
            });
        }
        public void InitForm()
        {
            // The page always edits the manager's current profile, so callers must call
            // LoadProfile on the main page before this.
            myProfile = myFM.ProfileMngr.CurrentProfile;
            myAutoconnect = myProfile.AutoConnect;
            this.chkAuto.IsToggled = myAutoconnect;
            this.txtProfile.Text = myProfile.ProfileName;
            // The old connections are closed and the list emptied first. This lets index i below
            // refer to the item just added.
            this.ClearConnections();

            for (int i = 0; i < myProfile.DataSourceList.Count; i++)
            {
                myDataSources.Add(myProfile.DataSourceList[i]);
                // Status 1 is the value btStart_Click sets once a connection is open, so
                // connections already running are not opened a second time.
                if (myDataSources[i].ConnectionStatus != 1)
                {
                    myDataSources[i].InitConnection();
                }
            }

            this.lvDataSource.ItemsSource = this.myDataSources;
            ListVelnonorServers();
            // The selection is set to null first so that assigning the first item is a real change
            // and raises the event, even when that item was already selected.
            lvDataSource.SelectedItem = null;
            if (myDataSources.Count > 0)
            {
                lvDataSource.SelectedItem = myDataSources[0]; // Forces event Changed
            }
            // A reload abandons any pending upload, so a later FRDFP reply opens the download menu
            // instead.
            myChosenServer = null;
        }
        /// <summary>
        /// This closes each connection before emptying both lists. Callers that switch profiles
        /// call it before LoadProfile, so no socket of the old profile stays open.
        /// </summary>
        private void ClearConnections()
        {
            for (int i = 0; i < myDataSources.Count; i++)
            {
                myDataSources[i].CloseConnection();
            }
            myDataSources.Clear();
            myListVelnonorServer.Clear();
        }
        private bool OnTimer()
        {
            for (int i = 0; i < myDataSources.Count; i++)
            {
                // Lets each connection read what it has received and update its status before this
                // method looks at it.
                myDataSources[i].CheckIncomingData();
                if (myDataSources[i].StatusHasChanged)
                {
                    // Putting the same object in again at i and removing the old copy at i+1
                    // leaves the order unchanged. It still raises collection events, so the row
                    // shows the new status.
                    myDataSources.Insert(i, myDataSources[i]) ;
                    myDataSources.RemoveAt(i+1);
                }
                // ConnectionType 0 is cast to UdpVelnonorDisplay below, so every source of that
                // type has to be that class or the cast throws on the timer.
                if (myDataSources[i].ConnectionType == 0)
                {
                    string sHost;
                    string sCode;
                    // An empty sCode means nothing arrived. The meaning of sArg depends on the
                    // code. For FRDFP it is the server's profile names separated by newlines. For
                    // FRSFP it is the server's message. For FRLFP it is "name##xml".
                    string sArg = ((UdpVelnonorDisplay)myDataSources[i]).CheckIncomingMsg(out sHost, out sCode);
                    if (sCode != "")
                    {
                        // FRDFP is the reply to the directory request that MenuSend_Clicked and
                        // MenuSwitch_Clicked both send. myChosenServer tells the two cases apart.
                        if (sCode== "FRDFP")
                        {
                            if (myChosenServer != null)
                            {
                                // We want to send our profile to server
                                string[] arrProfiles = sArg.Split('\n');
                                // The local name must match a line exactly. For example,
                                // "Boat\nHarbour" splits into "Boat" and "Harbour", so a profile
                                // named "Boat" is found.
                                bool bFound = false;
                                for (int j = 0; j < arrProfiles.Length; j++)
                                {
                                    if (arrProfiles[j] == myProfile.ProfileName)
                                    {
                                        bFound = true;
                                    }
                                }
                                if (bFound)
                                {
                                    // The alert has to be awaited, so the question runs on the
                                    // main thread after this tick returns. myChosenServer stays
                                    // set until the user answers.
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        if (!(await this.DisplayAlert("The Profile " + myProfile.ProfileName +
                                        " already exists on the server", "Do you want to overwrite?", "Yes", "No")))
                                        {
                                            await this.DisplayAlert("Action needed", "Change the name of this profile and try again", "OK");
                                            myChosenServer = null;
                                            return;
                                        }
                                        // An FRSFP frame carries this device's host, the profile
                                        // name and the profile's whole XML. The server's answer
                                        // comes back later as FRSFP.
                                        byte[] bNetFrame = myChosenServer.PDAComm.CodeFrame(FrameType.FRSFP, myFM.LocalHost,
                                            myProfile.ProfileName, myProfile.XmlProfile.InnerXml);
                                        myChosenServer.Send(bNetFrame);
                                        myChosenServer = null;
                                    });
                                }
                                else
                                {
                                    // The name is new on the server, so the upload is sent without
                                    // asking.
                                    byte[] bNetFrame = myChosenServer.PDAComm.CodeFrame(FrameType.FRSFP, myFM.LocalHost,
                                        myProfile.ProfileName, myProfile.XmlProfile.InnerXml);
                                    myChosenServer.Send(bNetFrame);
                                    myChosenServer = null;
                                }
                            }
                            else
                            {
                                // With no pending upload, the list is shown as a download menu. An
                                // empty list only raises a warning.
                                if (sArg == "")
                                {
                                    DisplayAlert("Warning", "No saved profile found", "OK");
                                }
                                else
                                {
                                    SelectRemoteProfile(sHost, sArg);
                                }
                            }
                        }
                        else
                        if (sCode== "FRSFP")
                        {
                            // The server's answer to an upload is shown as it arrived.
                            DisplayAlert("Sent Profile to Server", sArg, "OK");
                        }
                        else
                        if (sCode== "FRLFP")
                        {
                            string sProfileName = "";
                            // The name must be at least one character long, so iPos has to be
                            // greater than 0. For "Boat##<xml>", iPos is 4, the name is "Boat" and
                            // sArg becomes "<xml>". A reply with no "##", or one that starts with
                            // it, is rejected.
                            int iPos = sArg.IndexOf("##");
                            if (iPos > 0)
                            {
                                sProfileName = sArg.Substring(0, iPos);
                                sArg = sArg.Substring(iPos + 2);
                            }
                            else
                            {
                                DisplayAlert("Error", "Error loading requested profile", "OK");
                                // Returning from inside the loop skips the remaining connections
                                // for this tick. Because the value is true, the timer continues.
                                return true;
                            }
                            // The server reports a failure as a body that starts with "Error" in
                            // place of XML.
                            if (sArg.StartsWith("Error"))
                            {
                                DisplayAlert("Error loading Profile", sArg, "OK");
                                return true;
                            }
                            // A local profile with the same name is looked up. If one exists, it
                            // is reused and overwritten, so no second profile with that name is
                            // created.
                            FDProfile profile = myProfile.ProfileMngr.FindProfileByName(sProfileName);
                            if (profile != null)
                            {
                                // The existing profile is overwritten and loaded only when the
                                // user answers Yes, after this timer tick has returned.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    if (!(await this.DisplayAlert("The Profile " + sProfileName +
                                    " already exists", "Do you want to overwrite?", "Yes", "No")))
                                    {
                                        await this.DisplayAlert("Action needed",
                                            "Change the name of the existing profile if you want to load a profile with the same name", "OK");
                                        return;
                                    }
                                    // The profile and sArg captured here are the ones from this
                                    // reply.
                                    LoadServerProfile(profile, sArg);
                                });
                                // The tick ends here. Any loading happens later, inside the
                                // main-thread callback.
                                return true;
                            }
                            string sError = "";
                            // CreateProfile signals failure with a non-empty sError. The empty
                            // string is the success value.
                            profile = myFM.ProfileMngr.CreateProfile(sProfileName, out sError);
                            if (sError != "")
                            {
                                DisplayAlert("Error", "Error creating the new profile", "OK");
                                return true;
                            }
                            // This reloads the form from the saved profile, which replaces
                            // myDataSources, so the loop over the sources ends here.
                            LoadServerProfile(profile, sArg);
                            return true;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// This saves the XML into the given profile, then switches to it and refills the form.
        /// SaveProfile returns "" on success. On any other result, the current connections and
        /// profile are left unchanged.
        /// </summary>
        private void LoadServerProfile(FDProfile profile, string sXml)
        {
            // We have the profile on an XML string
            if (profile.SaveProfile(sXml) != "")
            {
                DisplayAlert("Error", "Error saving profile", "OK");
                return;
            }
            // Connections are closed before LoadProfile so that the old profile's sockets do not
            // outlive the switch.
            ClearConnections();
            myFM.LoadProfile(profile);
            InitForm();
        }
        /// <summary>
        /// This shows the profile names from an FRDFP reply and sends an FRLFP request for the
        /// chosen one to the server on that host. The answer comes back later through OnTimer as
        /// FRLFP.
        /// </summary>
        private async void SelectRemoteProfile(string velnonorServer, string strProfiles)
        {
            string[] menuProfiles;
            string sArg;
            // Split runs before the empty check. On "" it yields one empty entry, but the else
            // branch handles that case.
            menuProfiles = strProfiles.Split('\n'); 
            if (strProfiles != "")
            {
                // Cancel returns the literal "Cancel". An answer that matches no entry sends
                // nothing.
                sArg = await DisplayActionSheet("Load Profile from " + velnonorServer, "Cancel", null, menuProfiles);
                if (sArg == "Cancel")
                {
                    return;
                }
                // Search for this server
                for (int i = 0; i < myListVelnonorServer.Count; i++)
                {
                    // Several connections can point at one host, and ListVelnonorServers keeps
                    // just one per RemoteHost, so at most one entry matches here.
                    if (myListVelnonorServer[i].RemoteHost == velnonorServer)
                        for (int j = 0; j < menuProfiles.Length; j++)
                        { 
                            // If two names are the same, a request is sent for each match.
                            if (sArg == menuProfiles[j])
                            {
                                // An FRLFP request carries the wanted profile name and an empty
                                // body. The server returns the body as "name##xml".
                                byte[] bNetFrame = myListVelnonorServer[i].PDAComm.CodeFrame(FrameType.FRLFP, myFM.LocalHost, sArg, "");
                                myListVelnonorServer[i].Send(bNetFrame);
                            }
                        }
                }
            }
            else
            {
                await DisplayAlert("Not found", "There are not Profiles saved in Server "+velnonorServer, "Ok");
            }
        }
        /// <summary>
        /// Entries are kept in list order, so the first connection on each host stands for that
        /// host. For example, three type-0 sources on hosts A, A and B give two entries: the first
        /// A and B. Sources of other types are skipped.
        /// </summary>
        private void ListVelnonorServers()
        {
            myListVelnonorServer.Clear();
            for (int i = 0; i < myDataSources.Count; i++)
            {
                if (myDataSources[i].ConnectionType == 0)
                {
                    // The type-0 cast is safe only if every such connection is a
                    // UdpVelnonorDisplay, as OnTimer also requires.
                    UdpVelnonorDisplay velnonorDisplay = (UdpVelnonorDisplay)myDataSources[i];
                    bool bExist = false;
                    for (int j = 0; j < myListVelnonorServer.Count; j++)
                    {
                        if (myListVelnonorServer[j].RemoteHost == velnonorDisplay.RemoteHost)
                        {
                            bExist = true;
                        }
                    }
                    if (!bExist) myListVelnonorServer.Add(velnonorDisplay);
                }
            }
        }
        /// <summary>
        /// Nothing is written to the profile. The connections are still closed, and subscribers are
        /// told the page is closing.
        /// </summary>
        private async void menuCANCEL_Click(object sender, EventArgs e)
        {
            ClearConnections();
            //// Notify subcribers
            MessagingCenter.Send<FormConfigProfile>(this, "ConfigProfile");
            await Navigation.PopModalAsync();
        }
        private async void menuOK_Click(object sender, EventArgs e)
        {
            // A name is rejected only if another profile already has it, so keeping the current
            // profile's own name is allowed.
            for (int i = 0; i < myFM.ProfileMngr.Profiles.Count; i++)
            {
                if ((myFM.ProfileMngr.Profiles[i].ProfileName == this.txtProfile.Text)
                    && (myFM.ProfileMngr.Profiles[i] != myProfile))
                {
                    await this.DisplayAlert("Impossible to proceed", "There is already a profile with this name", "Ok");
                    return;
                }
            }
            // The profile's list is refilled from the page's list. This picks up connections
            // added, edited or removed here.
            myProfile.DataSourceList.Clear();
            for (int i = 0; i < myDataSources.Count; i++)
            {
                myProfile.DataSourceList.Add(myDataSources[i]);
            }
            myProfile.AutoConnect = this.chkAuto.IsToggled;
            myProfile.ProfileName = this.txtProfile.Text;
            // The same connection objects now belong to the profile, but ClearConnections below
            // closes them. Subscribers of "ConfigProfile" get them closed.
            myProfile.SaveProfile();
            ClearConnections();
            //// Notify subcribers
            MessagingCenter.Send<FormConfigProfile>(this, "ConfigProfile");
            await Navigation.PopModalAsync();
        }
        private void ToggleAutocConnect(object sender, ToggledEventArgs e)
        {
            // Keeps myAutoconnect equal to the switch. MenuClone_Clicked passes it to
            // CloneProfile, while menuOK_Click reads the switch directly.
            myAutoconnect = false;
            if (chkAuto.IsToggled)
                myAutoconnect = true;
        }
        private async void MenuSwitch_Clicked(object sender, EventArgs e)
        {
            string action;
            // Local profile names come first and server entries follow. For example, 2 profiles
            // and 1 server give indices 0 and 1 for the profiles and index 2 for "Load from Server
            // host".
            string[] menuProfiles= new string[myFM.ProfileMngr.Profiles.Count + myListVelnonorServer.Count];
            for (int i = 0; i < myFM.ProfileMngr.Profiles.Count; i++)
            {
                menuProfiles[i] = myFM.ProfileMngr.Profiles[i].ProfileName;
            }
            for (int i = 0; i < myListVelnonorServer.Count; i++)
            {
                menuProfiles[myFM.ProfileMngr.Profiles.Count + i] = "Load from Server "+myListVelnonorServer[i].RemoteHost;
            }
            action = await DisplayActionSheet("Load Profile", "Cancel", null, menuProfiles);
            if (action == "Cancel")
            {
                return;
            }
            int iSel = -1;
            for (int i = 0; i < menuProfiles.Length; i++)
            {
                // If a label appears twice, the last match wins.
                if (action == menuProfiles[i])
                    iSel = i;
            }
            // For the example above, iSel 2 gives server index 0. This sends a directory request
            // and leaves myChosenServer as it is, so the reply is treated as a download when it is
            // null.
            if (iSel >= myFM.ProfileMngr.Profiles.Count)
            {
                int nVelnonorServer = iSel - myFM.ProfileMngr.Profiles.Count;
                byte[] bNetFrame = myListVelnonorServer[nVelnonorServer].PDAComm.CodeFrame(FrameType.FRDFP, myFM.LocalHost, "", "");
                myListVelnonorServer[nVelnonorServer].Send(bNetFrame);
                return;
            }
            if (iSel > -1)
            {
                // This confirmation covers only local profiles. A server choice returns before
                // reaching it.
                if (!(await DisplayAlert("The current profile will close", "Are you sure you want to switch profile?", "Yes", "No")))
                {
                    return;
                }
                ClearConnections();
                // The chosen profile is loaded even when it is the current one. That reloads it
                // and restarts its connections.
                myFM.LoadProfile(myFM.ProfileMngr.Profiles[iSel]);
                InitForm();
            }
        }
        private async void MenuSend_Clicked(object sender, EventArgs e)
        {
            // The list holds only type-0 connections, so a profile without them cannot upload.
            if (myListVelnonorServer.Count==0)
            {
                await DisplayAlert("Impossible to conitnue", "No Velnonor Server found", "OK");
                return;
            }
            string action;
            string[] menuProfiles = new string[myListVelnonorServer.Count];
            for (int i = 0; i < myListVelnonorServer.Count; i++)
            {
                menuProfiles[i] = myListVelnonorServer[i].RemoteHost;
            }
            action = await DisplayActionSheet("Save Profile to Server", "Cancel", null, menuProfiles);
            if (action == "Cancel")
            {
                return;
            }
            int iSel = -1;
            for (int i = 0; i < menuProfiles.Length; i++)
            {
                if (action == menuProfiles[i])
                    iSel = i;
            }
            if (iSel > -1)
            {
                // The target is set before the request goes out, so OnTimer handles the FRDFP
                // reply as an upload to this server.
                myChosenServer = myListVelnonorServer[iSel];
                byte[] bNetFrame = myListVelnonorServer[iSel].PDAComm.CodeFrame(FrameType.FRDFP, myFM.LocalHost, "", "");
                myListVelnonorServer[iSel].Send(bNetFrame);
            }
        }

        private async void MenuCreate_Clicked(object sender, EventArgs e)
        {
            if (!(await DisplayAlert("The current profile will close", "Are you sure you want to create a new profile?", "Yes", "No")))
            {
                return;
            }
            // Create
            string sMsgError = "";
            // The name comes from the profile count. For example, with 3 profiles it is
            // "Profile3". After a deletion this name may already exist; CreateProfile reports
            // through sMsgError only a failure to write the files.
            string sProfileName = "Profile"+myProfile.ProfileMngr.Profiles.Count.ToString();
            // The new profile starts as whatever CreateProfile produces. Nothing from the current
            // profile's connections is copied.
            FDProfile newProfile = myFM.ProfileMngr.CreateProfile(sProfileName, out sMsgError);
            if (sMsgError != "")
            {
                await DisplayAlert("Error", "Error creating the new profile", "OK");
                return;
            }
            // Connections are closed only once the new profile exists, so after an error the form
            // keeps them and the old profile stays current.
            ClearConnections();
            myFM.LoadProfile(newProfile);
            InitForm();
        }

        private async void MenuClone_Clicked(object sender, EventArgs e)
        {
            if (!(await DisplayAlert("The current profile will close", "Do you want to clone the current profile?", "Yes", "No")))
            {
                return;
            }
            // Clone
            string sError="";
            // Passes the page's auto-connect value, not the saved one, so an unsaved toggle is
            // carried into the clone. A null result means failure, and sError then holds the
            // reason.
            FDProfile newProfile = myFM.ProfileMngr.CloneProfile(myProfile, myAutoconnect, out sError);
            if (newProfile==null)
            {
                await DisplayAlert("Error cloning this profile", sError, "OK");
                return;
            }
            // As for a new profile, the connections are kept when the clone fails.
            ClearConnections();
            myFM.LoadProfile(newProfile);
            InitForm();
        }

        private async void MenuDelete_Clicked(object sender, EventArgs e)
        {
            // At least one profile must remain, so the menu opens only when there are two or more.
            if (myFM.ProfileMngr.Profiles.Count < 2)
            {
                await DisplayAlert("Impossible to Delete", "This is the only profile", "Ok");
                return;
            }
            string action;
            string[] menuProfiles = new string[myFM.ProfileMngr.Profiles.Count];
            for (int i = 0; i < myFM.ProfileMngr.Profiles.Count; i++)
            {
                menuProfiles[i] = myFM.ProfileMngr.Profiles[i].ProfileName;
            }
            action = await DisplayActionSheet("Delete Profile", "Cancel", null, menuProfiles);
            if (action == "Cancel")
            {
                return;
            }
            int iSel = -1;
            for (int i = 0; i < menuProfiles.Length; i++)
            {
                if (action == menuProfiles[i])
                    iSel = i;
            }
            if (iSel > -1)
            {
                // The current profile is owned by the main page and has open connections, so it
                // cannot be deleted. The user must first switch to another profile.
                if (myFM.ProfileMngr.CurrentProfile == myFM.ProfileMngr.Profiles[iSel])
                {
                    await DisplayAlert("Impossible to Delete", "You can't delete the current profile", "Ok");
                    return;
                }
                if (!(await DisplayAlert("Are you sure?", "Do you want to delete " + menuProfiles[iSel] + "?", "Yes", "No")))
                {
                    return;
                }
                // Deletion affects only the manager. This page keeps showing the current profile,
                // which is unchanged.
                myFM.ProfileMngr.DeleteProfile(myFM.ProfileMngr.Profiles[iSel]);
            }
        }

        private async void btPlus_Click(object sender, EventArgs e)
        {
            if (!(await this.DisplayAlert("Are you sure?", "Do you want to add a new connection?", "Yes", "No")))
            {
                return;
            }
            // A null connection asks the editor for a new one. The result returns through the
            // "DataConfig" message, where the constructor opens it, adds it and rebuilds the
            // server list.
            FormConfigDataSource fFormDataSource = new FormConfigDataSource(null, myProfile);
            await Navigation.PushModalAsync(new NavigationPage(fFormDataSource));
        }

        private async void btMinus_Click(object sender, EventArgs e)
        {
            if (lvDataSource.SelectedItem == null)
            {
                await this.DisplayAlert("No selection", "Please, select a connection", "Ok");
                return;
            }
            DataConnection DC = (DataConnection)lvDataSource.SelectedItem;
            if (!(await this.DisplayAlert("Are you sure?", "Do you want to delete the connection " + DC.ConnectionName + "?", "Yes", "No")))
            {
                return;
            }
            DC.CloseConnection();
            // The connection is closed before it leaves the list, because nothing else holds it
            // once it is gone. The server list is then rebuilt in case it was a type-0 server
            // entry.
            myDataSources.Remove(DC);
            ListVelnonorServers();
        }

        private async void btEdit_Click(object sender, EventArgs e)
        {
            if (lvDataSource.SelectedItem == null)
            {
                await this.DisplayAlert("No selection", "Please, select a connection", "Ok");
                return;
            }
            // The selected object itself is passed in. The edited one returns through "DataConfig"
            // and replaces the row at the same index.
            FormConfigDataSource fFormDataSource = new FormConfigDataSource((DataConnection)lvDataSource.SelectedItem, myProfile);
            await Navigation.PushModalAsync(new NavigationPage(fFormDataSource));
        }

        private async void btStart_Click(object sender, EventArgs e)
        {
            if (lvDataSource.SelectedItem == null)
            {
                await this.DisplayAlert("No selection", "Please, select a connection", "Ok");
                return;
            }
            DataConnection DC = (DataConnection)lvDataSource.SelectedItem;
            // AutoRunning is set together with the status. Status 1 is what InitForm checks to
            // skip opening a connection again.
            DC.AutoRunning = true;
            DC.InitConnection();
            DC.ConnectionStatus = 1;
            int index = myDataSources.IndexOf(DC);
            // The same insert-then-remove step as in OnTimer, which redraws the row without moving
            // it.
            myDataSources.Insert(index, DC);
            myDataSources.RemoveAt(index + 1);
        }

        private async void btStop_Click(object sender, EventArgs e)
        {
            if (lvDataSource.SelectedItem == null)
            {
                await this.DisplayAlert("No selection", "Please, select a connection", "Ok");
                return;
            }
            DataConnection DC = (DataConnection)lvDataSource.SelectedItem;
            // Mirrors btStart_Click with status 0 and AutoRunning false. Connections with status 0
            // are opened again on the next InitForm.
            DC.AutoRunning = false;
            DC.CloseConnection();
            DC.ConnectionStatus = 0;
            int index = myDataSources.IndexOf(DC);
            myDataSources.Insert(index, DC);
            myDataSources.RemoveAt(index + 1);
        }
    }
}
