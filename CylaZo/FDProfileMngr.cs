/*
 * Keeps the list of profiles in FDProfiles.xml under the local application data folder: each
 * Profile entry holds NAME, FILE and INDEX, and the root's Last attribute names the profile to
 * start with. The constructor loads or recreates that index and builds an unloaded FDProfile per
 * entry; LoadProfile then loads one and records it as Last. New, created and cloned profiles get
 * the next unused index and file name, with the index saved before the profile file is written.
 * Each change to the index is saved at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace CylaZo
{
    /// <summary>
    /// Owns the index document and the FDProfile objects built from it; each profile keeps its own
    /// entry element, which DeleteProfile works on.
    /// </summary>
    public class FDProfileMngr
    {
        XmlDocument myProfilesDocument;
        string myProfilesPath;
        List<FDProfile> myProfiles;
        /// <summary>
        /// The profile named by Last, else the first; null when the index holds no profiles.
        /// </summary>
        FDProfile myCurrentProfile;
        MainPage myMainForm;

        public FDProfileMngr(MainPage mainForm)
        {
            myMainForm = mainForm;
            myProfiles = new List<FDProfile>();
            myProfilesDocument = new XmlDocument();
            myProfilesDocument.XmlResolver = null;
            string strFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            myProfilesPath = Path.Combine(strFolder, "FDProfiles.xml");
            try
            {
                // A missing index file, or one that is not well-formed XML, is replaced by one
                // holding a single "Default" profile, with file CylaZo.xml and index 0. Any other
                // load error leaves the document empty, and the loop below then fails silently.
                myProfilesDocument.Load(myProfilesPath);
            }
            catch (Exception ex)
            {
                if (ex is FileNotFoundException || ex is XmlException)
                {
                    // Drops what a failed load has read before the error.
                    myProfilesDocument.RemoveAll();
                    XmlDeclaration eDecl = myProfilesDocument.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                    myProfilesDocument.AppendChild(eDecl);
                    myProfilesDocument.AppendChild(myProfilesDocument.CreateElement("VELNONORDisplay"));
                    XmlElement eDoc = myProfilesDocument.DocumentElement;
                    eDoc.SetAttribute("Last", "Default");
                    XmlElement eProfile = myProfilesDocument.CreateElement("Profile");
                    eProfile.SetAttribute("NAME", "Default");
                    eProfile.SetAttribute("FILE", "CylaZo.xml");
                    eProfile.SetAttribute("INDEX", "0");
                    eDoc.AppendChild(eProfile);
                    myProfilesDocument.Save(myProfilesPath);
                }
            }

            try
            {
                XmlElement eDoc = myProfilesDocument.DocumentElement;
                // Profiles are built but not loaded; LoadProfile must run before their pages or
                // sources are used. If several share the Last name, the last match becomes
                // current.
                for (int i = 0; i < eDoc.ChildNodes.Count; i++)
                {
                    FDProfile eProfile = new FDProfile(eDoc.ChildNodes[i], this);
                    myProfiles.Add(eProfile);
                    if (myProfiles[i].ProfileName == eDoc.GetAttribute("Last"))
                    {
                        myCurrentProfile = myProfiles[i];
                    }
                }
                // With no entries, myProfiles[0] throws, the catch swallows it and the current
                // profile stays null.
                if (myCurrentProfile == null)
                {
                    myCurrentProfile = myProfiles[0];
                }
            }
            catch (Exception)
            {
            }
        }

        public void LoadProfile(FDProfile profile)
        {
            profile.LoadProfile();
            // Last is saved and the profile becomes current whatever LoadProfile returns.
            myProfilesDocument.DocumentElement.SetAttribute("Last", profile.ProfileName);
            myProfilesDocument.Save(myProfilesPath);
            myCurrentProfile = profile;
        }

        /// <summary>
        /// Returns the last profile with that exact name, or null when none matches.
        /// </summary>
        public FDProfile FindProfileByName(string strProfileName)
        {
            FDProfile eFound = null;
            for (int i = 0; i < myProfiles.Count; i++)
            {
                if (myProfiles[i].ProfileName == strProfileName)
                {
                    eFound = myProfiles[i];
                }
            }
            return eFound;
        }

        /// <summary>
        /// The next index is one above the highest index in use, so deleted indexes are never
        /// reused. For indexes 0, 2 and 5 the next one is 6, giving CylaZo6.xml and Log6.txt.
        /// </summary>
        int FindNextIndex()
        {
            int iIndex = -1;
            for (int i = 0; i < myProfiles.Count; i++)
            {
                if (myProfiles[i].ProfileIndex > iIndex)
                {
                    iIndex = myProfiles[i].ProfileIndex;
                }
            }
            return iIndex + 1;
        }

        /// <summary>
        /// The entry is saved to the index before the profile file is built; if building throws,
        /// the entry stays in the index and the list, the profile is not made current, and the
        /// object is returned with the message.
        /// </summary>
        public FDProfile AddProfile(string strProfileName, out string strRet)
        {
            FDProfile eProfile = null;
            strRet = "";
            try
            {
                XmlElement eElement = myProfilesDocument.CreateElement("Profile");
                eElement.SetAttribute("NAME", strProfileName);
                int iIndex = FindNextIndex();
                eElement.SetAttribute("FILE", "CylaZo" + iIndex.ToString() + ".xml");
                eElement.SetAttribute("INDEX", iIndex.ToString());
                myProfilesDocument.DocumentElement.AppendChild(eElement);
                myProfilesDocument.Save(myProfilesPath);
                eProfile = new FDProfile(eElement, this);
                myProfiles.Add(eProfile);
                eProfile.CreateProfile();
                myCurrentProfile = eProfile;
            }
            catch (Exception ex)
            {
                strRet = ex.Message;
            }
            return eProfile;
        }

        /// <summary>
        /// Works as AddProfile: a new entry at the next index, a default profile file, and the new
        /// profile made current.
        /// </summary>
        public FDProfile CreateProfile(string strProfileName, out string strRet)
        {
            FDProfile eProfile = null;
            strRet = "";
            try
            {
                XmlElement eElement = myProfilesDocument.CreateElement("Profile");
                eElement.SetAttribute("NAME", strProfileName);
                int iIndex = FindNextIndex();
                eElement.SetAttribute("FILE", "CylaZo" + iIndex.ToString() + ".xml");
                eElement.SetAttribute("INDEX", iIndex.ToString());
                myProfilesDocument.DocumentElement.AppendChild(eElement);
                myProfilesDocument.Save(myProfilesPath);
                eProfile = new FDProfile(eElement, this);
                myProfiles.Add(eProfile);
                eProfile.CreateProfile();
                myCurrentProfile = eProfile;
            }
            catch (Exception ex)
            {
                strRet = ex.Message;
            }
            return eProfile;
        }

        /// <summary>
        /// The copy is named after the old one plus _Clone, so Race gives Race_Clone, and it does
        /// not become current; the new name is not checked against existing ones.
        /// </summary>
        public FDProfile CloneProfile(FDProfile oldProfile, bool AutoConnect, out string strRet)
        {
            FDProfile eProfile = null;
            strRet = "";
            try
            {
                XmlElement eElement = myProfilesDocument.CreateElement("Profile");
                string strName = oldProfile.ProfileName + "_Clone";
                eElement.SetAttribute("NAME", strName);
                int iIndex = FindNextIndex();
                eElement.SetAttribute("FILE", "CylaZo" + iIndex.ToString() + ".xml");
                eElement.SetAttribute("INDEX", iIndex.ToString());
                myProfilesDocument.DocumentElement.AppendChild(eElement);
                myProfilesDocument.Save(myProfilesPath);
                eProfile = new FDProfile(eElement, this);
                myProfiles.Add(eProfile);
                eProfile.CloneProfile(oldProfile, AutoConnect);
            }
            catch (Exception ex)
            {
                strRet = ex.Message;
            }
            return eProfile;
        }

        /// <summary>
        /// Refuses to delete the only profile. The entry removed from the index is the element the
        /// profile was built from, so it must still be a child of the root.
        /// </summary>
        public bool DeleteProfile(FDProfile profile)
        {
            if (myProfiles.Count == 1)
            {
                return false;
            }
            XmlElement eElement = profile.DeleteProfile();
            myProfilesDocument.DocumentElement.RemoveChild(eElement);
            myProfilesDocument.Save(myProfilesPath);
            myProfiles.Remove(profile);
            return true;
        }

        /// <summary>
        /// Matches entries by INDEX, so every entry with that index is renamed, and an entry with a
        /// bad INDEX counts as 0. Last follows the new name only when the renamed profile is
        /// current.
        /// </summary>
        public void ChangeProfileName(FDProfile profile, string newName)
        {
            XmlElement eDoc = myProfilesDocument.DocumentElement;
            for (int i = 0; i < eDoc.ChildNodes.Count; i++)
            {
                XmlElement eElement = (XmlElement)eDoc.ChildNodes[i];
                int iIndex = 0;
                int.TryParse(eElement.GetAttribute("INDEX"), out iIndex);
                if (iIndex == profile.ProfileIndex)
                {
                    eElement.SetAttribute("NAME", newName);
                }
                if (myCurrentProfile == profile)
                {
                    eDoc.SetAttribute("Last", newName);
                }
            }
            myProfilesDocument.Save(myProfilesPath);
        }

        public FDProfile CurrentProfile
        {
            get { return myCurrentProfile; }
        }

        public List<FDProfile> Profiles
        {
            get { return myProfiles; }
        }

        public MainPage MainForm
        {
            get { return myMainForm; }
        }
    }
}
