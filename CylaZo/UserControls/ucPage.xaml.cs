/*
 * Represents one page as an XmlElement plus a list of VarStruct objects, one per child node of
 * that element. Loading reads the NAME, TYPE and ORIENTATION attributes and rebuilds the struct
 * list, and the property setters write those attributes back, so the object and its XML stay in
 * step. Update, graphics and day-view calls pass on to every struct in list order. Subclasses
 * override OnResize to place the struct vars on the AbsoluteLayout; here it does nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenraRo;

namespace CylaZo.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucPage : ContentView
    {
        private string myName;
        private int myType;
        private int myOrientation;
        /// <summary>
        /// One entry per child node of myXmlPage, in document order, rebuilt by ucPage_Load;
        /// CheckStruct adds one when the rebuild leaves it empty.
        /// </summary>
        private List<VarStruct> myStruct;
        private MainPage myFormMain;
        /// <summary>
        /// Backing XML for the page; the Page* setters write attributes here only when it is set,
        /// and the parameterless constructor leaves it unset.
        /// </summary>
        private XmlElement myXmlPage;
        private bool myDayView;

		/// <summary>
		/// Builds only the XAML content; the XML, the owner and the struct list stay unset.
		/// </summary>
		public ucPage()
		{
            InitializeComponent();
		}

		public ucPage(XmlNode newXmlNode, MainPage newFM)
		{
			InitializeComponent();

			myXmlPage = (XmlElement)newXmlNode;
			myFormMain = newFM;

			// Must exist before ucPage_Load, which clears and refills it.
			myStruct = new List<VarStruct>();

			// These defaults last only where loading fails: myName keeps "Name" only if reading
			// NAME itself throws, while myType and myOrientation stay 0 if TYPE cannot be
			// converted or ORIENTATION cannot be parsed.
			myName = "Name";
			myType = 0;
			myOrientation = 0;

			ucPage_Load();
		}

        public void UpdateNames(DataConnection dataSource)
        {
            for (int i = 0; i < myStruct.Count; i++)
            {
                myStruct[i].UpdateNames(dataSource);
            }
        }

        public void UpdateValues(DataConnection dataSource)
        {
            for (int i = 0; i < myStruct.Count; i++)
            {
                myStruct[i].UpdateValues(dataSource);
            }
        }

        public void UpdateVarValue(string sName, double dValue, string sValue)
        {
            for (int i = 0; i < myStruct.Count; i++)
            {
                myStruct[i].UpdateVarValue(sName, dValue, sValue);
            }
        }

        /// <summary>
        /// After every struct has swapped the var, the subclass layout runs again so the
        /// replacement gets bounds.
        /// </summary>
        public void UpdateVar(ucVar oldVar, ucVar newVar)
        {
            for (int i = 0; i < myStruct.Count; i++)
            {
                myStruct[i].UpdateVar(oldVar, newVar);
            }

            OnResize();
        }

        public void UpdateShell(string sValue, Color cColor)
        {
            for (int i = 0; i < myStruct.Count; i++)
            {
                myStruct[i].UpdateShell(sValue, cColor);
            }
        }

        /// <summary>
        /// Guarantees at least one struct: on an empty list it creates element Struct0 (the name
        /// uses the count, 0 here) with SIZE 1, appends it to the page XML and adds its VarStruct.
        /// </summary>
        public void CheckStruct()
        {
            if (myStruct.Count == 0)
            {
                XmlElement xmlStruct = myXmlPage.OwnerDocument.CreateElement("Struct" + myStruct.Count.ToString());
                xmlStruct.SetAttribute("SIZE", "1");

                VarStruct newStruct = new VarStruct(xmlStruct, this);

                myXmlPage.AppendChild(xmlStruct);

                myStruct.Add(newStruct);

                newStruct.CheckStruct(1);
            }  
        }

        public void InitGraphics()
        {
            for (int i = 0; i < myStruct.Count; i++)
            {
                myStruct[i].InitGraphics();
            }
        }

        public void ReleaseGraphics()
        {
            for (int i = 0; i < myStruct.Count; i++)
            {
                myStruct[i].ReleaseGraphics();
            }
        }

        /// <summary>
        /// Deep-copies the page XML, so the page that FM builds for newType gets its own nodes and
        /// does not edit this page's element.
        /// </summary>
        public virtual ucPage CreateClon(int newType)
        {
            return FM.CreatePage(newType, myXmlPage.Clone());
        }

        /// <summary>
        /// Empty here; ucPageColumns, ucPageGrid and ucPageRows override it, and UpdateVar calls it
        /// after a swap.
        /// </summary>
        public virtual void OnResize() { }

        #region fuctions...
        #region User common functions...

        public Xamarin.Forms.AbsoluteLayout Controls
		{
			get { return myControls; }
		}

		public string PageName
		{
			get
			{
				return myName;
			}

			set
			{
				myName = value;

				if (myXmlPage != null)
					myXmlPage.SetAttribute("NAME", myName);
			}
		}

		public int PageType
		{
			get { return myType; }

			set
			{
				myType = value;

				if (myXmlPage != null)
					myXmlPage.SetAttribute("TYPE", myType.ToString());
			}
		}

		public int PageOrientation
		{
			get { return myOrientation; }

			set
			{
				myOrientation = value;

				if (myXmlPage != null)
					myXmlPage.SetAttribute("ORIENTATION", myOrientation.ToString());
			}
		}

		public List<VarStruct> PageStruct
		{
			get { return myStruct; }
		}

		public XmlNode PageXml
		{
			get { return myXmlPage; }

			set
			{
				// Replacing the XML reloads the page, discarding the old structs and clearing the
				// layout's children.
				myXmlPage = (XmlElement)value;
				ucPage_Load();
			}
		}

		public MainPage FM
		{
			get { return myFormMain; }
		}

		public bool DayView
		{
			get { return myDayView; }

			set
			{
				myDayView = value;
				// Pushes the new value to every struct so all of them switch together.
				for (int iStruct = 0; iStruct < myStruct.Count; iStruct++)
					myStruct[iStruct].DayView = myDayView;
			}
		}

		#endregion
		#region Design Load functions...

		/// <summary>
		/// Needs myStruct allocated and myXmlPage set; a null element or a failed conversion goes
		/// to the catch and shows an alert instead of throwing.
		/// </summary>
		private void ucPage_Load()
		{
            try
            {
                myName = myXmlPage.GetAttribute("NAME");
                // A TYPE value that is not an integer makes Convert.ToInt32 throw, so loading
                // stops here before the structs are rebuilt.
                myType = Convert.ToInt32(myXmlPage.GetAttribute("TYPE"));
                // TryParse sets 0 on a missing or non-numeric value rather than throwing.
                int.TryParse(myXmlPage.GetAttribute("ORIENTATION"), out myOrientation);

                if (myStruct.Count > 0)
                    myStruct.Clear();
                if (Controls.Children.Count > 0)
                    Controls.Children.Clear();

                // Every child node, whatever its kind, becomes a VarStruct in document order.
                for (int iStruct = 0; iStruct < myXmlPage.ChildNodes.Count; iStruct++)
                {
                    myStruct.Add(new VarStruct(myXmlPage.ChildNodes[iStruct], this));
                }

                // Runs after the rebuild so a page with no children still gets one struct.
                CheckStruct();
            }
            catch (Exception e)
            {
                FM.DisplayAlert("Error", "ucPage_Load: " + e.Message, "ok");
            }
		}

		#endregion
		#endregion
	}
}
