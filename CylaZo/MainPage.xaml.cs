/*
 * Main screen of a monitoring app that shows one page of variables at a time and routes data,
 * navigation and configuration through it. The constructor builds the profile manager, loads the
 * current profile's pages from XML and opens its data connections. From then on, incoming data is
 * pushed to every page through the Update methods, and a 500 ms timer recolours the title bar from
 * the connection and alarm state. Menu handlers and MessagingCenter subscriptions from the config
 * forms add, edit and delete pages, then save the profile. myPages and MainLayout.Children are
 * kept in step, with the title label lbName always at layout index 0.
 */
using CylaZo.Forms;
using CylaZo.UserControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CylaZo
{  
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Pages in display order; page i sits at MainLayout.Children[i + 1] because lbName holds
        /// slot 0.
        /// </summary>
        private List<ucPage> myPages;
        private bool myLocked;
        /// <summary>
        /// Index of the visible page; navigation wraps it around both ends of myPages.
        /// </summary>
        private int myFrontPage;
        private string myLocalHost;

        /// <summary>
        /// Title text of the front page, saved so the title can switch back to it after an alarm
        /// expires.
        /// </summary>
        private string myStrPageName;
        /// <summary>
        /// Flips on each UpdatePageValues call, so the title alternates between plain and decorated
        /// text and appears to blink.
        /// </summary>
        private bool myBoolPageName;
        private string myAlarmText;
        /// <summary>
        /// Copy of the last non-empty alarm text, kept on screen until myAlarmCnt runs out.
        /// </summary>
        private string myOldAlarmText;
        /// <summary>
        /// Number of data updates left before the shown alarm is cleared; AlarmText sets it to 20.
        /// </summary>
        private int myAlarmCnt;

        /// <summary>
        /// OnTimer returns this flag, so setting it false stops the timer at its next tick.
        /// </summary>
        private bool myRunningTimer;
        private bool myDayView;

        private FDProfileMngr myProfileMngr;
        private FormConfigProfile myConfigProfile;
        private FormConfigPage myConfigPage;

        /// <summary>
        /// Copy of the toolbar items taken at start-up, so unlocking can put back the buttons that
        /// locking removed.
        /// </summary>
        private List<ToolbarItem> myMenuItems;



        /// <summary>
        /// Order matters here: the profile manager must exist before LoadProfile, and
        /// myConfigProfile must exist before InitConnection, because the non-autoconnect branch
        /// opens that form.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            DeviceDisplay.KeepScreenOn = true;     //Set to true to prevent standby

            myMenuItems = new List<ToolbarItem>();
            for (int i = 0; i < ToolbarItems.Count; i++)
            {
                myMenuItems.Add(ToolbarItems[i]);
            }

            // Host name of this device, exposed through LocalHost.
            myLocalHost = Dns.GetHostName();
            myPages = new List<ucPage>();
            myProfileMngr = new FDProfileMngr(this);

            LoadProfile(myProfileMngr.CurrentProfile);

            myConfigProfile = new FormConfigProfile(this);
            myConfigPage = new FormConfigPage();

            // Opens the data sources at once if the profile is set to auto-connect; otherwise the
            // connection settings form opens first.
            InitConnection(myProfileMngr.CurrentProfile.AutoConnect);


            //Subscribe to events Orientation
            MessagingCenter.Subscribe<FormConfigPage, string>(this, "Orientation", (sender, arg) =>
            {
                // Forwards the orientation string as a message sent from MainPage, using the
                // string itself as the message name and sending no payload.
                MessagingCenter.Send(this, arg);
            });


            //Subscribe to events Config Page
            MessagingCenter.Subscribe<FormConfigPage, Object[]>(this, "ConfigPage", (sender, args) =>
            {
                ucPage formPage = (ucPage)args[0];
                // args[0] is the page that was edited and args[1] is the action code: RET_MODIFY
                // new, RET_OK edited, RET_CANCEL delete. RET_MODIFY assumes the new page is last in
                // myPages, since menuNewPage_Click appends it.
                switch ((int)args[1])
                {
                    // Shows the newly added page, which is the last entry in myPages, and then
                    // saves the profile.
                    case FormConfigPage.RET_MODIFY: //is new
                        PageToFront(myPages.Count - 1);
                        myProfileMngr.CurrentProfile.SaveProfile();
                        break;
                    case FormConfigPage.RET_OK:
                        myProfileMngr.CurrentProfile.SaveProfile();
                        break;
                    case FormConfigPage.RET_CANCEL: //delete
                        // Removes the page from the screen and from the profile, but does not pick
                        // a new front page.
                        DelPage(formPage);
                        myProfileMngr.CurrentProfile.RemovePage(formPage);
                        break;
                }
            });


            //Subscribe to events Config Profile
            MessagingCenter.Subscribe<FormConfigProfile>(this, "ConfigProfile", (sender) =>
            {
                myProfileMngr.CurrentProfile.SaveProfile();       // Save Profile on disk
                // After the settings are saved, every connection is reopened and the timer
                // restarts.
                InitConnection(true);                
            });


            //Subscribe to events VolumeDown/void
            MessagingCenter.Subscribe<Application, String>(this, "VolumePressed", (sender, args) =>
            {
                // Volume Down goes to the previous page and Volume Up to the next; any other value
                // is treated as an unlock request.
                if (args == "Down")
                {
                    ChangePage(false);
                }
                else if (args == "Up")
                {
                    ChangePage(true);
                }
                else
                {
                    Unlock();
                }
            });
        }


        // Load a new profile
        public void LoadProfile (FDProfile profile)
        {
            // Resets lock, title and alarm state and goes back to day view before the new
            // profile's pages are built.
            myLocked = false;
            myFrontPage = 0;
            myStrPageName = "";
            myBoolPageName = false;
            myAlarmText = "";
            myOldAlarmText = "";
            myAlarmCnt = 0;
            myDayView = true;

            myProfileMngr.LoadProfile(profile);

            ClearPages();
            for (int i = 0; i < myProfileMngr.CurrentProfile.PageCount; i++)
            {
                // The TYPE attribute picks the page class through CreatePage; a TYPE that is not
                // numeric makes Convert.ToInt32 throw.
                System.Xml.XmlElement xmlNode = (System.Xml.XmlElement)myProfileMngr.CurrentProfile.GetPageXml(i);
                int iType = Convert.ToInt32(xmlNode.GetAttribute("TYPE"));
                ucPage newUC = CreatePage(iType, myProfileMngr.CurrentProfile.GetPageXml(i));
                // Pages start hidden; PageToFront, called from InitConnection or a menu action,
                // shows one of them.
                newUC.IsVisible = false;
                AddPage(newUC);
            }
        }



        //Init connection with host
        private void InitConnection (bool autoconnect)
        {
            // Existing connections are closed first, so calling this again reconnects cleanly.
            CloseConnections();

            myFrontPage = myProfileMngr.CurrentProfile.FrontPage;

            // One try covers the whole loop, so the first source that throws stops the rest from
            // being initialised; the alert is started but not awaited.
            try
            {
                for (int i = 0; i < myProfileMngr.CurrentProfile.DataSourceList.Count; i++)
                {
                    myProfileMngr.CurrentProfile.DataSourceList[i].InitConnection();
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "OK");
            }

            if (autoconnect)
            {
                // The stored lock state and front page are applied only when connecting, so a
                // locked profile comes back locked.
                Locked = myProfileMngr.CurrentProfile.Locked;
                PageToFront(myFrontPage);
                myRunningTimer = true;
                // Device.StartTimer repeats while OnTimer returns true, so the timer runs until
                // myRunningTimer is cleared.
                Device.StartTimer(new TimeSpan(0, 0, 0, 0, 500),  OnTimer); //500ms timer - start timer on connection initialization process
            }
            else
            {
                // Stops the timer at its next tick and opens the connection settings form as a
                // modal page.
                myRunningTimer = false;
                myConfigProfile.InitForm();
                Navigation.PushModalAsync(new NavigationPage(myConfigProfile));
            }
        }
       


        //New data received - update shell
        public void UpdateRecvShell(string LastString)
        {
            // Every page gets the text, not just the visible one. Received text is drawn in black,
            // sent text in red, as in UpdateSendShell below.
            for (int i = 0; i < myPages.Count; i++)
            {
                myPages[i].UpdateShell(LastString, Color.Black);
            }           
        }

        //Data sent - update shell
        public void UpdateSendShell(string sValue)
        {
            for (int i = 0; i < myPages.Count; i++)
            {
                myPages[i].UpdateShell(sValue, Color.Red);
            }
        }






        //New data received - update containers
        public void UpdatePageValues(DataConnection dataSource)
        {
            //Alarm
            if (myOldAlarmText != "")
            {
                // The alarm stays on screen for the remaining count of calls. For example, after
                // AlarmText sets the count to 20, the next 20 calls count it down to 0 and the
                // 21st call clears the alarm.
                if (myAlarmCnt > 0) //Timeout for show the alarm
                {
                    myAlarmCnt--;
                }
                else
                {
                    myOldAlarmText = "";
                }
            }

            //Page name
            if (myBoolPageName)
            {
                // On plain turns the title shows the alarm or page name unchanged; on decorated
                // turns it adds "! !" or "- -" around it, so alternating calls make it blink.
                if (myOldAlarmText != "")
                {
                    lbName.Text = myOldAlarmText;
                }
                else
                {
                    lbName.Text = myStrPageName;
                }
                myBoolPageName = false;
            }
            else
            {
                if (myOldAlarmText != "")
                {
                    lbName.Text = "! " + myOldAlarmText + " !";
                }
                else
                {
                    lbName.Text = "- " + myStrPageName + " -";
                }
                myBoolPageName = true;
            }
            
            //Current page
            for (int i = 0; i < myPages.Count; i++)
            {
                // Every page gets the values, visible or not, so hidden pages are current when
                // brought to front.
                myPages[i].UpdateValues(dataSource);
            }
        }

        //Names received - update containers
        public void UpdatePageNames(DataConnection dataSource)
        {
            for (int i = 0; i < myPages.Count; i++)
            {
                myPages[i].UpdateNames(dataSource);
            }
        }

        //Update variable with text
        public void UpdateVarValue (string LastName,double LastDouble, string LastString)
        {
            for (int i = 0; i < myPages.Count; i++)
            {
                myPages[i].UpdateVarValue(LastName, LastDouble, LastString);
            }
        }




        //Show specified page
        public void PageToFront(int iPage)
        {
            // Shows page iPage and hides all the others. If iPage is out of range, every page is
            // hidden, but myFrontPage still takes the value.
            for (int i = 0; i < myPages.Count; i++)
            {
                if (i == iPage)
                {
                    myPages[i].IsVisible = true;
                    // The title is built as "PageName (ProfileName)", for example "Engine (Boat)",
                    // and the same text is saved in myStrPageName.
                    lbName.Text = myPages[i].PageName + " (" + myProfileMngr.CurrentProfile.ProfileName + ")";
                    myStrPageName = lbName.Text;
                    // Only the visible page keeps its graphics; hidden pages release theirs.
                    myPages[i].InitGraphics();
                    // Broadcasts the page's orientation name so that orientation handling
                    // elsewhere can react.
                    MessagingCenter.Send(this, myPages[i].PageOrientation.ToString());
                }
                else
                {
                    myPages[i].IsVisible = false;
                    myPages[i].ReleaseGraphics();
                }
            }
            myFrontPage = iPage;

            try
            {
                // The profile's FrontPage is stored so it can be restored on reconnect; any
                // exception from the assignment is ignored.
                myProfileMngr.CurrentProfile.FrontPage = myFrontPage;
            }
            catch { }
        }







        // ------- METHODS FOR CREATE, DELETE AND UPDATE A PAGE -------
        // ------------------------------------------------------------

        //Add a new page to UC - Not refresh UI
        private void AddPage(ucPage newPage)
        {
            // Adds to the layout and to myPages together, keeping layout index = page index + 1.
            MainLayout.Children.Add(newPage);
            myPages.Add(newPage);
        }

        //Delete a page from UC - Not refresh UI
        private void DelPage(ucPage delPage)
        {
            // Pages that are not in myPages are ignored, so a repeated delete does nothing.
            if (myPages.IndexOf(delPage) > -1)
            {
                MainLayout.Children.Remove(delPage);
                myPages.Remove(delPage);
            }
        }

        //Clear Pages
        public void ClearPages()
        {
            // Removes pages from the end backwards, so each index stays valid, and leaves lbName
            // at index 0 in place.
            for (int i = myPages.Count - 1; i >= 0; i--)
            {
                MainLayout.Children.RemoveAt(i + 1);    //Include the lbName in the first position
                myPages.RemoveAt(i);
            }
        }

        //Close connections
        private void CloseConnections()
        {
            for (int i = 0; i < myProfileMngr.CurrentProfile.DataSourceList.Count; i++)
            {
                myProfileMngr.CurrentProfile.DataSourceList[i].CloseConnection();
            }
        }

        //Create var - Case is the UC type
        public ucVar CreateVar(int newType, System.Xml.XmlNode newXmlNode, ucPage newPage)
        {
            // NORMAL, both clock types and any unknown type all use ucVarValue. VarIntType keeps
            // the raw requested number even when the default case applies.
            ucVar newUC;
            switch ((VarType)newType)
            {
                case VarType.NORMAL:
                case VarType.CLOCK_UTC:
                case VarType.CLOCK_SEC:
                    newUC = new ucVarValue(newXmlNode, newPage);
                    break;
                case VarType.BAR_H:
                    newUC = new ucVarBarH(newXmlNode, newPage);
                    break;
                case VarType.BAR_V:
                    newUC = new ucVarBarV(newXmlNode, newPage);
                    break;
                case VarType.SELECT:
                    newUC = new ucVarSelect(newXmlNode, newPage);
                    break;
                case VarType.SET_VALUE:
                    newUC = new ucVarSet(newXmlNode, newPage);
                    break;
                case VarType.ALARM:
                    newUC = new ucVarAlarm(newXmlNode, newPage);
                    break;
                case VarType.ARTIFICIAL_HORIZON:
                    newUC = new ucVarArtificialHorizon(newXmlNode, newPage);
                    break;
                default:
                    newUC = new ucVarValue(newXmlNode, newPage);
                    break;
            }
            newUC.VarIntType = newType;
            return newUC;
        }

        //Create page - Case is the container type
        public ucPage CreatePage(int newType, System.Xml.XmlNode newXmlNode)
        {
            ucPage newUC;
            // 0 is grid, 1 is rows and 2 is columns; any other number falls back to grid. PageType
            // still keeps the raw number, so type 7 gives a grid page whose PageType is 7.
            switch (newType)
            {
                case 0:
                    newUC = new ucPageGrid(newXmlNode, this);
                    break;
                case 1:
                    newUC = new ucPageRows(newXmlNode, this);
                    break;
                case 2:
                    newUC = new ucPageColumns(newXmlNode, this);
                    break;
                default:
                    newUC = new ucPageGrid(newXmlNode, this);
                    break;
            }
            newUC.PageType = newType;
            return newUC;
        }

        //Update page - Not refresh UI
        public void UpdatePage(ucPage oldPage, ucPage newPage)
        {
            // Does nothing if oldPage is not in myPages.
            int index = myPages.IndexOf(oldPage);
            if (index > -1)
            {
                // The edited page takes the old one's place in myPages, the layout (after lbName)
                // and the profile, and stays in front with its new name. The "ConfigPage" message
                // that follows saves the profile.
                myPages[index] = newPage;
                MainLayout.Children[index + 1] = newPage;
                // Swaps the page's XML node in the profile document, so a later save writes the
                // edited page.
                oldPage.PageXml.ParentNode.ReplaceChild(newPage.PageXml, oldPage.PageXml);
                PageToFront(index);
            }
        }

        //Index of page name - Not refresh UI
        public int IndexOfPage(string newName)
        {
            // Returns the index of the first page with this exact name, or -1 if there is none;
            // setting i to Count ends the loop early.
            int iIdx = -1;
            for (int i = 0; i < myPages.Count; i++)
            {
                if (myPages[i].PageName == newName)
                {
                    iIdx = i;
                    i = myPages.Count;
                }
            }
            return iIdx;
        }

        //Name of page index - Not refresh UI
        public string NameOfPage(int index)
        {
            string sName = "";
            // An out-of-range index returns an empty name instead of throwing.
            if (index > -1 && index < myPages.Count)
            {
                sName = myPages[index].PageName;
            }
            return sName;
        }

        public int PagesCount()
        {
            return myPages.Count;
        }


        
        //Timer - check incoming data and update the title colors, keeps running while myRunningTimer is true
        private bool OnTimer()
        {                
            // True if any data source reports no incoming data on this tick.
            bool bNoData = false;

            //Check for data received
            for (int i = 0; i < myProfileMngr.CurrentProfile.DataSourceList.Count; i++)
            {
                if (!myProfileMngr.CurrentProfile.DataSourceList[i].CheckIncomingData())
                {
                    bNoData = true;
                }
            }



            //Alarm
            if (myOldAlarmText != "")
            {
                // Priority order: an active alarm turns the title orange, otherwise a missing data
                // source turns it red, otherwise it is navy.
                lbName.BackgroundColor = Color.Orange;
                lbName.TextColor = Color.Black;
            }
            else
            {
                lbName.TextColor = Color.White;

                //No alarm - Page title       
                if (bNoData)
                {
                    lbName.BackgroundColor = Color.Red;
                }
                else
                {
                    lbName.BackgroundColor = Color.Navy;
                }
            }


            return myRunningTimer;
        }








        // ---------------- METHODS FOR MENU - TO PAGE ----------------
        // ------------------------------------------------------------

        //Menu for select a page
        private async void MenuPages_Clicked(object sender, EventArgs e)
        {
            string[] menuPages = new string[myPages.Count];
            for (int i = 0; i < myPages.Count; i++)
            {
                menuPages[i] = myPages[i].PageName;
            }
            // The action sheet returns the chosen text, so it is matched back to an index by name.
            // With duplicate names the loop ends on the last match, and "Cancel" selects nothing
            // unless a page has that name.
            string sAnswer = await DisplayActionSheet("Go To Page", "Cancel", null, menuPages);

            int iChoosed = -1;
            for (int i = 0; i < menuPages.Length; i++)
            {
                if (sAnswer == menuPages[i]) iChoosed = i;
            }
            if (iChoosed > -1)
            {
                PageToFront(iChoosed);
            }
        }

        //Menu Config Pages
        private async void MenuConfig_Clicked(object sender, EventArgs e)
        {
            string[] menuConfig = new string[3];
            menuConfig[0] = "Edit this page";
            menuConfig[1] = "Add a new page";
            menuConfig[2] = "Delete this page";
            string sAnswer = await DisplayActionSheet("Manage pages", "Cancel", null, menuConfig);

            // Each choice calls a handler that is not awaited, so this method returns while that
            // handler's dialogs are still open.
            if (sAnswer == menuConfig[0])
            {
                menuConfigPages_Click();
            }

            if (sAnswer == menuConfig[1])
            {
                menuNewPage_Click();
            }

            if (sAnswer == menuConfig[2])
            {
                menuDeletePage_Click();
            }
        }

        //Menu for connections
        private void MenuSettings_Clicked(object sender, EventArgs e)
        {
            // Opens the connection settings form and stops the timer; saving that form sends
            // "ConfigProfile", which reconnects.
            InitConnection(false);
        }

        //Menu for select day/night view
        private void MenuNightView_Clicked(object sender, EventArgs e)
        {
            // The button text names the mode it will switch to, so it reads "Night View" while day
            // view is on.
            DayView = !myDayView;
            if (myDayView)
            {
                txtSwitchView.Text = "Night View";
            }
            else
            {
                txtSwitchView.Text = "Day View";
            }
        }

        //Menu for lock configuration
        private async void MenuLock_Clicked(object sender, EventArgs e)
        {
            string sMessage = "";
            // The unlock hint depends on the platform; on any other platform the alert is empty.
            if (Device.RuntimePlatform == "UWP") sMessage = "To unlock, double click on any variable"; //Windows
            if (Device.RuntimePlatform == "Android") sMessage = "To unlock, press the VOLUME DOWN button for more than 3 seconds"; //Android
            if (Device.RuntimePlatform == "iOS") sMessage = "To unlock, press twice the VOLUME UP or the VOLUME DOWN buttons"; //IOS
            await DisplayAlert("", sMessage, "Ok");
            Locked = true;
        }

        //Menu for append new page
        private async void menuNewPage_Click()
        {
            // New pages are always grid pages, named from the page count before adding; with 3
            // pages the new one is "Page3". It is appended last, which the RET_MODIFY handler
            // relies on.
            ucPage newPage = new ucPageGrid(myProfileMngr.CurrentProfile.NewPage("Page" + myProfileMngr.CurrentProfile.PageCount.ToString()), this);
            AddPage(newPage);

            myConfigPage.InitForm(newPage, true);
            await Navigation.PushModalAsync(new NavigationPage(myConfigPage));
        }

        //Menu for configure pages
        private async void menuConfigPages_Click()
        {
            // Opens the edit form for the visible page; the form answers with a "ConfigPage"
            // message.
            for (int i = 0; i < myPages.Count; i++)
            {
                if (myPages[i].IsVisible)
                {
                    myConfigPage.InitForm(myPages[i], false);
                    await Navigation.PushModalAsync(new NavigationPage(myConfigPage));
                }
            }
        }

        //Menu for delete current page
        private async void menuDeletePage_Click()
        {
            // Confirmation of removal of the current page
            if (myPages.Count == 1)
            {
                await DisplayAlert("Warning", "You can't delete this page", "ok");
                return;
            }

            bool result = await DisplayAlert("Warning", "Are you sure you want to delete this page?", "Yes", "No");
            if (!result)
            {
                return;
            }


            // Process for deleting the current page
            ucPage pageOld;
            int i;
            for (i = 0; i < myPages.Count; i++)
            {
                if (myPages[i].IsVisible)
                {
                    pageOld = myPages[i];
                    DelPage(pageOld);
                    myProfileMngr.CurrentProfile.RemovePage(pageOld);
                    // Setting i to Count ends the loop, and the loop increment then adds one.
                    // After a delete, i - 2 is therefore the last remaining page; for example,
                    // with 4 pages to start, 3 remain, i ends at 4, and page index 2 is shown.
                    i = myPages.Count;
                }
            }
            PageToFront(i - 2);
        }

        //Go to prev page with spring
        private void MenuPrev_Clicked(object sender, EventArgs e)
        {
            // Steps back one page, wrapping from the first page to the last.
            myFrontPage--;
            if (myFrontPage < 0)
            {
                myFrontPage = myPages.Count - 1;
            }
            PageToFront(myFrontPage);
        }
        //Go to next page with spring
        private void MenuNext_Clicked(object sender, EventArgs e)
        {
            // Steps forward one page, wrapping from the last page to the first.
            myFrontPage++;
            if (myFrontPage >= myPages.Count)
            {
                myFrontPage = 0;
            }
            PageToFront(myFrontPage);
        }
        //Go to next or previous page with spring
        public void ChangePage(Boolean next)
        {
            // Same wrap-around rule as the Prev and Next buttons, used for the volume keys.
            if (next)
            {
                myFrontPage++;
                if (myFrontPage >= myPages.Count)
                {
                    myFrontPage = 0;
                }
            }
            else
            {
                myFrontPage--;
                if (myFrontPage < 0)
                {
                    myFrontPage = myPages.Count - 1;
                }
            }           
            PageToFront(myFrontPage);
        }




        //Ask unlock
        public async void Unlock ()
        {
            // Asks only when locked; answering No leaves the screen locked.
            if (!Locked) return;

            bool result = await DisplayAlert("Warning", "Do you want to unlock?", "Yes", "No");
            if (!result)
            {
                return;
            }
            Locked = false;
        }







        // ------------------------- PROPERTIES -------------------------
        // --------------------------------------------------------------

        //Local Host
        public string LocalHost
        {
            get { return myLocalHost; }
        }

        //Lock
        public bool Locked
        {
            // Locking hides the navigation bar, the toolbar buttons and the title, and stores the
            // state in the profile.
            get { return (myLocked); }
            set
            {
                myLocked = value;

                NavigationPage.SetHasNavigationBar(this, !(myLocked));

                if (myLocked)
                {
                    //Remove graph menu buttons
                    for (int i = ToolbarItems.Count - 1; i >= 0; i--)
                    {
                        ToolbarItems.RemoveAt(i);
                    }
                }
                else
                {
                    //Add graph menu buttons
                    if (ToolbarItems.Count > 0)
                    {
                        return;
                    }
                    for (int i = 0; i < myMenuItems.Count; i++)
                    {
                        ToolbarItems.Add(myMenuItems[i]);
                    }
                }

                lbName.IsVisible = !myLocked;
                myProfileMngr.CurrentProfile.Locked = myLocked;
            }
        }

        //Profile manager
        public FDProfileMngr ProfileMngr
        {
            get { return (myProfileMngr); }
        }

        //Alarm text
        public string AlarmText
        {
            get { return (myAlarmText); }
            set
            {
                myAlarmText = value;
                // A non-empty alarm restarts the 20-update countdown and, when locked, shows the
                // title so the alarm can be seen. An empty value hides the title again while
                // locked but leaves the countdown running.
                if (myAlarmText != "")
                {
                    if (myLocked)
                    {
                        lbName.IsVisible = true;
                    }

                    myOldAlarmText = myAlarmText;
                    myAlarmCnt = 20;
                }
                else
                {
                    if (myLocked)
                    {
                        lbName.IsVisible = false;
                    }
                }
            }
        }

        //Day/night view
        public bool DayView
        {
            get { return (myDayView); }
            set
            {
                // The new mode is pushed to every page, not just the visible one.
                myDayView = value;
                for (int i = 0; i < myPages.Count; i++)
                {
                    myPages[i].DayView = myDayView;
                }
            }
        }
    }
}
