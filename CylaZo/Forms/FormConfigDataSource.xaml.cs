using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
//
namespace CylaZo.Forms
{
  /// <summary>
  /// Page to add or edit a data connection of the profile.
  /// </summary>
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class FormConfigDataSource : ContentPage
  {
    private DataConnection myDataConnection;
    private UserControls.ucDataConfig myDataConfig;
    private FDProfile myProfile;
    private string myConnectionName;
    private bool myAutoRunning;
    private bool myRunningTimer;
    //
    public FormConfigDataSource(DataConnection connection, FDProfile profile)
    {
      InitializeComponent();
      //
      // Get the currently selected connection
      myDataConnection = connection;
      myDataConfig = null;
      myProfile = profile;
      //
      // First populate list of data sources we can handle
      cmbType.Items.Clear();
      for (int i = 0; i < Enum.GetNames(typeof(CylaZo.SourceType)).Length; i++)
        cmbType.Items.Add(Enum.GetNames(typeof(CylaZo.SourceType))[i]);
      //
      // Edit an existing connection, or create a new one
      if (myDataConnection != null)
      {
        myConnectionName = myDataConnection.ConnectionName;
        myAutoRunning = myDataConnection.AutoRunning;
        // ConnectionType is used directly as the picker index, so it must follow the order of the
        // SourceType names.
        cmbType.SelectedIndex = myDataConnection.ConnectionType;
      } else
      {
        // The suffix is the current list count, e.g. three connections give "NewConnection3"; this
        // can match an existing name, which the OK check then rejects.
        myConnectionName = "NewConnection" + myProfile.DataSourceList.Count.ToString();
        myAutoRunning = true;
        // A new connection is created with type 0 and port 50005 before the type is picked; the
        // uniqueness checks on OK still test this port against the other connections.
        myDataConnection = myProfile.CreateDataSource(0, 50005, myConnectionName);
        cmbType.SelectedIndex = 0;
      }
      //
      txtConnection.Text = myConnectionName;
      chkAuto.IsToggled = myAutoRunning;
      //
      // Start a timer in case the object needs to run it
      myRunningTimer = true;
      Device.StartTimer(new TimeSpan(0, 0, 0, 0, 500), OnTimer);
    }
    //
    /// <summary>
    /// Being the wrapper class, this timer is onlyu for receiving the notification
    /// from the derived object subclass.
    /// </summary>
    private bool OnTimer()
    {
      if (myDataConfig != null)
        myDataConfig.OnTimer();
      // The 500 ms timer runs until OK or Cancel closes the page.
      return myRunningTimer;
    }
    //
    /// <summary>
    /// Press OK to continue, store any settings back into the data source to save
    /// in the profile on disk at the main form Exit time</summary>
    private async void menuOK_Click(object sender, EventArgs e)
    {
      if (txtConnection.Text == "")
      {
        // Must enter a connection name
        await DisplayAlert("Can't continue", "Please, enter a name for this connection", "OK");
        return;
      }
      //
      for (int i = 0; i < myProfile.DataSourceList.Count; i++)
      {
        // The connection name must be unique
        if ((myProfile.DataSourceList[i].ConnectionName == myConnectionName) &&
             (myProfile.DataSourceList[i] != myDataConnection))
        {
          // The connection being edited is skipped by reference, so it may keep its own name.
          await DisplayAlert("Can't continue", "A connection with this name already exists", "OK");
          return;
        }
      }
      for (int i = 0; i < myProfile.DataSourceList.Count; i++)
      {
        // The port must not be used by another connection
        if ((myProfile.DataSourceList[i].Port == myDataConnection.Port) &&
            (myProfile.DataSourceList[i] != myDataConnection))
        {
          // The port check runs after the name check, so a clash of both reports only the name.
          await DisplayAlert("Can't continue", "A connection is already using this port", "OK");
          return;
        }
      }
      //
      // Everyof the field tests out, do save the settings
      myDataConnection.ConnectionName = myConnectionName;
      myDataConnection.AutoRunning = myAutoRunning;
      if (myAutoRunning)
      {
        myDataConnection.InitConnection();
        myDataConnection.ConnectionStatus = 1;
      }
      else
      {
        myDataConnection.CloseConnection();
        myDataConnection.ConnectionStatus = 0;
      }
      //
      // Copy the settings back to the parameter
      myDataConfig.SaveValues();
      //
      // Return these settings to the Main Form
      Xamarin.Forms.MessagingCenter.Send<FormConfigDataSource, DataConnection>
        (this, "DataConfig", myDataConnection);
      // Listeners on "DataConfig" receive the connection before the page closes.
      myRunningTimer = false;
      await Navigation.PopModalAsync();
    }
    //
    /// <summary>
    /// User presses CANCEL, any changes should revert back to the original
    /// settings as it was obtained from the profile from prior configs.
    /// </summary>
    private async void menuCANCEL_Click(object sender, EventArgs e)
    {
      myDataConfig.RevertValues();
      //
      // Just exit from modal page
      myRunningTimer = false;
      await Navigation.PopModalAsync();
    }
    //
    /// <summary>
    /// User changes the selection from the dropdown list, the selection
    /// decides which settings view is shown for the connection.
    /// </summary>
    private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
    {
      stackDetails.Children.Clear();
      myDataConfig = null;
      if (myDataConnection == null)
        return;
      //
      int port = myDataConnection.Port;
      string name = myDataConnection.ConnectionName;
      //
      // Read the type from the combobox to figure out what the settings
      // should display
      switch (cmbType.SelectedItem as String)
      {
        case "FARO_DISPLAY":
          // SelectedIndex assignments in the constructor raise this handler, so the settings view
          // is built before the page shows; a type name with no case here leaves myDataConfig null
          // and Init throws.
          myDataConfig = new UserControls.ucDataConfigFaroUdp(this);
          // A connection made for another type is replaced again by one of this type
          if (!(myDataConnection is UdpVelnonorDisplay))
            myDataConnection = myProfile.CreateDataSource(0, port, name);
          break;
        //
        case "EXPEDITION":
          myDataConfig = new UserControls.ucDataConfigExpeditionUdp(this);
          //
          // Changing the type of data also changes what type of
          // data class to use; an Expedition connection is edited as itself
          if (!(myDataConnection is UdpExpedition))
            myDataConnection = myProfile.CreateDataSource(1, port, name);
          //
          break;
      }
      //
      // Initialize the settings in view, inforce validity check later
      myDataConfig.Init(myDataConnection);
      stackDetails.Children.Add(myDataConfig);
    }
    //
    /// <summary>
    /// User changes the toggle button to auto running.
    /// </summary>
    private void ToggleAutoRunning(object sender, ToggledEventArgs e)
    {
      // Reads the switch directly rather than the event value.
      myAutoRunning = false;
      if (chkAuto.IsToggled)
        myAutoRunning = true;
    }
    //
    /// <summary>
    /// Keep the connection name in step with the text entry.
    /// </summary>
    private void ConnectionNameChanged(object sender, TextChangedEventArgs e)
    {
      myConnectionName = txtConnection.Text;
    }
  }
}
