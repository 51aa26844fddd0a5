using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucDataConfigFaroUdp : ucDataConfig
    {
        //*****************************************************************************
        // Instance variables
        //*****************************************************************************
        //
        private UdpVelnonorDisplay myDataSource;
        private int myOldPort;
        private int myOldStatus;
        private string myOldRemoteHost;
        //
        public IList<string> myListHost { get; private set; }

        // The class constructor. Always call the base class constructor for controls
        public ucDataConfigFaroUdp(Page DisplayPage)
            : base(DisplayPage)
        {
            //
            // InitializeComponent must be called before doing anything else
            InitializeComponent();
            //
            myDataSource = null;
        }

        // Initiallize the control with specific data, gets called whenever the config dialog gets shown
        public override void Init(DataConnection dataSource)
        {
            // Call the base class to save the data source
            base.Init(dataSource);

            // Other connection types leave myDataSource unset, and myListHost too on a first Init.
            if (dataSource.GetType() != typeof(UdpVelnonorDisplay))
                return;

            // Save the datasource as a local variable
            myDataSource = (UdpVelnonorDisplay)dataSource;

            // And save everything we might want to set back to...
            myOldPort = myDataSource.Port;
            myOldStatus = myDataSource.ConnectionStatus;
            myOldRemoteHost = myDataSource.RemoteHost;

            // Init the UI
            txtPort.Text = myOldPort.ToString();
            txtHost.Text = myDataSource.RemoteHost;

            // Mandatory
            myListHost = new List<string>();
        }


        // Called by the timer, should be used to update the UI
        public override void OnTimer()
        {
            base.OnTimer();

            // Set up the UDP test input display
            lblUdpIn.Text = myDataSource.DataString;
            //
            // If we're not connected, or if we are in initialize mode, stop now.
            if (myDataSource.ConnectionStatus != (int)PDALib.InitSearchStatus.CONNECTED)
            {
                // While not connected the list is emptied each tick, so a host picked earlier
                // disappears from the list until the search connects again.
                myListHost.Clear();
                lvHost.ItemsSource = myListHost;
                return;
            }

            // Refresh the display host list if applicable.
            if (myListHost.Count != myDataSource.AllDevices.Count)
            {
                // The rebuild only runs when the counts differ; a list that changes members but
                // keeps its size is not refreshed.
                myListHost.Clear();
                // ItemsSource is set to null and back because a plain List raises no change
                // events, so the ListView would not redraw otherwise.
                lvHost.ItemsSource = null;
                for (int i = 0; i < myDataSource.AllDevices.Count; i++)
                {
                    myListHost.Add(myDataSource.AllDevices[i]);
                }
                lvHost.ItemsSource = myListHost;
            }
            //
            lblHost.Text = "";
            if (myDataSource.AllDevices.Count == 0)
            {
                // With no devices the label reads "No Hosts found on Port 5000" for port 5000.
                lblHost.Text = "No ";
            }
            lblHost.Text += "Hosts found on Port " + txtPort.Text;

        }

        // This method is called from the parent dialog if the user clicks OK. Return true to close the config dialog,
        // otherwise it will stay open.
        public override bool SaveValues()
        {
            // Figure out if we have any changes before we save them
            bool MadeChanges = (base.SaveValues() ||
                                (myDataSource.Port.ToString() != txtPort.Text) ||
                                (myDataSource.RemoteHost != txtHost.Text));

            // With exactly one host found and the host box changed from the saved host, that
            // single host is taken instead of the typed text.
            if (myListHost.Count == 1)
            {
                if (txtHost.Text != myDataSource.RemoteHost)
                {
                    txtHost.Text = myListHost[0];
                }
            }

            //Now save the values back...
            myDataSource.RemoteHost = txtHost.Text;

            // The port is not written here; it is applied only through the Search button.
            return MadeChanges;
        }

        // This method is called from the parent dialog if the user cancels. It's meant to set back any changed
        // value in case it has been done live
        public override void RevertValues()
        {
            base.RevertValues();

            // Port and host go back to the values captured in Init, undoing a Search that changed
            // the port: the connection listens on the old port again, or is closed if it was not
            // running.
            if (myDataSource.Port != myOldPort)
            {
                myDataSource.Port = myOldPort;
                if (myOldStatus == 0) myDataSource.CloseConnection(); else myDataSource.InitConnection();
            }
            myDataSource.RemoteHost = myOldRemoteHost;
        }

        private void txtHost_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void lvHost_SelectedIndexChanged(object sender, ItemTappedEventArgs e)
        {
            // SelectedItem is taken as the tapped host string; an empty entry leaves the host box
            // unchanged.
            if (lvHost.SelectedItem.ToString() != "")
            {
                txtHost.Text = lvHost.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Applies the entered port, then restarts discovery: the old host list and chosen host are
        /// dropped so only hosts on the new port get listed.
        /// </summary>
        private void btApply_Click(object sender, EventArgs e)
        {
            int port;

            // Get the entered port & verify it's valid.
            int.TryParse(txtPort.Text, out port);
            // TryParse leaves port at 0 on bad text, so empty or non-numeric input falls into this
            // range check and is rejected with the rest.
            if ((port < 1024) || (port > 65535))
            {
                if (DisplayPage!=null)
                    DisplayPage.DisplayAlert("Udp Port error", "Please enter a valid UDP port number between 1024 and 65535", "OK");
                txtPort.Text = myDataSource.Port.ToString();
                return;
            }

            // If this UDP source is already being used by a different datasource, we can't do it.
            // This should never happen when using the lovely GUI to set stuff up, but when there's user abilty to
            // set ports, we need to check.
            foreach (DataConnection myDS in myDataSource.Profile.DataSourceList)
            {
                // The port must be unique within the profile; comparing against every source
                // except this one means reapplying the current port is allowed.
                if ((myDS.Port == port) && (myDS != myDataSource))
                {
                    if (DisplayPage != null)
                        DisplayPage.DisplayAlert("Udp Port error", "This port is already in use", "OK");
                    txtPort.Text = myDataSource.Port.ToString();
                    return;
                }
            }

            // Writes the parsed value back, so input like "05000" shows as "5000".
            txtPort.Text = port.ToString();
            myDataSource.Port = port;
            // Cleared before InitConnection so OnTimer sees a count mismatch and rebuilds the list
            // from fresh search results.
            myDataSource.PDAComm.AllDevices.Clear();
            txtHost.Text = "";
            myDataSource.InitConnection();
        }

        private void btTitles_Click(object sender, EventArgs e)
        {
            byte[] myTitlesCode = myDataSource.PDAComm.CodeFrame(PDALib.FrameType.FRGSN, "", "", "");
            myDataSource.Send(myTitlesCode);
        }
    }
}
