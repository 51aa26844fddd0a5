/*
 * Base view for editing a data connection. Init stores the connection and its name, OnTimer sends
 * a "DataConfig" message whenever the connection status differs from the last one seen, and
 * RevertValues restores the name captured in Init. Init must run before OnTimer or RevertValues,
 * since both use the connection it stores.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucDataConfig : ContentView
    {
        string myOldName;
        int myOldConnectionStatus;
        DataConnection myDataSource;
        Page myDisplayPage;

        public ucDataConfig(Page displayPage)
        {
            InitializeComponent();
            myDisplayPage = displayPage;
        }
        
        public virtual void Init(DataConnection dataSource)
        {
            myDataSource = dataSource;
            myOldName = myDataSource.ConnectionName;
            // Starting from 0 means the first nonzero status seen by OnTimer sends a message.
            myOldConnectionStatus = 0;
        }

        public virtual void OnTimer()
        {
            if (myOldConnectionStatus != myDataSource.ConnectionStatus)
            {
                myOldConnectionStatus = myDataSource.ConnectionStatus;
                MessagingCenter.Send(this, "DataConfig", myDataSource);
            }
        }

        public virtual bool SaveValues()
        {
            // The base class saves nothing and reports false.
            return false;
        }
        
        public virtual void RevertValues()
        {
            myDataSource.ConnectionName = myOldName;
        }

        public Page DisplayPage
        {
            get
            {
                return myDisplayPage;
            }
        }
    }




}
