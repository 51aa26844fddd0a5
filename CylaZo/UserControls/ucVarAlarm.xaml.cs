/*
 * Shows alarms, received as text in the tile's string value, as lines of text on the canvas.
 * OnNewValue parses each new value into current alarms, matched by start time and name. Alarms
 * missing from a value move to the front of a history list capped at 50, and the main page's
 * AlarmText is rebuilt from the current names. CalculeRectangles then gives each current alarm,
 * and then each history entry, a text baseline until the tile's height is used up. OnDrawVar draws
 * those lines, in blue for type "0".
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Xml;

namespace CylaZo.UserControls
{
    /// <summary>
    /// Display strings for one alarm; Updated marks whether the latest value still contained it.
    /// </summary>
    public class VelnonorAlarm
    {
        public string StartTime;
        public string Name;
        public string Duration;
        public string Message;
        public string Perc;
        public string Peak;
        public string Type;
        public string PercAvg;
        public string Avg;
        public bool Updated;
    }
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucVarAlarm : ucVar
    {
        #region Members
        SKPaint myNewPaint;
        SKPaint myOldPaint;
        /// <summary>
        /// Vertical distance between text lines, set by OnResize.
        /// </summary>
        float myLineGap;
        /// <summary>
        /// Text baselines for the history and current lists, filled by CalculeRectangles; drawing
        /// stops at whichever is shorter, each list or its baselines.
        /// </summary>
        List<SKPoint> myOldRects;
        List<SKPoint> myNewRects;
        List<VelnonorAlarm> myOldAlarms;
        List<VelnonorAlarm> myNewAlarms;
        #endregion
        #region Constructor and Init
        public ucVarAlarm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The base constructor runs first and may call the overridden OnResize before these paints
        /// exist. Nothing is computed then, because the pixel size stays zero until the first
        /// paint.
        /// </summary>
        public ucVarAlarm(XmlNode newXmlNode, ucPage newPage) : base(newXmlNode,newPage)
        {
            myNewPaint = new SKPaint
            {
                Color = VarForeColor.ToSKColor(),
                Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Bold),
                TextAlign = SKTextAlign.Left
            };
            myOldPaint = new SKPaint
            {
                Color = VarForeColor.ToSKColor(),
                Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyle.Normal),
                TextAlign = SKTextAlign.Left
            };
            myOldRects = new List<SKPoint>();
            myNewRects = new List<SKPoint>();
            myOldAlarms = new List<VelnonorAlarm>();
            myNewAlarms = new List<VelnonorAlarm>();
            InitializeComponent();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Turns a count of seconds into hh:mm:ss by packing hours, minutes and seconds into one
        /// decimal number and formatting it. Example: 3725 gives 1 h, 2 min, 5 s, packed as 10205
        /// and shown as "01:02:05". Text that is not a number yields "--:--:--".
        /// </summary>
        private string TimeFormat(string sSec)
        {
            try
            {
                double sec = Convert.ToDouble(sSec);
                int iMin = (int)(sec / 60.0);
                int iHour = iMin / 60;
                int iSec = (int)(sec - iMin * 60);
                iMin -= (iHour * 60);

                sec = iHour * 10000 + iMin * 100.0 + iSec;
                return sec.ToString("00:00:00");
            }
            catch
            {
                return "--:--:--";
            }
        }
        /// <summary>
        /// Seconds with one decimal and an s suffix, e.g. "12.34" gives "12.3s"; text that is not a
        /// number gives "--s".
        /// </summary>
        private string DurationFormat(string sSec)
        {
            try
            {
                double sec = Convert.ToDouble(sSec);
                return sec.ToString("0.0s");
            }
            catch
            {
                return "--s";
            }
        }
        /// <summary>
        /// Starts above the top by a tenth of the text size and steps one line gap per entry,
        /// current alarms first and then history. Baselines are added while the position is still
        /// above the tile's height. Example: text size 18 and gap 20 give baselines at 18.2, 38.2
        /// and so on.
        /// </summary>
        private void CalculeRectangles()
        {
            if (VarWidth > 0 && VarHeight > 0)
            {
                myNewRects.Clear();
                myOldRects.Clear();
                int i=0;
                float fPos = (float)-(myNewPaint.TextSize * 0.1);
                for (; i < myNewAlarms.Count && fPos<VarHeight; i++)
                {
                    fPos += myLineGap;
                    myNewRects.Add(new SKPoint(0, fPos));
                }
                i = 0;
                for (; i < myOldAlarms.Count && fPos < VarHeight; i++)
                {
                    SKRect textBound = new SKRect();
                    myOldPaint.MeasureText(myOldAlarms[i].Message, ref textBound);
                    fPos += myLineGap;
                    myOldRects.Add(new SKPoint(0, fPos));
                }
            }
        }
        /// <summary>
        /// VarDecimals serves here as the number of lines the height is split into: 200 pixels with
        /// 10 gives a gap of 20 and a text size of 18 times VarTextScale.
        /// </summary>
        public override void OnResize()
        {
            if (VarWidth > 0 && VarHeight > 0)
            {
                base.OnResize();
                myNewPaint.Color = VarForeColor.ToSKColor();
                myOldPaint.Color = VarForeColor.ToSKColor();
                myLineGap = (float)VarHeight / VarDecimals;
                myNewPaint.TextSize = (float)(myLineGap * 0.9 * VarTextScale);
                myOldPaint.TextSize = myNewPaint.TextSize;
            }
        }
        public override void OnNoFound()
        {
        }
        public override void OnNewValue()
        {
            // The value holds space-separated records with tab-separated fields. Only records with
            // more than 2 fields count, and only those with more than 9 fill in the alarm fields;
            // the others keep null fields and are not marked updated.
            string[] alarmText = VarValueString.Split(' ');
            FM.AlarmText = "";
            for(int at=0;at<alarmText.Length;at++)
            {
                string[] alarm = alarmText[at].Split('\t');
                if(alarm.Length>2)
                {
                    VelnonorAlarm newAlarm = new VelnonorAlarm();
                    if(alarm.Length>9)
                    {
                        newAlarm.StartTime = TimeFormat(alarm[0]);
                        newAlarm.Duration = DurationFormat(alarm[3]);
                        newAlarm.Name = alarm[4];
                        newAlarm.Message = alarm[4];
                        newAlarm.Type = alarm[5];
                        newAlarm.Perc = alarm[6] + "%";
                        newAlarm.Peak = "(" + alarm[7] + ")";
                        newAlarm.PercAvg = alarm[8] + "%";
                        newAlarm.Avg = "(" + alarm[9] + ")";
                        newAlarm.Updated = true;
                    }
                    // A match copies the changing fields and sets i to the count, so the loop ends
                    // with i past the count. i equals the count only when no alarm matched, and
                    // only then is the record added.
                    int i = 0;
                    for(;i<myNewAlarms.Count;i++)
                    {
                        if(myNewAlarms[i].StartTime==newAlarm.StartTime &&
                            myNewAlarms[i].Name==newAlarm.Name)
                        {
                            myNewAlarms[i].Duration = newAlarm.Duration;
                            myNewAlarms[i].Perc = newAlarm.Perc;
                            myNewAlarms[i].Peak = newAlarm.Peak;
                            myNewAlarms[i].PercAvg = newAlarm.PercAvg;
                            myNewAlarms[i].Avg = newAlarm.Avg;
                            myNewAlarms[i].Updated = true;
                            i = myNewAlarms.Count;
                        }
                    }
                    FM.AlarmText += newAlarm.Name +" ";
                    if(i==myNewAlarms.Count) myNewAlarms.Add(newAlarm);
                    // An alarm that reappears is taken out of the history so it is not listed
                    // twice.
                    for(int c=myOldAlarms.Count-1;c>=0;c--)
                    {
                        if (myOldAlarms[c].StartTime == newAlarm.StartTime &&
                            myOldAlarms[c].Name == newAlarm.Name)
                        {
                            myOldAlarms.RemoveAt(c);
                            break;
                        }
                    }
                }
            }
            // Current alarms not seen in this value are retired: their full text line is frozen
            // into Message and they are inserted at the front of the history. Alarms that were
            // seen have their flag cleared for the next value.
            for(int i=myNewAlarms.Count-1;i>=0;i--)
            {
                if(myNewAlarms[i].Updated)
                {
                    myNewAlarms[i].Updated = false;
                }
                else
                {
                    myNewAlarms[i].Message = myNewAlarms[i].StartTime + " " + myNewAlarms[i].Duration + " " +
                        myNewAlarms[i].Name + " Peak:" + myNewAlarms[i].Perc + " " + myNewAlarms[i].Peak + " Avg:" + myNewAlarms[i].PercAvg + " " + myNewAlarms[i].Avg;
                    myOldAlarms.Insert(0, myNewAlarms[i]);
                    myNewAlarms.RemoveAt(i);
                }
            }
            // Keeps at most 50 history entries, dropping the oldest from the end.
            while (myOldAlarms.Count>50)
            {
                myOldAlarms.RemoveAt(myOldAlarms.Count - 1);
            }
            CalculeRectangles();
        }

        /// <summary>
        /// Current alarms have their line rebuilt from the fields on each draw, while history
        /// entries use their frozen Message. Type "0" draws in blue and other types in the fore
        /// color.
        /// </summary>
        public override void OnDrawVar(SKCanvas varCanvas)
        {
            base.OnDrawVar(varCanvas);

            for (int i = 0; i < myNewAlarms.Count && i<myNewRects.Count; i++)
            {
                if (myNewAlarms[i].Type == "0")
                {
                    myNewPaint.Color = Color.Blue.ToSKColor();
                }
                else
                {
                    myNewPaint.Color = VarForeColor.ToSKColor();
                }
                string newAlarmString = myNewAlarms[i].StartTime + " " + myNewAlarms[i].Duration + " " +
                    myNewAlarms[i].Name + " Peak:" + myNewAlarms[i].Perc + " " + myNewAlarms[i].Peak + " Avg:" + myNewAlarms[i].PercAvg + " " + myNewAlarms[i].Avg;
                varCanvas.DrawText(newAlarmString, myNewRects[i], myNewPaint);
            }
            for (int i = 0; i < myOldAlarms.Count && i<myOldRects.Count; i++)
            {
                if (myOldAlarms[i].Type == "0")
                {
                    myOldPaint.Color = Color.Blue.ToSKColor();
                }
                else
                {
                    myOldPaint.Color = VarForeColor.ToSKColor();
                }
                varCanvas.DrawText(myOldAlarms[i].Message, myOldRects[i], myOldPaint);
            }
        }
        /// <summary>
        /// The clone gets its own lists holding the same alarm objects; if the new tile is not an
        /// alarm tile, the failed cast is ignored.
        /// </summary>
        public override ucVar CreateClon(int newType)
        {
            ucVar newVar=base.CreateClon(newType);
            try
            {
                ((ucVarAlarm)newVar).NewAlarms = myNewAlarms;
                ((ucVarAlarm)newVar).OldAlarms = myOldAlarms;
            }
            catch
            {
            }
            return newVar;
        }
        #endregion
        #region Properties
        public List<VelnonorAlarm> NewAlarms
        {
            get
            {
                return myNewAlarms;
            }
            // Replaces the contents of the existing list rather than the list itself, and does
            // nothing when the list was never created, as with the parameterless constructor.
            set
            {
                if (myNewAlarms == null)
                    return;
                myNewAlarms.Clear();
                for (int i = 0; i < value.Count; i++)
                {
                    myNewAlarms.Add(value[i]);
                }
            }
        }
        public List<VelnonorAlarm> OldAlarms
        {
            get
            {
                return myOldAlarms;
            }
            set
            {
                if (myOldAlarms == null)
                    return;
                myOldAlarms.Clear();
                for (int i = 0; i < value.Count; i++)
                {
                    myOldAlarms.Add(value[i]);
                }
            }
        }
        #endregion
    }
}
