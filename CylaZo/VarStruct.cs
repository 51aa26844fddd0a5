/*
 * Holds an ordered group of ucVar controls built from one XML element and keeps three sequences in
 * step: its own list, the page's Controls.Children and the element's child nodes. Updates for
 * names, values, graphics and day view are passed to each var. UpdateVar swaps one var at the same
 * position in all three sequences. CheckStruct grows or shrinks the group and then saves the
 * current profile.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

using Xamarin.Forms;

using CylaZo.UserControls;

namespace CylaZo
{
    public class VarStruct
    {
        /// <summary>
        /// Taken from the SIZE attribute, default 1, and independent of the number of vars; the
        /// setter writes it back to the element.
        /// </summary>
        int mySize;
        /// <summary>
        /// Kept in the same order as the element's child nodes; UpdateVar relies on this when it
        /// places the new XML.
        /// </summary>
        List<ucVar> myVars;
        XmlElement myXml;
        ucPage myPage;
        FDProfile myProfile;

        /// <summary>
        /// Leaves the XML element, page and profile unset, so only members that do not touch them
        /// can be used.
        /// </summary>
        public VarStruct()
        {
            mySize = 1;
            myVars = new List<ucVar>();
        }

        /// <summary>
        /// Reads SIZE, then creates one var per child through FM.CreateVar, using the child's TYPE
        /// attribute. Any failure stops loading silently and keeps the vars already added. A
        /// missing or non-numeric SIZE throws before the loop, so no vars load, and a child that is
        /// not an element fails its cast and ends loading.
        /// </summary>
        public VarStruct(XmlNode newXml, ucPage newPage)
        {
            mySize = 1;
            myVars = new List<ucVar>();
            myXml = (XmlElement)newXml;
            myPage = newPage;
            myProfile = myPage.FM.ProfileMngr.CurrentProfile;
            try
            {
                mySize = Convert.ToInt32(myXml.GetAttribute("SIZE"));
                for (int i = 0; i < myXml.ChildNodes.Count; i++)
                {
                    int newType = Convert.ToInt32(((XmlElement)myXml.ChildNodes[i]).GetAttribute("TYPE"));
                    ucVar newVar = myPage.FM.CreateVar(newType, myXml.ChildNodes[i], myPage);
                    myVars.Add(newVar);
                    myPage.Controls.Children.Add(newVar);
                }
            }
            catch
            {

            }
        }

        public List<ucVar> Vars
        {
            get { return myVars; }
        }

        public int Size
        {
            get
            {
                return mySize;
            }
            set
            {
                mySize = value;
                myXml.SetAttribute("SIZE", mySize.ToString());
            }
        }

        bool myDayView;
        /// <summary>
        /// The setter pushes the value to every var; the getter returns the last value set, which
        /// starts as false.
        /// </summary>
        public bool DayView
        {
            get
            {
                return myDayView;
            }
            set
            {
                myDayView = value;
                for(int j=0; j<myVars.Count; j++)
                {
                    myVars[j].DayView = myDayView;
                }
            }
        }


        public void UpdateNames(DataConnection dataSource)
        {
            for(int i=0; i<myVars.Count; i++)
            {
                myVars[i].UpdateNames(dataSource);
            }
        }

        /// <summary>
        /// Each var is updated inside its own try, so one failing var does not stop the others; in
        /// UpdateNames an exception propagates.
        /// </summary>
        public void UpdateValues(DataConnection dataSource)
        {
            for (int i = 0; i < myVars.Count; i++)
            {
                try
                {
                    myVars[i].UpdateValues(dataSource);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Only the first var with a matching name is updated, because setting i to the count ends
        /// the loop.
        /// </summary>
        public void UpdateVarValue(string sName, double dValue, string sValue)
        {
            for (int i = 0; i < myVars.Count; i++)
            {
                if (sName == myVars[i].VarName)
                {
                    myVars[i].UpdateValue(dValue, sValue);
                    i = myVars.Count;
                }
            }
        }

        /// <summary>
        /// Does nothing when oldVar is not in the list.
        /// </summary>
        public void UpdateVar(ucVar oldVar, ucVar newVar)
        {
            int index = myVars.IndexOf(oldVar);
            if (index > -1)
            {
                // Captured before removal so the new control takes the same slot on the page.
                int childIndex = myPage.Controls.Children.IndexOf(oldVar);
                myVars.Remove(oldVar);
                myPage.Controls.Children.Remove(oldVar);
                myXml.RemoveChild(oldVar.VarXml);
                // The new var gets names from its own data source and OnNoFound before it is
                // shown; its graphics are initialised last.
                newVar.UpdateNames(newVar.DataSource);
                newVar.OnNoFound();
                myPage.Controls.Children.Insert(childIndex, newVar);
                myVars.Insert(index, newVar);
                // Trace with three vars, replacing index 1: after the old child is removed,
                // ChildNodes[1] is the former third element, and since 1 < 2 the new element goes
                // before it. Index 0 goes before the first child, the last index goes after the
                // last child, and a single var is appended.
                if(myVars.Count > 1)
                {
                    if(index == 0)
                    {
                        myXml.InsertBefore(newVar.VarXml, myXml.FirstChild);
                    } else if(index < myVars.Count-1)
                    {
                        myXml.InsertBefore(newVar.VarXml, myXml.ChildNodes[index]);
                    } else
                    {
                        myXml.InsertAfter(newVar.VarXml, myXml.LastChild);
                    }
                } else
                {
                    myXml.AppendChild(newVar.VarXml);
                }
                newVar.InitGraphics();
            }
        }

        public void UpdateShell(string sValue, Color cColor)
        {
            //Not in use
        }

        public void InitGraphics()
        {
            for (int i = 0; i < myVars.Count; i++)
            {
                myVars[i].InitGraphics();
            }
        }

        public void ReleaseGraphics()
        {
            for (int i = 0; i < myVars.Count; i++)
            {
                myVars[i].ReleaseGraphics();
            }
        }

        /// <summary>
        /// Values below 1 become 1. Default vars are added at the end or vars are removed from the
        /// end, and the profile is saved even when the count did not change.
        /// </summary>
        public void CheckStruct(int numVars)
        {
            if (numVars < 1)
            {
                numVars = 1;
            }
            while (myVars.Count < numVars)
            {
                //Create Genereic data array
                XmlElement newNode = myXml.OwnerDocument.CreateElement("Var" + myVars.Count.ToString());
                newNode.SetAttribute("NAME", "NONE");
                newNode.SetAttribute("ALIAS", "NONE");
                newNode.SetAttribute("TYPE", "0");
                newNode.SetAttribute("DECIMAL", "1");
                newNode.SetAttribute("SIZE", "1");
                newNode.SetAttribute("BorderColor", Color.Gray.ToHex());
                newNode.SetAttribute("BackColor", Color.White.ToHex());
                newNode.SetAttribute("ForeColor", Color.Black.ToHex());

                // Built directly as ucVarValue rather than through FM.CreateVar.
                ucVarValue newData = new ucVarValue(newNode, myPage);

                myVars.Add(newData);
                myPage.Controls.Children.Add(newData);
                myXml.AppendChild(newNode);
            }

            while (myVars.Count > numVars)
            {
                // Removes from the end so the remaining vars keep their positions in all three
                // sequences.
                ucVar removeVar = myVars[myVars.Count - 1];
                myVars.Remove(removeVar);
                myPage.Controls.Children.Remove(removeVar);
                myXml.RemoveChild(removeVar.VarXml);
            }

            myProfile.SaveProfile();
        }
    }
}
