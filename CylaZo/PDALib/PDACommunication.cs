/*
 * Collects bytes into frames, verifies them and decodes them, and also builds outgoing frames. A
 * frame is '$', a five-letter type tag, a comma, comma-separated fields whose first is the host,
 * then '*', a two-digit uppercase hex XOR checksum and a zero byte. AddToDecode gathers bytes in a
 * fixed buffer until it sees the zero byte, and CheckFrame verifies the checksum. ClientDecode or
 * ServerDecode, chosen by the DeviceType given to the constructor, then parses the buffer into the
 * public fields and lists. The Code methods build frames in the same layout and fill in the
 * checksum with CreateCheck, so the frames they produce pass CheckFrame.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;

namespace PDALib {
    public class PDACommunication {
        //--------------------------------------
        private DeviceType myDevType;
        /// <summary>
        /// Raw bytes of the frame being collected, starting with '$'; myBufPos is the number
        /// collected so far.
        /// </summary>
        private byte[] myBuffer;
        private int myBufPos;
        readonly public System.Globalization.NumberFormatInfo NumberFormat;
        /// <summary>
        /// ASCII copy of the completed frame, including the trailing '*', checksum and zero byte,
        /// that the TakeBuf methods index into.
        /// </summary>
        private string myBufStr;
        private FrameType myBufType;
        /// <summary>
        /// Payload of the last accepted name list, host included; an identical list is not applied
        /// again.
        /// </summary>
        private string myOldNames;
        /// <summary>
        /// UpdateNames keeps InNames, InDoubles and InStrings the same length, and index i in each
        /// refers to the same variable.
        /// </summary>
        public List<string> InNames;
        public List<double> InDoubles;
        public List<string> InStrings;
        /// <summary>
        /// Every distinct host seen in a checked client frame, in order of first appearance.
        /// </summary>
        public List<string> AllDevices;
        /// <summary>
        /// Only client frames whose host equals this are decoded into the fields; frames from other
        /// hosts only add to AllDevices.
        /// </summary>
        public string ReadDevice;
        public string LastHost;
        public string LastName;
        public double LastDouble;
        public string LastString;

        public PDACommunication(DeviceType newDevType) {
            myDevType = newDevType;
            // A frame longer than this buffer cannot be held; see the overflow branch in
            // AddToDecode.
            myBuffer = new byte[65536];
            myOldNames = "";
            ResetBuf();
            InNames = new List<string>();
            InDoubles = new List<double>();
            InStrings = new List<string>();
            AllDevices = new List<string>();
            ReadDevice = "UNKNOWN";
            LastHost = "";
            LastName = "";
            LastDouble = 0;
            LastString = "";
            NumberFormat = new System.Globalization.NumberFormatInfo();
            NumberFormat.NumberDecimalSeparator = ".";
            NumberFormat.NumberGroupSeparator = "";
        }
        //--------------------------------------
        private void ResetBuf() {
            myBufPos = 0;
            myBufStr = "";
            myBufType = FrameType.NONE;
        }
        //--------------------------------------
        private bool CheckFrame() {
            bool retval = false;
            // At least 12 bytes are needed: '$', five tag letters and a comma make 7, and '*', two
            // digits and the zero byte make 4, so there must be at least one payload byte.
            if (myBufPos > 11) {
                if (myBuffer[myBufPos - 4] == '*') {
                    string chksm = System.Text.Encoding.ASCII.GetString(myBuffer, myBufPos - 3, 2);
                    byte shfckc = 0;
                    // The XOR covers every byte after '$' up to, but not including, '*'.
                    for (int cpos = 1; cpos < myBufPos - 4; cpos++) {
                        shfckc ^= myBuffer[cpos];
                    }
                    // Splits the XOR into its high and low nibble; for values up to 15 the high
                    // nibble stays 0.
                    byte hi = 0, lo = shfckc;
                    if (shfckc > 15) {
                        hi = (byte)(shfckc / 16);
                        lo = (byte)(shfckc - (hi * 16));
                    }
                    // Adding 55 maps 10 to 15 onto 'A' to 'F', and adding 48 maps 0 to 9 onto '0'
                    // to '9'. Example: an XOR of 60 gives nibbles 3 and 12, so the expected text
                    // is "3C"; lowercase digits would never match.
                    if (hi > 9) {
                        hi += 55;
                    }
                    else {
                        hi += 48;
                    }
                    if (lo > 9) {
                        lo += 55;
                    }
                    else {
                        lo += 48;
                    }
                    string newcheck = Convert.ToChar(hi).ToString() + Convert.ToChar(lo).ToString();
                    retval = (chksm == newcheck);
                }
            }
            return retval;
        }
        //--------------------------------------
        private void CreateCheck(ref byte[] bFrame,int len) {
            byte shfckc = 0;
            // Same XOR and hex conversion as CheckFrame, over bFrame[1] up to bFrame[len - 5].
            for (int cpos = 1; cpos < len - 4; cpos++) {
                shfckc ^= bFrame[cpos];
            }
            byte hi = 0, lo = shfckc;
            if (shfckc > 15) {
                hi = (byte)(shfckc / 16);
                lo = (byte)(shfckc - (hi * 16));
            }
            if (hi > 9) {
                hi += 55;
            }
            else {
                hi += 48;
            }
            if (lo > 9) {
                lo += 55;
            }
            else {
                lo += 48;
            }
             // The last four bytes become '*', the two hex digits and the zero terminator,
             // overwriting whatever the caller put there.
             bFrame[len - 4] = 42;
             bFrame[len - 3] = hi;
             bFrame[len - 2] = lo;
             bFrame[len - 1] = 0;
        }
        //--------------------------------------
        private FrameType TakeBufType() {
            FrameType newType = FrameType.NONE;

            // Characters 1 to 5 after '$'; an unknown tag gives NONE. CheckFrame's minimum length
            // guarantees that this substring exists.
            switch (myBufStr.Substring(1, 5)) {
                case "FRLSV": { newType = FrameType.FRLSV; } break;
                case "FRLSN": { newType = FrameType.FRLSN; } break;
                case "FRRVA": { newType = FrameType.FRRVA; } break;
                case "FRRST": { newType = FrameType.FRRST; } break;
                case "FRRTB": { newType = FrameType.FRRTB; } break;
                case "FRRCM": { newType = FrameType.FRRCM; } break;
                case "FRGVA": { newType = FrameType.FRGVA; } break;
                case "FRGST": { newType = FrameType.FRGST; } break;
                case "FRCHK": { newType = FrameType.FRCHK; } break;
                case "FRACK": { newType = FrameType.FRACK; } break;
                case "FRFCK": { newType = FrameType.FRFCK; } break;
                case "FRNCK": { newType = FrameType.FRNCK; } break;
                case "FRNRG": { newType = FrameType.FRNRG; } break;
                case "FRMSG": { newType = FrameType.FRMSG; } break;
            }
            return newType;
        }
        //--------------------------------------
        private string TakeBufHost() {
            string retStr = "";
            // The host ends at the first comma after index 7; without one it runs up to '*', which
            // is myBufPos - 11 characters. Example: "$FRCHK,AB" followed by '*', two digits and
            // the zero byte is 13 bytes, giving the 2-character host "AB".
            int comPos = myBufStr.IndexOf(',',7);
            if (comPos>-1) {
                retStr = myBufStr.Substring(7, comPos - 7);
            }
            else {
                retStr = myBufStr.Substring(7, myBufPos - 11);
            }
            return retStr;
        }
        //--------------------------------------
        private string TakeBufName() {
            string retStr = "";
            // Relies on LastHost already holding this frame's host: the name starts after the tag,
            // the host and its comma.
            int comPos = 7 + LastHost.Length +1;
            // When nothing follows the host, the name is empty.
            if (comPos < myBufPos - 4) {
                int comPos2 = myBufStr.IndexOf(',', comPos);
                if (comPos2 > -1) {
                    retStr = myBufStr.Substring(comPos, comPos2 - comPos);
                }
                else {
                    retStr = myBufStr.Substring(comPos, myBufPos - comPos - 4);
                }
            }
            return retStr;
        }
        //--------------------------------------
        private string TakeBufValue() {
            string retStr = "";
            // Depends on LastHost and LastName from this same frame, so ClientDecode must take the
            // name before the value. The value runs up to '*' and keeps any further commas.
            int comPos = 7 + LastHost.Length + 1 + LastName.Length + 1;
            if (comPos < myBufPos - 4) { //$FRRVA, ,7.0*49
                retStr = myBufStr.Substring(comPos, myBufPos - comPos - 4);
            }
            return retStr;
        }
        //--------------------------------------
        private bool UpdateNames() {
            bool retval = false;
            // Payload between the tag's comma and '*'. Its first field is the host, so a host plus
            // two names splits into three parts and yields two names.
            string newNames = myBufStr.Substring(7, myBufPos - 11);
            if (myOldNames != newNames) {
                myOldNames = newNames;
                string[] nNames = newNames.Split(new char[] { ',' });
                // The three lists are trimmed or padded together to the new name count. New slots
                // start as an empty name, 0 and an empty string, and existing values stay in
                // place.
                while (InNames.Count > (nNames.Length - 1)) {
                    InNames.RemoveAt(InNames.Count - 1);
                    InDoubles.RemoveAt(InDoubles.Count - 1);
                    InStrings.RemoveAt(InStrings.Count - 1);
                }
                while (InNames.Count < (nNames.Length - 1)) {
                    InNames.Add("");
                    InDoubles.Add(0);
                    InStrings.Add("");
                }
                for (int i = 0; i < nNames.Length - 1; i++) {
                    InNames[i] = nNames[i + 1];
                }
                // Returning true only for a changed list makes ClientDecode report FRLSN only when
                // the names were actually updated.
                retval = true;
            }
            return retval;
        }
        //--------------------------------------
        private void UpdateValues() {
            string[] nValues = myBufStr.Substring(7, myBufPos - 11).Split(new char[] { ',' });
            // A value list whose count differs from the current name count is ignored entirely,
            // although ClientDecode still reports FRLSV.
            if (InNames.Count == (nValues.Length - 1)) {
                for (int i = 0; i < nValues.Length - 1; i++) {
                    InStrings[i] = nValues[i + 1];
                    try {
                        // A field that does not parse keeps its text in InStrings and reads as 0
                        // in InDoubles.
                        InDoubles[i] = Convert.ToDouble(nValues[i + 1], NumberFormat);
                    } catch {
                        InDoubles[i] = 0;
                    }
                }
            }
        }
        //--------------------------------------
        private FrameType ClientDecode() {
            FrameType tmpType = FrameType.NONE;
            myBufStr = System.Text.Encoding.ASCII.GetString(myBuffer, 0, myBufPos);
            myBufType = TakeBufType();
            LastHost = TakeBufHost();
            // Every checked frame records its host, including hosts that are not decoded further.
            if (!AllDevices.Contains(LastHost)) {
                AllDevices.Add(LastHost);
            }
            // Frames from other hosts return NONE and leave the lists and all Last fields except
            // LastHost unchanged.
            if (LastHost == ReadDevice) {
                switch (myBufType) {
                    case FrameType.FRLSN: {
                            if (UpdateNames()) {
                                tmpType = myBufType;
                            }
                        }
                        break;
                    case FrameType.FRLSV: {
                            UpdateValues();
                            tmpType = myBufType;
                        }
                        break;
                    case FrameType.FRRVA: {
                            LastName = TakeBufName();
                            LastString = TakeBufValue();
                            try {
                                LastDouble = Convert.ToDouble(LastString, NumberFormat);
                            }
                            catch {
                                LastDouble = 0;
                            }
                            tmpType = myBufType;
                        }
                        break;
                    case FrameType.FRRST: {
                            LastName = TakeBufName();
                            LastString = TakeBufValue();
                            LastDouble = 0;
                            tmpType = myBufType;
                        }
                        break;
                    case FrameType.FRRTB: {
                            LastName = TakeBufName();
                            LastString = TakeBufValue();
                            LastDouble = 0;
                            tmpType = myBufType;
                        }
                        break;
                    case FrameType.FRRCM: {
                            LastName = "";
                            // The text after the host, up to the next comma, becomes LastString,
                            // and LastName is cleared.
                            LastString = TakeBufName();
                            LastDouble = 0;
                            tmpType = myBufType;
                        }
                        break;
                    case FrameType.FRMSG: {
                            LastName = TakeBufName();
                            LastString = TakeBufValue();
                            LastDouble = 0;
                            tmpType = myBufType;
                        }
                        break;
                    default: {
                            // Other tags, including NONE for an unknown tag, are returned without
                            // changing the Last fields.
                            tmpType = myBufType;
                        }
                        break;
                }
            }
            return tmpType;
        }
        //--------------------------------------
        private FrameType ServerDecode() {
            // Only the tag and host are taken; no payload is parsed, and AllDevices and the lists
            // are not touched.
            FrameType tmpType = FrameType.NONE;
            myBufStr = System.Text.Encoding.ASCII.GetString(myBuffer, 0, myBufPos);
            myBufType = TakeBufType();
            LastHost = TakeBufHost();
            tmpType = myBufType;
            return tmpType;
        }
        //--------------------------------------
        public FrameType AddToDecode(byte newByte) {
            FrameType retval = FrameType.NONE;
            if (myBufPos == 0) { //wacht op $ in het begin
                // Bytes before a '$' are dropped, so collection starts again cleanly at the next
                // frame start.
                if (newByte == 36) {
                    myBuffer[myBufPos] = newByte;
                    myBufPos++;
                }
            }
            else {
                // When the buffer is full, the incoming byte is discarded along with the partial
                // frame, and collection waits for a new '$'.
                if (myBufPos == myBuffer.Length) { // Bufferoverloop
                    ResetBuf();
                }
                else {
                    myBuffer[myBufPos] = newByte;
                    myBufPos++;
                    if (newByte == 0) { //einde frame
                        // A frame that fails the checksum is dropped and NONE is returned.
                        if (CheckFrame()) {
                            if (myDevType == DeviceType.CLIENT) {
                                retval = ClientDecode();
                            }
                            else {
                                retval = ServerDecode();
                            }
                        }
                        // The buffer is cleared after every zero byte, so the TakeBuf methods only
                        // ever see one complete frame.
                        ResetBuf();
                    }
                }
            }
            return retval;
        }
        //--------------------------------------
        public byte[] CodeOutNames(string sHost, List<string> lsNames) {
            // The host and each name become comma-separated fields, which is what UpdateNames
            // splits on the receiving side.
            string outstr = "$FRLSN," + sHost;
            for (int i = 0; i < lsNames.Count; i++) {
                outstr = outstr + "," + lsNames[i];
            }
            // These four trailing characters give CreateCheck the room it overwrites with '*', the
            // checksum and the zero byte.
            outstr = outstr + "*FF0";
            byte[] myStr = System.Text.Encoding.ASCII.GetBytes(outstr);
            CreateCheck(ref myStr, myStr.Length);
            return myStr;
        }
        //--------------------------------------
        public byte[] CodeOutValues(string sHost, List<string> lsValues) {
            string outstr = "$FRLSV," + sHost;
            for (int i = 0; i < lsValues.Count; i++) {
                outstr = outstr + "," + lsValues[i];
            }
            outstr = outstr + "*FF0";
            byte[] myStr = System.Text.Encoding.ASCII.GetBytes(outstr);
            CreateCheck(ref myStr, myStr.Length);
            return myStr;
        }
        //--------------------------------------
        public byte[] CodeOutValues(string sHost, List<double> lsValues) {
            string outstr = "$FRLSV," + sHost;
            for (int i = 0; i < lsValues.Count; i++) {
                outstr = outstr + "," + lsValues[i].ToString(NumberFormat);
            }
            outstr = outstr + "*FF0";
            byte[] myStr = System.Text.Encoding.ASCII.GetBytes(outstr);
            CreateCheck(ref myStr, myStr.Length);
            return myStr;
        }
        //--------------------------------------
        public byte[] CodeFrame(FrameType newType, string sHost) {
            // The enum member's name supplies the tag; for example, FrameType.FRCHK gives
            // "$FRCHK," followed by the host.
            string outstr = "$" + newType.ToString() + "," + sHost + "*FF0";
            byte[] myStr = System.Text.Encoding.ASCII.GetBytes(outstr);
            CreateCheck(ref myStr, myStr.Length);
            return myStr;
        }
        //--------------------------------------
        public byte[] CodeFrame(FrameType newType, string sHost,string sName) {
            string outstr = "$" + newType.ToString() + "," + sHost + "," + sName + "*FF0";
            byte[] myStr = System.Text.Encoding.ASCII.GetBytes(outstr);
            CreateCheck(ref myStr, myStr.Length);
            return myStr;
        }
        //--------------------------------------
        public byte[] CodeFrame(FrameType newType, string sHost, string sName, string sValue) {
            string outstr = "$" + newType.ToString() + "," + sHost + "," + sName + "," + sValue + "*FF0";
            byte[] myStr = System.Text.Encoding.ASCII.GetBytes(outstr);
            CreateCheck(ref myStr, myStr.Length);
            return myStr;
        }
        //--------------------------------------
        public byte[] CodeFrame(FrameType newType, string sHost, string sName, double dValue) {
            // Formatted with NumberFormat, so a client decoding FRRVA with the same format reads
            // back the same number.
            string dvalStr = dValue.ToString(NumberFormat);
            string outstr = "$" + newType.ToString() + "," + sHost + "," + sName + "," + dvalStr + "*FF0";
            byte[] myStr = System.Text.Encoding.ASCII.GetBytes(outstr);
            CreateCheck(ref myStr, myStr.Length);
            return myStr;
        }
    }
}
