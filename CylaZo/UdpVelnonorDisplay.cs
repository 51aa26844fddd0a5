/*
 * Keeps a client link to a server through a single PDACommunication object that both encodes
 * outgoing frames and decodes incoming bytes. DecodeData feeds each received byte to the decoder,
 * and every completed frame is dispatched to name and value updates, acknowledgement state or
 * storage of a text message. CheckIncomingData is polled repeatedly and sends a pre-encoded check
 * frame on every eleventh call; it reports no data while the server has refused this station. A
 * received message stays in three fields until CheckIncomingMsg hands it out, and the server host
 * is saved and restored through the REMOTEHOST XML attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Xamarin.Forms;
using Xamarin.Essentials;

using PDALib;

namespace CylaZo
{
    /// <summary>
    /// Data connection to a Velnonor server: decodes the byte stream frame by frame and keeps the
    /// newest incoming text message until CheckIncomingMsg collects it.
    /// </summary>
    public class UdpVelnonorDisplay : DataConnection
    {
        /// <summary>
        /// Every frame sent or received passes through this object, and RemoteHost reads and writes
        /// its ReadDevice.
        /// </summary>
        PDACommunication myPDAComm;
        /// <summary>
        /// Encoded once at construction with the local host name and resent by CheckIncomingData;
        /// it is not rebuilt if the local host changes later.
        /// </summary>
        byte[] myChkSend;

        /// <summary>
        /// Counts CheckIncomingData calls between check frames; after each call it holds a value
        /// from 0 to 10.
        /// </summary>
        int myCheckRegCount;
        /// <summary>
        /// An empty type means no message is waiting, which is the test CheckIncomingMsg makes.
        /// </summary>
        string myVelnonorMsgType;
        string myVelnonorMsgContent;
        /// <summary>
        /// Host the pending message is addressed to, empty when none was given; set by
        /// UpdateIncomingMsg and left unchanged when the message is collected.
        /// </summary>
        string myVelnonorMsgDestination;


        public UdpVelnonorDisplay(FDProfile profile, int key) : base(profile, key)
        {            
            myPDAComm = new PDACommunication(DeviceType.CLIENT);
            // Gives the base class the same decimal and group separators the decoder uses.
            NumberFormat.NumberDecimalSeparator = myPDAComm.NumberFormat.NumberDecimalSeparator;
            NumberFormat.NumberGroupSeparator = myPDAComm.NumberFormat.NumberGroupSeparator;
            myChkSend = myPDAComm.CodeFrame(FrameType.FRCHK, profile.MainForm.LocalHost);
            // The base class input collections are assigned from the decoder's.
            InDoubles = myPDAComm.InDoubles;
            InNames = myPDAComm.InNames;
            InStrings = myPDAComm.InStrings;
            myVelnonorMsgContent = "";
            myVelnonorMsgType = "";
            myVelnonorMsgDestination = "";
            myCheckRegCount = 0;
        }

        public UdpVelnonorDisplay(FDProfile profile, XmlElement srcElement) : base(profile, srcElement)
        {
            myPDAComm = new PDACommunication(DeviceType.CLIENT);
            NumberFormat.NumberDecimalSeparator = myPDAComm.NumberFormat.NumberDecimalSeparator;
            NumberFormat.NumberGroupSeparator = myPDAComm.NumberFormat.NumberGroupSeparator;
            myChkSend = myPDAComm.CodeFrame(FrameType.FRCHK, profile.MainForm.LocalHost);
            InDoubles = myPDAComm.InDoubles;
            InNames = myPDAComm.InNames;
            InStrings = myPDAComm.InStrings;
            myVelnonorMsgContent = "";
            myVelnonorMsgType = "";
            myVelnonorMsgDestination = "";
            myCheckRegCount = 0;
            // Restores the server written by SaveToXml; a missing attribute gives an empty string.
            RemoteHost = srcElement.GetAttribute("REMOTEHOST");
        }

        /// <summary>
        /// Not stored in this class: reads and writes go straight to the decoder's ReadDevice.
        /// </summary>
        public string RemoteHost
        {
            get
            {
                return myPDAComm.ReadDevice;
            }
            set
            {
                myPDAComm.ReadDevice = value;
            }
        }

        public List<string> AllDevices
        {
            get
            {
                return myPDAComm.AllDevices;
            }
        }


        public PDACommunication PDAComm { get { return myPDAComm; } }

        public override void DecodeData(byte[] recvData)
        {
            FrameType recvFrame;
            // The base class sees the buffer first; OpenWrite is then called only for a non-empty
            // buffer.
            base.DecodeData(recvData);
            if (recvData.Length > 0)
            {
                OpenWrite();
            }

            // Each byte is fed separately and the decoder's return value picks a handler, so
            // several frames in one buffer are each dispatched as they complete.
            for (int i = 0; i < recvData.Length; i++)
            {
                recvFrame = myPDAComm.AddToDecode(recvData[i]);
                // A failure in any handler is swallowed, so the rest of the buffer is still
                // decoded.
                try
                {
                    switch (recvFrame)
                    {
                        case FrameType.FRLSN:
                            UpdateNames();
                            break;

                        case FrameType.FRLSV:
                            UpdateValues();
                            break;

                        case FrameType.FRRVA:
                            UpdateVarValue(myPDAComm.LastName, myPDAComm.LastDouble, myPDAComm.LastString);
                            break;

                        // Handled the same way as FRRVA: the decoder's last name, number and
                        // string update one variable.
                        case FrameType.FRRST:
                            UpdateVarValue(myPDAComm.LastName, myPDAComm.LastDouble, myPDAComm.LastString);
                            break;

                        case FrameType.FRRCM:
                            UpdateRecvShell(myPDAComm.LastString);
                            break;

                        case FrameType.FRACK:
                            // Acknownledge
                            UpdateACK(false);
                            break;

                        case FrameType.FRFCK:
                            // Faroview acknownledge
                            UpdateACK(true);
                            break;

                        // Both refusals set ConnectionStatus to 3 with the shown text, so
                        // CheckIncomingData reports no data until an acknowledgement sets the
                        // status back to 1.
                        case FrameType.FRNCK:
                            // Not acknowledged
                            UpdateNACK("You have reached the maximum number of devices connected");
                            break;

                        case FrameType.FRNRG:
                            // Not registered
                            UpdateNACK("Unregistered!");
                            break;

                        // The name field carries the message type, optionally followed by "##" and
                        // a destination host.
                        case FrameType.FRMSG:
                            // Process incoming messages
                            UpdateIncomingMsg(myPDAComm.LastName, myPDAComm.LastString);
                            break;

                        case FrameType.FRRTB:
                            // Not in use
                            break;

                        default:
                            break;
                    }
                }
                catch
                {
                    //Ignore
                }
            }
        }

        public override bool CheckIncomingData()
        {
            bool recvFlag = base.CheckIncomingData();

            //Register through checking connection status
            myCheckRegCount += 1;
            // Trace: calls 1 to 10 send nothing; on the 11th call the counter reaches 11, is reset
            // to 0 and the check frame goes out. It is sent even while refused, so registration
            // keeps being retried.
            if (myCheckRegCount > 10)
            {
                myCheckRegCount = 0;
                Send(myChkSend);
            }

            // The base result is discarded here, but the check frame above has already been sent.
            if (ConnectionStatus == 3)
            {
                // Velnonor Server denies this workstation to send or receive data
                return false;
            }

            return recvFlag;
        }

        public override void GetNames()
        {
            // Requests the name list with empty fields; any reply comes back through DecodeData.
            byte[] mySendData = PDAComm.CodeFrame(FrameType.FRGSN, "", "", "");
            Send(mySendData);
        }

        /// <summary>
        /// Returns the waiting content and sets msgType and velnonorServer when a type is pending
        /// and the destination is this host or empty, then clears type and content so the next call
        /// returns "". A message for another host stays in place and is returned by no call until a
        /// new one replaces it. Because content may be empty, callers test msgType rather than the
        /// return value.
        /// </summary>
        public string CheckIncomingMsg(out string velnonorServer, out string msgType)
        {
            string msgContent = "";
            msgType = "";
            velnonorServer = "";
            if (myVelnonorMsgType != "")
            {
                if (myVelnonorMsgDestination == Profile.MainForm.LocalHost || myVelnonorMsgDestination == "")
                {
                    msgType = myVelnonorMsgType;
                    msgContent = myVelnonorMsgContent;
                    velnonorServer = RemoteHost;

                    myVelnonorMsgType = "";
                    myVelnonorMsgContent = "";
                }
            }
            return msgContent;
        }

        private void UpdateIncomingMsg(string msgType, string msgContent)
        {
            myVelnonorMsgDestination = "";
            // Example: "ALERT##PDA1" gives iPos 5, type "ALERT" and destination "PDA1"; with "##"
            // at position 0 nothing is split, so the whole string is the type and there is no
            // destination.
            int iPos = msgType.IndexOf("##");
            if (iPos > 0)
            {
                myVelnonorMsgDestination = msgType.Substring(iPos + 2);
                msgType = msgType.Substring(0, iPos);
            }
            // A new message overwrites any that has not yet been collected.
            myVelnonorMsgType = msgType;
            myVelnonorMsgContent = msgContent;
        }

        public override void CloseConnection()
        {
            base.CloseConnection();
        }

        public override void SaveToXml(XmlElement pElement)
        {
            base.SaveToXml(pElement);
            // Written as REMOTEHOST, which the XML constructor reads back.
            pElement.SetAttribute("REMOTEHOST", RemoteHost);
        }        

        /// <summary>
        /// The flag is not used: both kinds of acknowledgement clear Message and set status 1.
        /// </summary>
        private void UpdateACK(bool bIsVelnonor)
        {
            //If bIsVelnonor = true, then server is Velnonor3D software
            Message="";
            ConnectionStatus = 1;
        }

        private void UpdateNACK(string strStatus)
        {
            //Receiver Displayx, but Faroview denies to receive data
            Message=strStatus;
            ConnectionStatus=3;
        }
    }
}
