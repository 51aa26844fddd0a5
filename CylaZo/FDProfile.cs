/*
 * Holds one display profile: an XML file under the local application data folder with root flags,
 * a Sources list of data connections and a Pages tree, plus a tab-separated log file tied to the
 * profile index. LoadProfile reads the file, converts the older root-level UDP layout, adds
 * missing Sources or Pages and rebuilds the connection list from Sources; a missing file is
 * created with defaults instead. The list and the Sources element are kept in step, and
 * SaveProfile rewrites Sources from the list. The log methods share one stream and a line counter,
 * so calls go open, titles, lines, close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace CylaZo
{
    /// <summary>
    /// Built by FDProfileMngr from an index entry; the profile document itself stays unread until
    /// LoadProfile, CreateProfile or CloneProfile builds it, and most setters and page methods need
    /// that document.
    /// </summary>
    public class FDProfile
    {
        string myName;
        /// <summary>
        /// Full path of the profile file: the FILE attribute joined to the local application data
        /// folder, such as CylaZo3.xml there.
        /// </summary>
        string myFileName;
        /// <summary>
        /// Profile index from the index file; it also names the log file, so index 3 logs to
        /// Log3.txt.
        /// </summary>
        int myIndex;
        /// <summary>
        /// Connections in the same order as the children of mySrcElement; RemoveDataSource relies
        /// on the positions matching.
        /// </summary>
        List<DataConnection> myDataSourceList;
        int myFrontPage;
        bool myAutoConnect;
        bool myLocked;
        /// <summary>
        /// The profile's entry in the manager's index document, handed back by DeleteProfile so the
        /// manager can remove it.
        /// </summary>
        XmlElement myXmlProfile;
        XmlDocument myXMLDocument;
        XmlElement mySrcElement;
        XmlElement myPageElement;
        FDProfileMngr myProfileMngr;
        StreamWriter myStreamWriter;
        StreamReader myStreamReader;
        /// <summary>
        /// One stream serves either the log writer or the log reader, so only one log can be open
        /// at a time.
        /// </summary>
        FileStream myFileStream;
        /// <summary>
        /// Holds -1 after opening, before the title line is written or read; after that it counts
        /// the data lines handled.
        /// </summary>
        int myLogLinesCount;

        public FDProfile(XmlNode xmlProfile, FDProfileMngr profileMngr)
        {
            myProfileMngr = profileMngr;
            myXmlProfile = (XmlElement)xmlProfile;
            myName = myXmlProfile.GetAttribute("NAME");
            string strFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            myFileName = Path.Combine(strFolder, myXmlProfile.GetAttribute("FILE"));
            myIndex = -1;
            // TryParse writes 0 when it fails, so a missing or bad INDEX ends as 0, not -1.
            int.TryParse(myXmlProfile.GetAttribute("INDEX"), out myIndex);
            myDataSourceList = new List<DataConnection>();
            myFrontPage = 0;
            myAutoConnect = false;
            myLocked = false;
        }

        /// <summary>
        /// Returns an empty string on success and also when the file is missing, since that case
        /// builds a new default file; other errors return their message and leave the profile
        /// partly loaded.
        /// </summary>
        public string LoadProfile()
        {
            string strErr = "";
            myStreamWriter = null;
            myStreamReader = null;
            myFileStream = null;
            myXMLDocument = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            myXMLDocument.XmlResolver = null;
            try
            {
                myXMLDocument.Load(myFileName);
                XmlElement eDoc = myXMLDocument.DocumentElement;
                string strFrontPage = eDoc.GetAttribute("FRONTPAGE");
                // A missing FRONTPAGE keeps the current value; a non-numeric one throws and the
                // load ends with that error.
                if (strFrontPage != "")
                {
                    myFrontPage = Convert.ToInt32(strFrontPage);
                }
                string strAutoConnect = eDoc.GetAttribute("AUTOCONNECT");
                string strLocked = eDoc.GetAttribute("LOCKED");
                // Only the exact text 1 turns a flag on; a missing attribute or any other text
                // reads as off.
                myAutoConnect = strAutoConnect == "1";
                myLocked = strLocked == "1";
                // A UDPPORT attribute on the root marks the older layout, where pages sit directly
                // under the root; it is converted and saved before the scan below.
                if (eDoc.GetAttribute("UDPPORT") != "")
                {
                    ConvertFromOldFormat(ref eDoc);
                }
                myPageElement = null;
                mySrcElement = null;
                // If several children share a name, the last one wins.
                for (int i = 0; i < eDoc.ChildNodes.Count; i++)
                {
                    if (eDoc.ChildNodes[i].Name == "Pages")
                    {
                        myPageElement = (XmlElement)eDoc.ChildNodes[i];
                    }
                    if (eDoc.ChildNodes[i].Name == "Sources")
                    {
                        mySrcElement = (XmlElement)eDoc.ChildNodes[i];
                    }
                }
                // Sources must exist before LoadDataSource reads it; an added empty one gives an
                // empty list.
                if (mySrcElement == null)
                {
                    mySrcElement = myXMLDocument.CreateElement("Sources");
                    eDoc.AppendChild(mySrcElement);
                }
                LoadDataSource();
                // A file without Pages gets one standard page in memory; it reaches the file only
                // when something saves.
                if (myPageElement == null)
                {
                    myPageElement = myXMLDocument.CreateElement("Pages");
                    eDoc.AppendChild(myPageElement);
                    CreateStandardPage();
                }
            }
            catch (Exception ex)
            {
                // DirectoryNotFoundException is not a FileNotFoundException, so a missing folder
                // returns its message instead of creating a file.
                if (ex is FileNotFoundException)
                {
                    CreateProfile();
                }
                else
                {
                    strErr = ex.Message;
                }
            }
            return strErr;
        }

        /// <summary>
        /// Every existing root child is treated as an old page: each becomes a child of a new Pages
        /// element, named after its NAME attribute and keeping TYPE, NAME and deep copies of its
        /// children. The root's UDPPORT and REMOTEHOST become one Velnonor UDP source with key 0,
        /// and the old root attributes are removed before the file is saved.
        /// </summary>
        void ConvertFromOldFormat(ref XmlElement DocElement)
        {
            XmlElement ePages = myXMLDocument.CreateElement("Pages");
            DocElement.AppendChild(ePages);

            // Starts at Count - 2 because the new "Pages" element was just appended as the last
            // child. Walking backwards keeps the lower indexes valid while RemoveChild shrinks the
            // list, and prepending keeps the pages in their order. Every other child is cast to
            // XmlElement, so a comment or text node here throws.
            for (int i = DocElement.ChildNodes.Count - 2; i >= 0; i--)
            {
                XmlElement eOldPage = (XmlElement)DocElement.ChildNodes[i];
                // The NAME value becomes the element name, so it must be a valid XML name or
                // CreateElement throws.
                XmlElement eNewPage = myXMLDocument.CreateElement(eOldPage.GetAttribute("NAME"));
                ePages.PrependChild(eNewPage);
                eNewPage.SetAttribute("TYPE", eOldPage.GetAttribute("TYPE"));
                eNewPage.SetAttribute("NAME", eOldPage.GetAttribute("NAME"));
                for (int j = 0; j < eOldPage.ChildNodes.Count; j++)
                {
                    XmlElement eChild = CloneElement((XmlElement)eOldPage.ChildNodes[j]);
                    eNewPage.AppendChild(eChild);
                }
                DocElement.RemoveChild(eOldPage);
            }

            string strPort = DocElement.GetAttribute("UDPPORT");
            int iPort = 50005;
            // The attribute is non-empty here, but a non-numeric value such as 5000x falls back to
            // 50005.
            try
            {
                iPort = Convert.ToInt32(strPort);
            }
            catch
            {
                iPort = 50005;
            }
            string strRemoteHost = DocElement.GetAttribute("REMOTEHOST");

            // Any Sources element already under the root was handled as a page above, so a fresh
            // one is built.
            mySrcElement = myXMLDocument.CreateElement("Sources");
            DocElement.AppendChild(mySrcElement);
            myDataSourceList.Clear();

            UdpVelnonorDisplay eUdp = new UdpVelnonorDisplay(this, 0);
            eUdp.ConnectionName = "VelnonorDisplayUdp";
            eUdp.Port = iPort;
            eUdp.RemoteHost = strRemoteHost;
            eUdp.ConnectionType = 0;
            // SaveProfile below rewrites the sources from myDataSourceList, so the converted
            // source goes into the list as well as into the XML.
            myDataSourceList.Add(eUdp);
            AddDataSource(eUdp);

            DocElement.RemoveAttribute("UDPPORT");
            DocElement.RemoveAttribute("REMOTEHOST");
            DocElement.RemoveAttribute("CONNECTION");
            // Writes the converted file at once, so later loads take the newer path.
            SaveProfile();
        }

        /// <summary>
        /// Rebuilds the list from mySrcElement, one connection per child, in child order; each
        /// connection reads its own settings from its element.
        /// </summary>
        void LoadDataSource()
        {
            myDataSourceList.Clear();
            for (int i = 0; i < mySrcElement.ChildNodes.Count; i++)
            {
                // Every child must be an element; a text or comment node fails this cast.
                XmlElement eSrc = (XmlElement)mySrcElement.ChildNodes[i];
                int iType = 0;
                // A missing or bad SRCTYPE parses as 0, the Velnonor type.
                int.TryParse(eSrc.GetAttribute("SRCTYPE"), out iType);
                DataConnection eConn = null;
                if (iType == 0)
                {
                    eConn = new UdpVelnonorDisplay(this, eSrc);
                }
                else if (iType == 1)
                {
                    eConn = new UdpExpedition(this, eSrc);
                }
                myDataSourceList.Add(eConn);
            }
        }

        /// <summary>
        /// Type 0 is the Velnonor UDP source and type 1 is Expedition. Any other type returns null.
        /// The new key is one above the largest key in the list.
        /// </summary>
        public DataConnection CreateDataSource(int iType, int iPort, string strName)
        {
            // The new connection is not added to the list or the XML; the caller does that, and
            // until it does, a second call returns the same key.
            if (iType == 0)
            {
                return new UdpVelnonorDisplay(this, GenerateKey()) { ConnectionName = strName, Port = iPort, RemoteHost = "UNKNOWN", ConnectionType = 0 };
            }
            if (iType == 1)
            {
                return new UdpExpedition(this, GenerateKey()) { ConnectionName = strName, Port = iPort, ConnectionType = 1 };
            }
            return null;
        }

        /// <summary>
        /// Scans every key for the largest; keys 0, 1 and 4 give 5, and an empty list gives 0.
        /// </summary>
        int GenerateKey()
        {
            int iKey = -1;
            for (int i = 0; i < myDataSourceList.Count; i++)
            {
                if (myDataSourceList[i].Key > iKey)
                {
                    iKey = myDataSourceList[i].Key;
                }
            }
            return iKey + 1;
        }

        /// <summary>
        /// Writes only the XML; the caller keeps myDataSourceList in step. The connection name
        /// becomes the element name, so it must be a valid XML name.
        /// </summary>
        public void AddDataSource(DataConnection DataConn)
        {
            XmlElement eSrc = myXMLDocument.CreateElement(DataConn.ConnectionName);
            DataConn.SaveToXml(eSrc);
            mySrcElement.AppendChild(eSrc);
        }

        /// <summary>
        /// Children are removed from the last one down so the indexes still to visit stay valid as
        /// the list shrinks; the list is then written back in its own order.
        /// </summary>
        void SaveDataSourceToXml()
        {
            for (int i = mySrcElement.ChildNodes.Count - 1; i >= 0; i--)
            {
                mySrcElement.RemoveChild(mySrcElement.ChildNodes[i]);
            }
            for (int i = 0; i < myDataSourceList.Count; i++)
            {
                AddDataSource(myDataSourceList[i]);
            }
        }

        /// <summary>
        /// Builds and saves a new file with the defaults: no autoconnect, unlocked, front page 0,
        /// one Velnonor UDP source on port 50005 and one standard page. No FRONTPAGE attribute is
        /// written, so loading keeps the in-memory front page.
        /// </summary>
        public void CreateProfile()
        {
            myAutoConnect = AutoConnect;
            myLocked = false;
            myFrontPage = 0;
            myXMLDocument = new XmlDocument();
            XmlDeclaration eDecl = myXMLDocument.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            myXMLDocument.AppendChild(eDecl);
            myXMLDocument.AppendChild(myXMLDocument.CreateElement("VELNONORDisplay"));
            XmlElement eDoc = myXMLDocument.DocumentElement;
            myAutoConnect = false;
            myXMLDocument.DocumentElement.SetAttribute("AUTOCONNECT", "0");
            myXMLDocument.DocumentElement.SetAttribute("LOCKED", "0");

            // Starts the list fresh with one source at key 0, then writes it into a new Sources
            // element.
            myDataSourceList.Clear();
            UdpVelnonorDisplay eUdp = new UdpVelnonorDisplay(this, 0);
            eUdp.ConnectionName = "VelnonorDisplayUdp";
            eUdp.Port = 50005;
            eUdp.RemoteHost = "UNKNOWN";
            eUdp.ConnectionType = 0;
            myDataSourceList.Add(eUdp);

            mySrcElement = myXMLDocument.CreateElement("Sources");
            eDoc.AppendChild(mySrcElement);
            for (int i = 0; i < myDataSourceList.Count; i++)
            {
                AddDataSource(myDataSourceList[i]);
            }

            myPageElement = myXMLDocument.CreateElement("Pages");
            eDoc.AppendChild(myPageElement);
            CreateStandardPage();
            // Saving here is what lets the next LoadProfile find the file.
            myXMLDocument.Save(myFileName);
        }

        /// <summary>
        /// Compares by reference. The list position is used as the child position in Sources, so
        /// both must be in the same order.
        /// </summary>
        public void RemoveDataSource(DataConnection udpConn)
        {
            for (int i = 0; i < myDataSourceList.Count; i++)
            {
                if (myDataSourceList[i] == udpConn)
                {
                    myDataSourceList.RemoveAt(i);
                    mySrcElement.RemoveChild(mySrcElement.ChildNodes[i]);
                }
            }
        }

        /// <summary>
        /// Builds Page1 with two Struct elements of two Var elements each; the running counter iVar
        /// picks the variable, so Struct0 holds BS and TWA and Struct1 holds TWS and TWD, in
        /// elements named Var0 and Var1 within each struct.
        /// </summary>
        void CreateStandardPage()
        {
            XmlElement ePage = myXMLDocument.CreateElement("Page");
            ePage.SetAttribute("TYPE", "0");
            ePage.SetAttribute("NAME", "Page1");
            myPageElement.AppendChild(ePage);

            int iVar = 0;
            for (int i = 0; i < 2; i++)
            {
                XmlElement eStruct = myXMLDocument.CreateElement("Struct" + i.ToString());
                eStruct.SetAttribute("SIZE", "1");
                ePage.AppendChild(eStruct);
                for (int j = 0; j < 2; j++)
                {
                    XmlElement eVar = myXMLDocument.CreateElement("Var" + j.ToString());
                    if (iVar == 0)
                    {
                        eVar.SetAttribute("NAME", "BS");
                        eVar.SetAttribute("ALIAS", "BS");
                        eVar.SetAttribute("DECIMAL", "1");
                    }
                    if (iVar == 1)
                    {
                        eVar.SetAttribute("NAME", "TWA");
                        eVar.SetAttribute("ALIAS", "TWA");
                        eVar.SetAttribute("DECIMAL", "0");
                    }
                    if (iVar == 2)
                    {
                        eVar.SetAttribute("NAME", "TWS");
                        eVar.SetAttribute("ALIAS", "TWS");
                        eVar.SetAttribute("DECIMAL", "1");
                    }
                    if (iVar == 3)
                    {
                        eVar.SetAttribute("NAME", "TWD");
                        eVar.SetAttribute("ALIAS", "TWD");
                        eVar.SetAttribute("DECIMAL", "0");
                    }
                    eVar.SetAttribute("TYPE", "0");
                    eVar.SetAttribute("SIZE", "1");
                    eVar.SetAttribute("BackColor", "#FFFFFF");
                    eVar.SetAttribute("ForeColor", "#000000");
                    eVar.SetAttribute("BorderColor", "#808080");
                    eStruct.AppendChild(eVar);
                    iVar++;
                }
            }
        }

        /// <summary>
        /// Writes a new file with copies of the old profile's sources and pages. The sources are
        /// saved and rebuilt as the old profile holds them, keys and remote hosts included, so the
        /// copied tiles find their sources. The file is saved at once.
        /// </summary>
        public void CloneProfile(FDProfile oldProfile, bool AutoConnect)
        {
            myAutoConnect = AutoConnect;
            myXMLDocument = new XmlDocument();
            XmlDeclaration eDecl = myXMLDocument.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            myXMLDocument.AppendChild(eDecl);
            myXMLDocument.AppendChild(myXMLDocument.CreateElement("VELNONORDisplay"));
            XmlElement eDoc = myXMLDocument.DocumentElement;
            // When called from FDProfileMngr.CloneProfile on a fresh object, myFrontPage is still
            // the constructor's 0, so the copy's FRONTPAGE is 0; LOCKED is 0 whatever the old
            // profile held.
            eDoc.SetAttribute("FRONTPAGE", myFrontPage.ToString());
            if (myAutoConnect)
            {
                myXMLDocument.DocumentElement.SetAttribute("AUTOCONNECT", "1");
            }
            else
            {
                myXMLDocument.DocumentElement.SetAttribute("AUTOCONNECT", "0");
            }
            myXMLDocument.DocumentElement.SetAttribute("LOCKED", "0");

            mySrcElement = myXMLDocument.CreateElement("Sources");
            eDoc.AppendChild(mySrcElement);
            // A new list, so this profile never shares the old profile's list object;
            // LoadDataSource rebuilds the connections from the copied XML as new objects that
            // belong to this profile.
            myDataSourceList = new List<DataConnection>();
            for (int i = 0; i < oldProfile.DataSourceList.Count; i++)
            {
                XmlElement eSrc = myXMLDocument.CreateElement(oldProfile.DataSourceList[i].ConnectionName);
                oldProfile.DataSourceList[i].SaveToXml(eSrc);
                mySrcElement.AppendChild(eSrc);
            }
            LoadDataSource();

            myPageElement = myXMLDocument.CreateElement("Pages");
            eDoc.AppendChild(myPageElement);
            for (int i = 0; i < oldProfile.PageCount; i++)
            {
                // Nodes from the old profile's document cannot be appended here directly, so each
                // page is rebuilt in this document by CloneElement.
                XmlElement ePage = CloneElement((XmlElement)oldProfile.GetPageXml(i));
                myPageElement.AppendChild(ePage);
            }
            myXMLDocument.Save(myFileName);
        }

        /// <summary>
        /// Deep copy into myXMLDocument: same name, every attribute by name and value, then each
        /// child in turn. Only element children are expected; a text or comment child fails the
        /// cast.
        /// </summary>
        XmlElement CloneElement(XmlElement oldElement)
        {
            XmlElement eNew = myXMLDocument.CreateElement(oldElement.Name);
            for (int i = 0; i < oldElement.Attributes.Count; i++)
            {
                eNew.SetAttribute(oldElement.Attributes[i].Name, oldElement.Attributes[i].Value);
            }
            for (int i = 0; i < oldElement.ChildNodes.Count; i++)
            {
                XmlElement eChild = CloneElement((XmlElement)oldElement.ChildNodes[i]);
                eNew.AppendChild(eChild);
            }
            return eNew;
        }

        public XmlElement DeleteProfile()
        {
            // Removes only the profile file; File.Delete does not throw when it is already gone.
            File.Delete(myFileName);
            return myXmlProfile;
        }

        /// <summary>
        /// Only index 0 gets a missing log seeded from the embedded resource; any failure there is
        /// swallowed, and the answer is whatever exists on disk afterwards.
        /// </summary>
        public bool LogFileExists()
        {
            string strLogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Log" + myIndex.ToString() + ".txt");
            if (!File.Exists(strLogFile) && myIndex == 0)
            {
                try
                {
                    StreamReader eReader = new StreamReader(typeof(FDProfile).GetTypeInfo().Assembly.GetManifestResourceStream("CylaZo.Log0.txt"));
                    // Goes through the shared writer from OpenLogFile and closes it again, so the
                    // stream fields are cleared afterwards.
                    if (OpenLogFile("w") == "")
                    {
                        myStreamWriter.Write(eReader.ReadToEnd());
                        CloseLogFile();
                    }
                    eReader.Close();
                }
                catch
                {
                }
            }
            return File.Exists(strLogFile);
        }

        /// <summary>
        /// Any mode text starting with w creates or truncates the log for writing; anything else
        /// opens an existing log for reading. Returns an empty string or the error message. The
        /// stream fields are overwritten without closing, so CloseLogFile should run first.
        /// </summary>
        public string OpenLogFile(string readWrite)
        {
            string strErr = "";
            string strLogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Log" + myIndex.ToString() + ".txt");
            try
            {
                if (readWrite.StartsWith("w"))
                {
                    myFileStream = File.Open(strLogFile, FileMode.Create, FileAccess.Write);
                    myStreamWriter = new StreamWriter(myFileStream);
                }
                else
                {
                    myFileStream = File.Open(strLogFile, FileMode.Open, FileAccess.Read);
                    myStreamReader = new StreamReader(myFileStream);
                }
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
            }
            // Set even when opening fails, so the next write or read starts with the title line.
            myLogLinesCount = -1;
            return strErr;
        }

        /// <summary>
        /// Returns 0 when nothing was written because no writer is open or a write failed, 1 on
        /// success or on an empty list, and -1 once the log is full and has been closed.
        /// </summary>
        public int WriteLogLine(List<string> strTitles, List<string> strValues)
        {
            if (myStreamWriter == null)
            {
                return 0;
            }
            if (strTitles.Count == 0)
            {
                return 1;
            }
            if (strValues.Count == 0)
            {
                return 1;
            }

            string strLine = "";
            // The first call after opening writes the titles before its values and moves the
            // counter from -1 to 0.
            if (myLogLinesCount < 0)
            {
                for (int i = 0; i < strTitles.Count; i++)
                {
                    strLine = strLine + strTitles[i] + "\t";
                }
                // Titles BS and TWA build BS, tab, TWA, tab, and the substring drops the last tab.
                // A single empty title gives an empty line, which is refused.
                if (!WriteLogLine(strLine.Substring(0, strLine.Length - 1)))
                {
                    return 0;
                }
                myLogLinesCount++;
                strLine = "";
            }
            for (int i = 0; i < strValues.Count; i++)
            {
                strLine = strLine + strValues[i] + "\t";
            }
            strLine = strLine.Substring(0, strLine.Length - 1);

            if (WriteLogLine(strLine))
            {
                myLogLinesCount++;
            }
            else
            {
                return 0;
            }

            // The title line moves the counter from -1 to 0 and each data line adds one, so the
            // file closes after the 1200th data line; later calls return 0 until the log is
            // reopened.
            if (myLogLinesCount >= 1200)
            {
                CloseLogFile();
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Flushes after each line so written rows reach the file even if the log is never closed.
        /// Returns false for an empty line, no writer or a write error.
        /// </summary>
        bool WriteLogLine(string strLine)
        {
            if (strLine == "")
            {
                return false;
            }
            if (myStreamWriter == null)
            {
                return false;
            }
            try
            {
                myStreamWriter.WriteLine(strLine);
                myStreamWriter.Flush();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the fields of the next data line as numbers, with their text in strValues; both
        /// are empty when no reader is open or on any read error. ReadLogTitles must run first:
        /// while the counter is -1, lines are read but nothing is returned.
        /// </summary>
        public List<double> ReadLogLine(ref List<string> strValues)
        {
            List<double> eNums = new List<double>();
            if (myStreamReader == null)
            {
                return eNums;
            }
            eNums.Clear();
            strValues.Clear();
            try
            {
                // At the end of the file playback starts again at the first data line, after the
                // last one has been returned.
                if (myStreamReader.EndOfStream)
                {
                    // The reader buffers ahead of the stream, so its buffer must be dropped for
                    // the seek to take effect on later reads.
                    myStreamReader.DiscardBufferedData();
                    myFileStream.Seek(0L, SeekOrigin.Begin);
                    // This ReadLine skips the title line; the one below gets the first data line.
                    myStreamReader.ReadLine();
                    // This also ends the -1 state, so a wrap starts returning values even if the
                    // titles were never read. With only a title line in the file, the next
                    // ReadLine gives null, Split throws and the catch returns empty lists.
                    myLogLinesCount = 0;
                }
                string strLine = myStreamReader.ReadLine();
                string[] strParts = strLine.Split(new char[] { '\t' });
                if (myLogLinesCount >= 0)
                {
                    double dVal = 0d;
                    for (int i = 0; i < strParts.Length; i++)
                    {
                        strValues.Add(strParts[i]);
                        // A field that does not parse in the current culture counts as 0, while
                        // its text still goes to strValues.
                        double.TryParse(strParts[i], out dVal);
                        eNums.Add(dVal);
                    }
                    myLogLinesCount++;
                }
            }
            catch
            {
            }
            return eNums;
        }

        /// <summary>
        /// Reads the title line only on the first call after opening; later calls return an empty
        /// list.
        /// </summary>
        public List<string> ReadLogTitles()
        {
            List<string> eTitles = new List<string>();
            if (myStreamReader == null)
            {
                return eTitles;
            }
            if (myLogLinesCount < 0)
            {
                string[] strParts = myStreamReader.ReadLine().Split(new char[] { '\t' });
                for (int i = 0; i < strParts.Length; i++)
                {
                    eTitles.Add(strParts[i]);
                }
                myLogLinesCount++;
            }
            return eTitles;
        }

        /// <summary>
        /// Each field is nulled after closing, so another call does nothing, and WriteLogLine and
        /// ReadLogLine return early until the log is reopened.
        /// </summary>
        public void CloseLogFile()
        {
            if (myStreamWriter != null)
            {
                myStreamWriter.Close();
                myStreamWriter = null;
            }
            if (myStreamReader != null)
            {
                myStreamReader.Close();
                myStreamReader = null;
            }
            if (myFileStream != null)
            {
                myFileStream.Close();
                myFileStream = null;
            }
        }

        public void SaveProfile()
        {
            // Sources is rebuilt from myDataSourceList first, so connections changed in memory are
            // written and any Sources child not in the list is dropped.
            SaveDataSourceToXml();
            myXMLDocument.Save(myFileName);
        }

        /// <summary>
        /// The file is overwritten with the given text, whether or not this profile was loaded;
        /// LoadProfile reads it back. The error message is returned.
        /// </summary>
        public string SaveProfile(string strXml)
        {
            string strErr = "";
            try
            {
                FileStream eStream = File.Open(myFileName, FileMode.Create, FileAccess.Write);
                StreamWriter eWriter = new StreamWriter(eStream);
                eWriter.Write(strXml);
                eWriter.Close();
                eStream.Close();
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
            }
            return strErr;
        }

        public XmlElement NewPage(string strPageName)
        {
            // The page name is also the element name, so it must be a valid XML name. The file is
            // saved without rebuilding Sources from the list.
            XmlElement ePage = myXMLDocument.CreateElement(strPageName);
            ePage.SetAttribute("TYPE", "0");
            ePage.SetAttribute("NAME", strPageName);
            myPageElement.AppendChild(ePage);
            myXMLDocument.Save(myFileName);
            return ePage;
        }

        public void RemovePage(CylaZo.UserControls.ucPage page)
        {
            // PageXml must be a child of this profile's Pages element; the save also rewrites
            // Sources from the list.
            myPageElement.RemoveChild(page.PageXml);
            SaveProfile();
        }

        public void AddPage(CylaZo.UserControls.ucPage page)
        {
            // PageXml must have been created by this profile's document, as NewPage does, or
            // AppendChild throws.
            myPageElement.AppendChild(page.PageXml);
            SaveProfile();
        }

        public XmlNode GetPageXml(int iPage)
        {
            // Valid for 0 to PageCount - 1; the node list gives null outside that range.
            return myPageElement.ChildNodes[iPage];
        }

        public string ProfileName
        {
            get { return myName; }
            set
            {
                myName = value;
                // The manager finds the index entry by INDEX, so a rename keeps the file and log
                // names.
                myProfileMngr.ChangeProfileName(this, myName);
            }
        }

        public int ProfileIndex
        {
            get { return myIndex; }
        }

        public int FrontPage
        {
            get { return myFrontPage; }
            set
            {
                myFrontPage = value;
                // Needs a loaded or created document, and saves the file on every change.
                myXMLDocument.DocumentElement.SetAttribute("FRONTPAGE", myFrontPage.ToString());
                myXMLDocument.Save(myFileName);
            }
        }

        public bool AutoConnect
        {
            get { return myAutoConnect; }
            set
            {
                myAutoConnect = value;
                // Errors, including having no document yet, are swallowed, so the field changes
                // even when the file is not updated.
                try
                {
                    if (myAutoConnect)
                    {
                        myXMLDocument.DocumentElement.SetAttribute("AUTOCONNECT", "1");
                    }
                    else
                    {
                        myXMLDocument.DocumentElement.SetAttribute("AUTOCONNECT", "0");
                    }
                    myXMLDocument.Save(myFileName);
                }
                catch
                {
                }
            }
        }

        public bool Locked
        {
            get { return myLocked; }
            set
            {
                myLocked = value;
                // As with AutoConnect, a failed save leaves only the field changed.
                try
                {
                    if (myLocked)
                    {
                        myXMLDocument.DocumentElement.SetAttribute("LOCKED", "1");
                    }
                    else
                    {
                        myXMLDocument.DocumentElement.SetAttribute("LOCKED", "0");
                    }
                    myXMLDocument.Save(myFileName);
                }
                catch
                {
                }
            }
        }

        public int PageCount
        {
            // Counts every child node of Pages, which the loaders expect to be page elements.
            get { return myPageElement.ChildNodes.Count; }
        }

        public List<DataConnection> DataSourceList
        {
            // The live list, so changes made through it are what SaveProfile writes to Sources.
            get { return myDataSourceList; }
        }

        public FDProfileMngr ProfileMngr
        {
            get { return myProfileMngr; }
        }

        public MainPage MainForm
        {
            get { return myProfileMngr.MainForm; }
        }

        public XmlDocument XmlProfile
        {
            // The profile document, not the index entry the constructor received.
            get { return myXMLDocument; }
        }
    }
}
