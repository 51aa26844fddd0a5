/*
 * Edits the listening port of a UDP data connection in a configuration panel. Init keeps the
 * connection's port and status only when it is a UdpExpedition. The apply handler checks a new
 * port and restarts the connection on it. SaveValues reports whether the typed port differs,
 * RevertValues restores the kept port, and OnTimer shows the latest received data text.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucDataConfigExpeditionUdp : ucDataConfig
    {
        UdpExpedition myDataSource;
        int myOldPort;
        int myOldStatus;

        public ucDataConfigExpeditionUdp(Page DisplayPage) : base(DisplayPage)
        {
            InitializeComponent();
            myDataSource = null;
        }

        public override void Init(DataConnection dataSource)
        {
            base.Init(dataSource);
            // Only an exact UdpExpedition passes; a subclass is rejected, and the previous fields
            // are left as they were.
            if (dataSource.GetType() != typeof(UdpExpedition))
                return;
            myDataSource = (UdpExpedition)dataSource;
            myOldPort = myDataSource.Port;
            myOldStatus = myDataSource.ConnectionStatus;
            txtPort.Text = myOldPort.ToString();

        }

        public override void OnTimer()
        {
            base.OnTimer();

            lblUdpIn.Text = myDataSource.DataString;
        }

        public override bool SaveValues()
        {
            // The result is true if the base reports a change or the text differs from the applied
            // port, for example port 5000 with text "5001".
            return (base.SaveValues() | myDataSource.Port.ToString() != txtPort.Text);
        }

        public override void RevertValues()
        {
            base.RevertValues();
            // Restores the port captured in Init, not the last applied one. A port applied with
            // Search is undone on the connection too: it listens on the old port again, or is
            // closed if it was not running.
            if (myDataSource.Port != myOldPort)
            {
                myDataSource.Port = myOldPort;
                if (myOldStatus == 0) myDataSource.CloseConnection(); else myDataSource.InitConnection();
            }
        }

        void btApply_Click(System.Object sender, System.EventArgs e)
        {
            int port;
            // Text that is not numeric leaves port at 0, which then fails the range check.
            int.TryParse(txtPort.Text, out port);

            // Check values
            if (port < 1024 || port > 65535)
            {
                if (DisplayPage != null)
                    DisplayPage.DisplayAlert("Udp Port error", "Please enter a valid UDP port number between 1024 and 65535", "OK");
                txtPort.Text = myDataSource.Port.ToString();
                return;
            }
            // A port used by another connection in the same profile is refused; the connection
            // itself is skipped, so applying its own port again passes.
            for (int i = 0; i < myDataSource.Profile.DataSourceList.Count; i++)
            {
                if (myDataSource.Profile.DataSourceList[i].Port == port && myDataSource.Profile.DataSourceList[i] != myDataSource)
                {
                    if (DisplayPage != null)
                        DisplayPage.DisplayAlert("Udp Port error", "This port is already in use", "OK");
                    txtPort.Text = myDataSource.Port.ToString();
                    return;
                }
            }

            // The text is rewritten in parsed form, so "+2000" becomes "2000".
            txtPort.Text = port.ToString();
            myDataSource.Port = port;
            myDataSource.InitConnection();
        }

        void btTitles_Click(System.Object sender, System.EventArgs e)
        {
            myDataSource.UpdateNames();
        }
    }
}
