/*
 * Receives datagrams on a UDP port on a background thread and passes each one to DecodeData on the
 * main thread. It also tracks a connection status and forwards updates to the main page only while
 * that status is Running. InitConnection starts the receive thread, CloseConnection stops it and
 * closes both sockets, and a periodic caller of CheckIncomingData turns silence into No Data.
 * OpenWrite opens a second socket to the sender of the latest datagram, on the read port plus one,
 * and Send then uses it. Settings are read from and written to the attributes of an XML element,
 * and several methods are virtual so derived connection types can replace them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Xamarin.Forms;

namespace CylaZo {
    public class DataConnection {
        /// <summary>
        /// Starts as any address with port 0; every Receive overwrites it with the datagram's
        /// sender, and OpenWrite takes its address as the destination.
        /// </summary>
        private IPEndPoint myIPend;
        private UdpClient myReadUDP;
        private UdpClient myWriteUDP;
        private int myPort;
        private int myWritePort;
        private bool myAutoRunning;
        /// <summary>
        /// Number of CheckIncomingData calls without a datagram that are still tolerated; the
        /// default is 4.
        /// </summary>
        private int myTimeOut;
        /// <summary>
        /// The current receive thread; a ThreadUDP loop that finds it is no longer referenced here
        /// exits.
        /// </summary>
        private Thread myThread;
        private bool myRunning;
        private string myInData;
        private MainPage myMainForm;
        private int myKey;
        public List<double> InDoubles;
        public List<string> InNames;
        public List<string> InStrings;
        public string LastHost;
        public string LastName;
        public double LastDouble;
        public string LastString;
        private string myConnectionName;
        /// <summary>
        /// Uses '.' as the decimal separator and no group separator, so numbers format and parse
        /// the same whatever the device culture.
        /// </summary>
        readonly public System.Globalization.NumberFormatInfo NumberFormat;
        public int ConnectionStatus;
        private int myPrevConnectionStatus;
        public string Message;
        /// <summary>
        /// Counts CheckIncomingData calls since the last datagram; DecodeData resets it.
        /// </summary>
        private int myChkCount;
        private int mySourceType;
        private FDProfile myProfile;

        //----------------------------------------------
        public DataConnection(FDProfile profile, int key) {
            myIPend = new IPEndPoint(IPAddress.Any, 0);
            myReadUDP = null;
            myWriteUDP = null;
            myPort = 0;
            myWritePort = 0;
            myTimeOut = 4;
            myAutoRunning = true;
            mySourceType = 0;
            myInData = "";
            NumberFormat = new System.Globalization.NumberFormatInfo();
            NumberFormat.NumberDecimalSeparator = ".";
            NumberFormat.NumberGroupSeparator = "";
            myMainForm = profile.MainForm;
            myProfile = profile;
            myKey = key;
        }
        //----------------------------------------------
        public DataConnection(FDProfile profile, XmlElement srcElement) {
            myIPend = new IPEndPoint(IPAddress.Any, 0);
            myReadUDP = null;
            myWriteUDP = null;
            myPort = 0;
            myWritePort = 0;
            myInData = "";
            NumberFormat = new System.Globalization.NumberFormatInfo();
            NumberFormat.NumberDecimalSeparator = ".";
            NumberFormat.NumberGroupSeparator = "";
            myMainForm = profile.MainForm;
            myProfile = profile;
            myConnectionName = srcElement.Name;
            //
            mySourceType = 0;
            // A missing attribute reads as an empty string and keeps the default; a non-numeric
            // value makes Convert.ToInt32 throw out of the constructor.
            string strSrcType = srcElement.GetAttribute("SRCTYPE");
            if (strSrcType != "") {
                mySourceType = Convert.ToInt32(strSrcType);
            }
            //
            myKey = 0;
            string strKey = srcElement.GetAttribute("KEY");
            if (strKey != "") {
                myKey = Convert.ToInt32(strKey);
            }
            //
            myPort = 0;
            string strPort = srcElement.GetAttribute("PORT");
            if (strPort != "") {
                myPort = Convert.ToInt32(strPort);
            }
            myTimeOut = 4;
            string strTimeOut = srcElement.GetAttribute("TIMEOUT");
            if (strTimeOut != "") {
                myTimeOut = Convert.ToInt32(strTimeOut);
            }
            myAutoRunning = true;
            // Only the exact value "0" turns auto start off; any other or missing value leaves it
            // on, which matches the 1 or 0 that SaveToXml writes.
            if (srcElement.GetAttribute("AUTORUNNING") == "0") {
                myAutoRunning = false;
            }
        }
        public void InitConnection() {
            // Closing first stops any earlier thread and frees the port before the new thread
            // binds a read socket.
            CloseConnection();
            if (myAutoRunning == false) {
                ConnectionStatus = 0;   // 0: Stopped, 1: Running 2: No Data, 3: Not registered
                myPrevConnectionStatus = 0;
                return;
            }
            ConnectionStatus = 1;
            // Setting the previous status equal to the new one keeps StatusHasChanged from
            // reporting the restart itself.
            myPrevConnectionStatus = 1;
            myChkCount = 0;
            // myThread is assigned before Start, so the new thread passes its own identity check
            // in ThreadUDP while any older thread fails it and ends.
            myThread = new Thread(new ThreadStart(ThreadUDP));
            myRunning = true;
            try {
                myThread.Start();
            }
            catch { }
        }
        //----------------------------------------------
        public void Send(byte[] newFrame) {
            if (myWriteUDP != null) {
                try {
                    // A UdpClient created with a host and port sends to that endpoint, here the
                    // one OpenWrite chose.
                    myWriteUDP.Send(newFrame, newFrame.Length);
                }
                catch {
                    try {
                        if (myWriteUDP != null) {
                            myWriteUDP.Close();
                        }
                    }
                    catch { }
                    // After a failed send the socket is dropped, and later Send calls do nothing
                    // until OpenWrite creates a new one.
                    myWriteUDP = null;
                }
            }
        }
        //--------------------------------------
        public void OpenWrite() {
            // The read socket is created by the receive thread, so this does nothing until that
            // thread has run; an existing write socket is kept.
            if ((myReadUDP != null) && (myWriteUDP == null)) {
                try {
                    // Example: with read port 5000, replies go to port 5001 on the host that sent
                    // the latest datagram.
                    myWriteUDP = new UdpClient(myIPend.Address.ToString(), myPort + 1);
                    // GetNames is empty in this class and virtual, so only an override runs
                    // anything here; if it throws, the write socket stays open.
                    GetNames();
                }
                catch { }
            }
        }
        //--------------------------------------
        public void UpdateValues() {
            // The four Update methods forward to the main page only while the status is Running
            // (1), so Stopped, No Data and Not Registered connections leave the page untouched.
            if (ConnectionStatus == 1) {
                myMainForm.UpdatePageValues(this);
            }
        }
        //--------------------------------------
        public void UpdateNames() {
            if (ConnectionStatus == 1) {
                myMainForm.UpdatePageNames(this);
            }
        }
        //--------------------------------------
        public void UpdateVarValue(string LastName, double LastDouble, string LastString) {
            if (ConnectionStatus == 1) {
                myMainForm.UpdateVarValue(LastName, LastDouble, LastString);
            }
        }
        //--------------------------------------
        public void UpdateRecvShell(string LastString) {
            if (ConnectionStatus == 1) {
                myMainForm.UpdateRecvShell(LastString);
            }
        }
        //----------------------------------------------
        public virtual void DecodeData(byte[] recvData) {
            // Runs on the main thread, queued by ThreadUDP; clearing the counter restarts the
            // timeout window that CheckIncomingData measures. Not Registered (3) is kept and any
            // other status becomes Running.
            myChkCount = 0;
            if (ConnectionStatus != 3) {
                ConnectionStatus = 1;
            }
            // Bytes outside the ASCII range decode as '?'.
            myInData = System.Text.Encoding.ASCII.GetString(recvData);
        }
        //--------------------------------------
        public virtual bool CheckIncomingData() {
            if (ConnectionStatus == 0) {    //Stopped
                return true;
            }
            // Each call without a DecodeData in between adds one; with a timeout of 4, the fifth
            // such call sets No Data (2) and returns false.
            myChkCount++;
            if (myChkCount > myTimeOut) {
                ConnectionStatus = 2;
                // Clamping stops the counter from growing, so every later call again exceeds the
                // limit and returns false until data arrives.
                myChkCount = myTimeOut;
                return false;
            }
            else {
                // Within the limit, No Data goes back to Running, but Not Registered stays.
                if (ConnectionStatus != 3) {
                    ConnectionStatus = 1;
                }
            }
            return true;
        }
        //----------------------------------------------
        public virtual void SaveToXml(XmlElement pElement) {
            // Writes the same attributes the XML constructor reads; the connection name is the
            // element's own name and is not written here.
            pElement.SetAttribute("SRCTYPE", mySourceType.ToString());
            pElement.SetAttribute("KEY", myKey.ToString());
            pElement.SetAttribute("PORT", myPort.ToString());
            pElement.SetAttribute("TIMEOUT", myTimeOut.ToString());
            int runVal = 0;
            if (myAutoRunning) {
                runVal = 1;
            }
            pElement.SetAttribute("AUTORUNNING", runVal.ToString());
        }
        //--------------------------------------
        public virtual void CloseConnection() {
            // Clearing the flag ends ThreadUDP's loop; closing the read socket wakes a blocking
            // Receive, which then throws or returns.
            myRunning = false;
            try {
                if (myReadUDP != null) {
                    myReadUDP.Close();
                }
            }
            catch { }
            try {
                if (myWriteUDP != null) {
                    myWriteUDP.Close();
                }
            }
            catch { }
            // Nulling both lets OpenWrite and ThreadUDP create them again later.
            myReadUDP = null;
            myWriteUDP = null;
        }
        //--------------------------------------
        public virtual void GetNames() {
        }
        //======================================
        private void ThreadUDP() {
            // A thread that InitConnection has replaced ends too, even if myRunning is true again.
            while (myRunning && myThread == Thread.CurrentThread) {
                try {
                    if (myReadUDP != null) {
                        // Blocks until a datagram arrives and stores its sender in myIPend.
                        byte[] recvData = myReadUDP.Receive(ref myIPend);
                        // A socket closed by CloseConnection can return an empty datagram instead
                        // of throwing; it must not set a stopped connection back to Running.
                        if (!myRunning) continue;
                        // DecodeData is queued to the main thread, and this thread carries on
                        // receiving without waiting for it.
                        Device.BeginInvokeOnMainThread(() => {
                            DecodeData(recvData);
                        });
                        // An empty datagram is still passed on as data; the short pause keeps a
                        // stream of empty reads from spinning the loop.
                        if(recvData.Length == 0) {
                            Thread.Sleep(100);
                        }
                    }
                    else {
                        // The read socket is bound here on myPort; if binding fails, the catch
                        // below waits a second and the loop tries again.
                        myReadUDP = new UdpClient(myPort);
                    }
                } catch (Exception e) {
                    if(e is SocketException) {
                        // Socket error 10004 (interrupted: the socket was closed) leaves Message
                        // and status untouched; any other socket error marks No Data. Every error
                        // pauses one second. ErrorCode is the native code, 4 on Linux.
                        if(((SocketException)e).SocketErrorCode != SocketError.Interrupted) {
                            Message = e.Message;
                            ConnectionStatus = 2;   //No Data
                        }
                    }
                    Thread.Sleep(1000);
                }
            }
            // The socket now belongs to the thread that replaced this one.
            if (myThread != Thread.CurrentThread) return;
            // Only the thread still in charge closes and clears the socket it used.
            try {
                if (myReadUDP != null) {
                    myReadUDP.Close();
                }
            }
            catch { }
            myReadUDP = null;
        }
        //======================================
        public string DataString {
            get {
                return myInData;
            }
        }
        /// <summary>
        /// A new port takes effect when the read socket is next created, after InitConnection or
        /// CloseConnection has cleared it; OpenWrite also derives its target port from this value.
        /// </summary>
        public int Port {
            get {
                return myPort;
            }
            set {
                myPort = value;
            }
        }
        public string ConnectionName {
            get { return myConnectionName; }
            set {
                myConnectionName = value;
            }
        }
        public int WritePort {
            get {
                return myWritePort;
            }
            set {
                myWritePort = value;
            }
        }
        public bool AutoRunning {
            get {
                return myAutoRunning;
            }
            set {
                myAutoRunning = value;
            }
        }
        public int Key {
            get {
                return myKey;
            }
        }
        /// <summary>
        /// Any value outside 0 to 3 yields an empty string.
        /// </summary>
        public string Status {
            get {
                string retStr = "";
                if (ConnectionStatus == 0) {
                    retStr = "Stopped";
                } else if (ConnectionStatus == 1) {
                    retStr = "Running";
                } else if (ConnectionStatus == 2) {
                    retStr = "No Data";
                } else if (ConnectionStatus == 3) {
                    retStr = "Not Registered";
                }
                return retStr;
            }
        }
        public int ConnectionType {
            get {
                return mySourceType;
            }
            set {
                mySourceType = value;
            }
        }
        public bool StatusHasChanged {
            get {
                // Returns true once per change while recording the new status, and false while the
                // status stays the same.
                if (myPrevConnectionStatus != ConnectionStatus) {
                    myPrevConnectionStatus = ConnectionStatus;
                    return true;
                }
                return false;
            }
        }
        public FDProfile Profile {
            get {
                return myProfile;
            }
        }
    }
}
